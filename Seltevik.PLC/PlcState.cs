namespace Seltevik.PLC;

public enum PlcState
{
    /// <summary>
    /// Unknown is 0, the value of an unassigned PlcState field before any state is set.
    /// </summary>
    Unknown,
    Init, // PLC is initializing
    Connecting, // HMI PLC is connecting
    Connected, // HMI PLC is connected
    Running, // PLC is running
    Stopped, // PLC is not running
    Disconnected, // PLC is running, but no connection
    Timeout, // The SPS has reached the timeout. It is in stop mode or there is no connection.
    Error // PLC reports general error
}
