namespace Seltevik.PLC.CLI;

/// <summary>
/// Values are grouped in blocks of hundreds per module, each closed by its _end marker (199, 299,
/// ...). Table (500-549) and fence (550-599) split one block, and 400-499 is unused. The short
/// backing type limits values to 32767.
/// </summary>
public enum CommandID : short
{
    // CONTROL COMMANDS

    // IMPORTANT: Leave CMD_EOP at one place during optimisations.
    //            Changing /values/numbers of CMD_NOP or CMD_EOP will NOT work!
    // no operation
    nop = 0,

    // end of program
    eop = 1,

    // comment
    comment = 2,

    // wait until all modules are idle or an error occurs
    wait_all_ready = 3,

    // set a counter
    set_counter = 4,

    // increment a counter
    inc_counter = 5,

    // decrement a counter
    dec_counter = 6,

    // conditional jump like assert
    jump_eq = 7,
    /// <summary>
    /// Control commands stay below 100 so they never overlap the clamp block, which starts at 100.
    /// </summary>
    jump_neq = 8,

    ///////////////////////////////////////////////
    // CLAMP COMMANDS
    // Clamp In Idle Position
    clamping_idle = 100,

    // Single pedal mode
    clamping_pedal = 101,

    // Clamp Fwd
    clamping_camin = 102,

    // Clamp Backwd
    clamping_camout = 103,

    // Clamp In Position
    clamping_move = 104,

    // Clamp In Position with preload
    clamping_movel = 105,

    // Clamp teh profile
    clamping_close = 106,

    // Clamp Press command
    clamping_press = 107,

    // Minimum value to which the clamp can move down
    clamping_move_min = 108,

    // Clamp End
    clamping_proc_end = 109,

    // Command End Clamp Commands
    clamping_end = 199,

    ///////////////////////////////////////////////
    // GRIPPER COMMANDS

    // Gripper Idle Command
    gripper_idle = 200,

    // Gripper Start
    gripper_move = 201,

    // Open Gripper
    gripper_open = 202,

    // Close Gripper
    gripper_close = 203,

    // Take profile from buffer
    gripper_take = 204,

    // Take profile from buffer and Enable/Disable Gripper
    // extra datay: 0=off, 1=on
    gripper_enable = 205,

    // Toggle Gripper (close/open)
    gripper_toggle = 206,

    // Move to profile, take and finger
    gripper_finger = 207,
    gripper_finger_enable = 208,

    // Moo gripper to open position
    gripper_move_open = 209,

    // ToggOn/off clamping for embossing
    gripper_emboss = 210,

    ///////////////////////////////////////////////
    // GRIPPER offset
    gripper_set_offset = 211,
    /// <summary>
    /// The offset and pressure commands continue the gripper numbering (211-215), so they stay
    /// inside the block closed by gripper_end = 299.
    /// </summary>
    gripper_inc_offset = 212,
    gripper_dec_offset = 213,
    gripper_move_rel = 214,

    ///////////////////////////////////////////////
    // Gripper presssure control
    gripper_pressure_onoff = 215,

    // End of gripper commands
    gripper_end = 299,

    ///////////////////////////////////////////////
    // BENDING COMMANDS

    // Bendtable idle
    bending_idle = 300,

    // Homing
    bending_home = 301,

    // Cheeks into profile
    bending_camin = 302,

    // Cheeks out of profile
    bending_camout = 303,

    // Synchronize cheek speed for bending
    bending_gearin = 304,

    // Cheeks Decouple synced speed
    bending_gearout = 305,

    // Move Beam up
    bending_move_beam = 306,

    // Move Wedge up
    bending_move_wedge = 307,

    // Move wedge and beam to position
    bending_move_bend = 308,

    // Correct position of the Wedge step profile finished
    bending_correction = 309,

    // Move wedge to position at same speed as beam
    bending_move_sync = 310,

    // Select path by table+index
    bending_select_table = 311,

    // Change path
    bending_change_path = 312,

    // store profile to backup table
    bending_switch_table = 313,

    // Stop Commands
    bending_end = 399,

    ///////////////////////////////////////////////
    // TABLE COMMANDS

    // Table Idle
    table_idle = 500,

    // Move Table
    table_move = 501,

    // End of table commands
    table_end = 549,

    ///////////////////////////////////////////////
    // SAFETY FENCE COMMANDS

    // Safety fence Idle
    fence_idle = 550,

    // Safet fence move
    fence_move = 551,

    // End of safety fence commands
    fence_end = 599,

    ///////////////////////////////////////////////
    // HMI COMMANDS

    // HMI Idle
    hmi_idle = 600,

    // HMI table
    hmi_table = 601,

    // HMI user action
    hmi_user_action = 602,

    // End of HMI commands
    hmi_end = 699,

    ///////////////////////////////////////////////
    // CUTTER COMMANDS

    // Cutter Idle
    cutter_idle = 700,

    // Cut
    cutter_cut = 701,

    // End of safety cutter commands
    cutter_end = 799,

    ///////////////////////////////////////////////
    // PROCESS COMMANDS

    // Process Idle
    process_idls = 800,

    // Switch off the expert mode
    process_auto_off = 801,

    // Commands for pedal
    process_pedal = 802,

    // End of process commands
    process_end = 899
}
