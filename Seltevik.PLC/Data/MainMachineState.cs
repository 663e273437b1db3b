/*
 * Ushort codes for the main state machine, mostly spaced in tens, with the processing states
 * grouped at 30 to 32.
 */
namespace Seltevik.PLC.Data;

/// <summary>
/// State machine for MAIN.
/// </summary>
public enum MainMachineState : ushort
{
    UNKNOWN = 0,
    INIT = 10,
    SETUP = 20,
    IDLE = 25,
    STARTING_PROCESSING = 30,
    IDLE_PROCESSING = 31,
    STOPPING_PROCESSING = 32,
    IDLE_MANUAL = 40,
    IDLE_ENGINEERING = 45,
    ERROR = 50,
    EMO = 60,
    SAFETY_HALT = 70
}
