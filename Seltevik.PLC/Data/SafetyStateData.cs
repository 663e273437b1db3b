namespace Seltevik.PLC.Data;

/// <summary>
/// State of the safety (global.Safety.StateData)
/// </summary>
public class SafetyStateData
{
    public bool SafetyFailure;
    public bool EmoOK;
    public bool MiddlePedalPressed;
    public bool ModeTowHand;
    public bool ModeAutomatic;
    public bool Clamping_Finger_OK;
}
