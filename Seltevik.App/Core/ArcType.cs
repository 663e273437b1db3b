/*
 * Names the arc shapes a bend can have; the JSON converter writes and reads them by member name,
 * not by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Seltevik.App.Core
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ArcType
    {
        Normal = 0,
        HemClosed = 1,
        HemOpen = 2,
        HemTearDrop = 3,
        StandingSeam = 4
    }
}
