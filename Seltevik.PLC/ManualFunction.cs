/*
 * Kinds of manual function; Unknown comes first, so it is the enum's default value 0.
 */
namespace Seltevik.PLC;

public enum ManualFunction
{
    Unknown,
    Bend,
    Cut,
    Emboss
};
