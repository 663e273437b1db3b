/*
 * Holds only a settable name for a sheet segment.
 */
namespace Seltevik.Core.Data
{
    public class SheetSegment
    {
        public string Name { get; set; }
    }
}
