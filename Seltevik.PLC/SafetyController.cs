/*
 * Shows the PLC's safety state and sends the two acknowledgement flags. The read-only properties
 * take their values from the SafetyStateData last held by one PlcObject. That object's
 * ValueChanged is passed on as SafetyStateChanged with empty arguments, so handlers must read the
 * properties again to see what changed.
 */
using Seltevik.PLC.Data;

namespace Seltevik.PLC;

/// <summary>
/// Safety state, emergency stop and acknowledgement
/// </summary>
public class SafetyController
{
    public event EventHandler SafetyStateChanged;

    private readonly PlcObject<SafetyStateData> _stateData;
    private readonly PlcObject<bool> _errorAck;
    private readonly PlcObject<bool> _emoQuit;

    public SafetyController()
    {
        _stateData = new PlcObject<SafetyStateData>("global.Safety.StateData", true);
        _stateData.ValueChanged += (s, e) => SafetyStateChanged?.Invoke(this, EventArgs.Empty);
        _errorAck = new PlcObject<bool>("global.Safety.ErrorAck");
        _emoQuit = new PlcObject<bool>("global.Safety.EmoQuit");
    }

    public bool SafetyFailure => _stateData.Data.SafetyFailure;
    public bool EmoOK => _stateData.Data.EmoOK;
    public bool MiddlePedalPressed => _stateData.Data.MiddlePedalPressed;
    public bool ModeTowHand => _stateData.Data.ModeTowHand;
    public bool ModeAutomatic => _stateData.Data.ModeAutomatic;
    public bool Clamping_Finger_OK => _stateData.Data.Clamping_Finger_OK;

    /// <summary>
    /// Write-only: each assignment stores the value and writes it to the PLC at once. Nothing here
    /// sets it back to false, so the caller has to do that.
    /// </summary>
    public bool ErrorAck
    {
        set
        {
            _errorAck.Data = value;
            _errorAck.Write();
        }
    }

    public bool EmoQuit
    {
        set
        {
            _emoQuit.Data = value;
            _emoQuit.Write();
        }
    }
}
