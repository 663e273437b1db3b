/*
 * Reads and changes the machine's setup mode, which is held in one SetupModeData structure on the
 * PLC. Getters return a field of the structure last held by the PlcObject, and that object's
 * ValueChanged is passed on as DataChanged. Each setter and each Select or Set method changes one
 * or two fields of this shared Data and then calls Write on the whole object.
 */
using Seltevik.PLC.Data;
using Seltevik.Simulation.Util;

namespace Seltevik.PLC;

public class SetupModeController : ISetupModeController
{
    public event EventHandler DataChanged;

    private readonly PlcObject<SetupModeData> _setupMode;

    public SetupModeController()
    {
        _setupMode = new PlcObject<SetupModeData>("global.Machine.SetupMode", true);
        _setupMode.ValueChanged += (s, e) => DataChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool Enable
    {
        get => _setupMode.Data.Enable;
        set
        {
            _setupMode.Data.Enable = value;
            _setupMode.Write();
        }
    }

    /// <summary>
    /// Read-only here; only SelectCheek changes it and writes it. SelectedAxisGroup works the same
    /// way through SelectAxisGroup.
    /// </summary>
    public CheekEnum SelectedCheek => _setupMode.Data.SelectedCheek;

    public void SelectCheek(CheekEnum cheek)
    {
        _setupMode.Data.SelectedCheek = cheek;
        _setupMode.Write();
    }

    public AxisGroupEnum SelectedAxisGroup => _setupMode.Data.SelectedAxisGroup;

    public void SelectAxisGroup(AxisGroupEnum axisGroup)
    {
        _setupMode.Data.SelectedAxisGroup = axisGroup;
        _setupMode.Write();
    }

    public bool DoReference
    {
        get => _setupMode.Data.DoReference;
        set
        {
            _setupMode.Data.DoReference = value;
            _setupMode.Write();
        }
    }

    /// <summary>
    /// Both positions are set before the single Write, so they go to the PLC in one call rather
    /// than in two.
    /// </summary>
    public void SetReferencePosition(double wedge, double bend)
    {
        _setupMode.Data.WedgeRefPosition = wedge;
        _setupMode.Data.BendRefPosition = bend;
        _setupMode.Write();
    }

    public void SetMaxOffset(double offset)
    {
        _setupMode.Data.MaxOffset = offset;
        _setupMode.Write();
    }

    public bool EnableSingleAxis
    {
        get => _setupMode.Data.EnableSingleAxis;
        set
        {
            _setupMode.Data.EnableSingleAxis = value;
            _setupMode.Write();
        }
    }

    public short Axis
    {
        get => _setupMode.Data.Axis;
        set
        {
            _setupMode.Data.Axis = value;
            _setupMode.Write();
        }
    }
}
