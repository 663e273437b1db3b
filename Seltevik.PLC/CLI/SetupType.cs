/*
 * Serializable enum naming three setup kinds: bending, cutting, or a bend-and-cut sequence.
 */
namespace Seltevik.PLC.CLI;

[Serializable]
public enum SetupType
{
    Bending,
    Cutting,
    BendCutSequence
}
