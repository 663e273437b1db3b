namespace Seltevik.PLC.Data;

/// <summary>
/// An alarm that is set
/// </summary>
public class AlarmItem
{
    /// <summary>
    /// Both values are fixed at construction.
    /// </summary>
    public AlarmID ID { get; }
    public AlarmSeverity Severity { get; }

    public AlarmItem(AlarmID id, AlarmSeverity severity)
    {
        ID = id;
        Severity = severity;
    }
}
