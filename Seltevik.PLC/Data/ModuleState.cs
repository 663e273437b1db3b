namespace Seltevik.PLC.Data;

/// <summary>
/// State machine for all modules same as IO 
/// </summary>
public enum ModuleState : ushort
{
    /// <summary>
    /// Values 0 to 8 are fixed explicitly, and module_init is also the default of an unassigned
    /// field.
    /// </summary>
    module_init = 0,
    module_setup = 1,
    module_idle = 2,
    module_starting = 3,
    module_processing = 4,
    module_executing = 5,
    module_stopping = 6,
    module_stopped = 7,
    module_manual = 8
    // Do not add more states here, because it is a cross reference with IO
}
