namespace Seltevik.PLC.Data;

/// <summary>
/// All AlarmIDs. Same definition as in WIDL and PLC.
/// </summary>
public enum AlarmID : ushort
{
    /// <summary>
    /// Module general (0-9)
    /// </summary>
    alarm_emo = 0,
    /// <summary>
    /// Implicit numbering continues from 0, so alarm_safety_plc is 1 and alarm_hmi_offline is 8.
    /// Inserting a member here shifts every later general alarm.
    /// </summary>
    alarm_safety_plc,
    alarm_safety_up_group,
    alarm_safety_up_sto,
    alarm_safety_lo_group,
    alarm_safety_lo_sto,
    alarm_emo1_pressed,
    alarm_emo2_pressed,
    alarm_hmi_offline,
    alarm_cda_missing,
    /// <summary>
    /// The general alarms run on to 15. Each module block starts at an explicit value, so additions
    /// here must stay below 20 to avoid the clamp alarm.
    /// </summary>
    alarm_breaker_fallen, // 10
    alarm_usv_failure, // 11
    alarm_general_error, // 12
    alarm_emo_bar_pressed, // 13
    alarm_panel_offline, // 14
    alarm_license_expired, // 15

    /// <summary>
    /// Clamp module (20-29)
    /// </summary>
    alarm_clamping = 20,

    /// <summary>
    /// Upper bending module (30-49)
    /// </summary>
    alarm_up_axisgroup_wedge = 30,
    /// <summary>
    /// Implicit numbering gives 31 to 38 here, and the lower bend block mirrors it at 51 to 58.
    /// </summary>
    alarm_up_axisgroup_bend,
    alarm_up_axis_not_referenced,
    alarm_up_big_offset_bend,
    alarm_up_big_offset_wedge,
    alarm_up_gearinout,
    alarm_up_general_error,
    alarm_up_over_current_bend,
    alarm_up_temp_limit1,
    alarm_up_temp_limit2,

    /// <summary>
    /// Lower bending module (50-69)
    /// </summary>
    alarm_lo_axisgroup_wedge = 50,
    alarm_lo_axisgroup_bend,
    alarm_lo_axis_not_referenced,
    alarm_lo_big_offset_bend,
    alarm_lo_big_offset_wedge,
    alarm_lo_gearinout,
    alarm_lo_general_error,
    alarm_lo_over_current_bend,
    alarm_lo_temp_limit1,
    alarm_lo_temp_limit2,

    /// <summary>
    /// Gripper module (70-79)
    /// </summary>
    alarm_gripper_error = 70,
    alarm_gripper_not_referenced,
    alarm_gripper_close_error,
    alarm_gripper_open_error,
    alarm_gripper_move_error,

    /// <summary>
    /// Table module (80-89)
    /// </summary>
    alarm_table_error = 80,
    alarm_table_not_referenced,

    /// <summary>
    /// Cutting module (90-99)
    /// </summary>
    alarm_cutting_error = 90,
    alarm_cutting_not_in_home,
    alarm_cutting_not_referenced,
    alarm_cutting_invalid_gap,
    alarm_cutter_gap_error,

    /// <summary>
    /// PLUG fence (100-109)
    /// </summary>
    alarm_left_fence_error = 100,
    alarm_right_fence_error,
    alarm_light_barrier_interrupted,
    alarm_engineering_mode_active,
    alarm_fence_not_referenced,
    alarm_left_fence_not_out,
    alarm_right_fence_not_out,
    alarm_general_fence_error,

    /// <summary>
    /// Other errors (200 ...) used to monitor the HMI states
    /// </summary>
    alarm_hmi_plc_not_connected = 200,
    /// <summary>
    /// This is 201 by implicit numbering.
    /// </summary>
    alarm_hmi_plc_version_missmatch,
    /// <summary>
    /// It takes the top ushort value so it cannot collide with any assigned alarm number.
    /// </summary>
    alarm_unknown = 0xFFFF // 65535
}
