/*
 * Three ushort-backed safety levels, from OK (0) through REDUCED (1) to EMERGENCY (2).
 */
namespace Seltevik.PLC.Data;

public enum SafetyState: ushort
{
    OK=0, 
    REDUCED=1, 
    EMERGENCY=2
};
