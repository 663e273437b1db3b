using Seltevik.PLC.Data;

namespace Seltevik.PLC;

/// <summary>
/// Alarms set by the PLC (global.Alarm.Active) and by the HMI
/// </summary>
public class AlarmController
{
    public event EventHandler AlarmStateChanged;

    private readonly PlcObject<List<AlarmID>> _plcAlarms;
    private readonly List<AlarmID> _hmiAlarms = new List<AlarmID>();
    /// <summary>
    /// Guards _hmiAlarms. AlarmSet reads the PLC and HMI alarms together under it.
    /// </summary>
    private readonly object lo = new object();

    public AlarmController()
    {
        _plcAlarms = new PlcObject<List<AlarmID>>("global.Alarm.Active", true);
        _plcAlarms.ValueChanged += (s, e) => AlarmStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Builds a new list on every call, PLC alarms first. An ID present in both sources appears
    /// twice.
    /// </summary>
    public List<AlarmItem> AlarmSet
    {
        get
        {
            lock (lo)
                return _plcAlarms.Data.Concat(_hmiAlarms).Select(id => new AlarmItem(id, SeverityOf(id))).ToList();
        }
    }

    /// <summary>
    /// Each count rebuilds the full set.
    /// </summary>
    public int AlarmCount => AlarmSet.Count(a => a.Severity == AlarmSeverity.Alarm);

    public int CriticalCount => AlarmSet.Count(a => a.Severity == AlarmSeverity.Critical);

    /// <summary>
    /// Sets an alarm of the HMI
    /// </summary>
    public void SetAlarm(AlarmID id)
    {
        lock (lo)
        {
            // HMI alarm IDs stay unique. A duplicate raises no event.
            if (_hmiAlarms.Contains(id))
                return;
            _hmiAlarms.Add(id);
        }
        AlarmStateChanged?.Invoke(this, EventArgs.Empty);
    }

    // general alarms (emergency stop, safety, power) stop the machine at once
    private static AlarmSeverity SeverityOf(AlarmID id)
    {
        // Relies on enum order: every ID below alarm_clamping is critical.
        if (id < AlarmID.alarm_clamping)
            return AlarmSeverity.Critical;
        return AlarmSeverity.Alarm;
    }
}
