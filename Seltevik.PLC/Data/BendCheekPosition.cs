/*
 * Two-value enum giving a cheek's placement, with Lower as 0 and Upper as 1.
 */
namespace Seltevik.PLC.Data;

public enum BendCheekPosition
{
    Lower,
    Upper,
}
