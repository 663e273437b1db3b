/*
 * Ushort-backed enum for the bend axis operation mode: single axis, grouped or coupled.
 */
namespace Seltevik.PLC.Data;

public enum BendOperationMode : ushort
{
    SingleAxis, // 0
    Grouped, // 1
    Coupled // 2
}
