/*
 * Exposes the PLC's module status summary and EtherCAT diagnosis, and passes firmware updates to
 * the PLC. Both status symbols are watched: each change replaces the held data and raises an event
 * without data, so listeners read the new values from the properties. A firmware update takes two
 * writes in order: the file data first, then the start flag. The update's progress comes back in
 * DiagnosticStatusData.
 */
using Seltevik.PLC.Data;
using Seltevik.PLC.Data.Diagnostic;

namespace Seltevik.PLC;

/// <summary>
/// Status summary of the modules, EtherCAT diagnosis and firmware update
/// </summary>
public class DiagnosticController
{
    public event EventHandler MachineStatusSummaryChanged;
    public event EventHandler DiagnosticDataRead;

    private readonly PlcObject<MachineStatusSummary> _summary;
    private readonly PlcObject<DiagnosticStatusData> _statusData;
    private readonly PlcObject<FirmwareUpdateData> _firmwareUpdate;
    private readonly PlcObject<bool> _startFwUpdate;

    public DiagnosticController()
    {
        _summary = new PlcObject<MachineStatusSummary>("global.Diagnostic.Summary", true);
        _summary.ValueChanged += (s, e) => MachineStatusSummaryChanged?.Invoke(this, EventArgs.Empty);
        _statusData = new PlcObject<DiagnosticStatusData>("global.Diagnostic.StatusData", true);
        _statusData.ValueChanged += (s, e) => DiagnosticDataRead?.Invoke(this, EventArgs.Empty);
        _firmwareUpdate = new PlcObject<FirmwareUpdateData>("global.Diagnostic.FirmwareUpdate");
        _startFwUpdate = new PlcObject<bool>("global.Diagnostic.StartFwUpdate");
    }

    public MachineStatusSummary MachineStatusSummary => _summary.Data;

    public DiagnosticStatusData DiagnosticStatusData => _statusData.Data;

    public void ReadDiagnosticStatusData()
    {
        _statusData.Read();
        // Read does not raise ValueChanged, so the event is raised here; because the symbol is
        // also watched, listeners can get the event from both paths.
        DiagnosticDataRead?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Passes the firmware file for a device to the PLC; StartFwUpdate starts the update
    /// </summary>
    public void UpdateFirmware(FirmwareUpdateData data)
    {
        _firmwareUpdate.Data = data;
        _firmwareUpdate.Write();
    }

    public void StartFwUpdate()
    {
        _startFwUpdate.Data = true;
        _startFwUpdate.Write();
    }
}
