/*
 * Ushort codes that identify each machine module, with module_none as 0, the modules numbered 1 to
 * 10, and module_all set apart at 99.
 */
namespace Seltevik.PLC.Data;

/// <summary>
/// All available modules.
/// </summary>
public enum MachineModule : ushort
{
    module_none = 0,
    module_clamping = 1,
    module_upper_bend = 2,
    module_lower_bend = 3,
    module_gripper = 4,
    module_finger = 5,
    module_table = 6,
    module_cutter = 7,
    module_cutter_gap = 8,
    module_safety_fence = 9,
    module_process = 10,
    module_all = 99
}
