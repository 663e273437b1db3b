/*
 * Builds gripper commands, each setting one PLC command ID and declaring the parameter types it
 * expects in RequiredParamTypeList. Constructors that take values pass them to SetCommandParam in
 * the same order as those types, so the two lists must stay aligned when either one changes. Each
 * class also has a constructor that declares only the types. The move, move_open and finger
 * commands share an eleven-double layout of ten per-slot values followed by speed. Their overloads
 * fill the ten slots in three ways: from explicit values, from one repeated value, or from a base
 * value plus a per-slot correction array. The offset commands use ten doubles with no speed.
 */
using Seltevik.PLC.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Security;

namespace Seltevik.PLC.CLI
{
    /// <summary>
    /// Takes no parameters, so only the ID is set.
    /// </summary>
    public class CommandGripperClose : Command
    {
        public CommandGripperClose() : base("close", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_close;
        }
    }

    /// <summary>
    /// Eight parameters in the order side, length, angle, overbend, clampOpen, steps, speed,
    /// conicity; side and steps are int and the rest are double.
    /// </summary>
    public class CommandGripperEmboss : Command
    {
        /// <summary>
        /// Declares the eight types without values, and can be reached only from inside this
        /// assembly.
        /// </summary>
        internal CommandGripperEmboss() : base("emboss", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_emboss;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// The eight typeof entries must match the order of the SetCommandParam arguments, or
        /// values get paired with the wrong declared types.
        /// </summary>
        public CommandGripperEmboss(int side, double length, double angle, double overbend, double clampOpen, int steps, double speed, double conicity) : base("emboss", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_emboss;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(side, length, angle, overbend, clampOpen, steps, speed, conicity);
        }
    }

    /// <summary>
    /// Carries one bool flag.
    /// </summary>
    public class CommandGripperEnable : Command
    {
        /// <summary>
        /// Declares the bool without a value, and can be reached only from inside this assembly.
        /// </summary>
        internal CommandGripperEnable() : base("enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_enable;
            RequiredParamTypeList.Add(typeof(bool));
        }

        public CommandGripperEnable(bool enable) : base("enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_enable;
            RequiredParamTypeList.Add(typeof(bool));
            SetCommandParam(enable);
        }
    }

    /// <summary>
    /// Eleven doubles: ten slot values, then speed.
    /// </summary>
    public class CommandGripperFinger : Command
    {
        /// <summary>
        /// Public constructor that declares the eleven types with no values set.
        /// </summary>
        public CommandGripperFinger() : base("finger", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// Repeats position in all ten slots; position 30 with speed 5 gives ten values of 30
        /// followed by 5.
        /// </summary>
        public CommandGripperFinger(double position, double speed) : base("finger", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(position, position, position, position, position, position, position, position, position, position, speed);
        }

        /// <summary>
        /// Each slot is p1 plus its correction; with p1 = 30 and corr[3] = -0.5, the fourth value
        /// is 29.5. corr is read at indices 0 to 9, so a shorter array throws
        /// IndexOutOfRangeException, and elements past index 9 are ignored.
        /// </summary>
        public CommandGripperFinger(double p1, double speed, double[] corr) : base("finger", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1 + corr[0], p1 + corr[1], p1 + corr[2], p1 + corr[3], p1 + corr[4], p1 + corr[5], p1 + corr[6], p1 + corr[7], p1 + corr[8], p1 + corr[9], speed);
        }
    }

    /// <summary>
    /// Carries one bool flag, with its own finger_enable ID.
    /// </summary>
    public class CommandGripperFingerEnable : Command
    {
        public CommandGripperFingerEnable() : base("finger_enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger_enable;
            RequiredParamTypeList.Add(typeof(bool));
        }

        /// <summary>
        /// Sets the same single bool layout as the parameterless constructor, then supplies the
        /// value.
        /// </summary>
        public CommandGripperFingerEnable(bool enable) : base("finger_enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger_enable;
            RequiredParamTypeList.Add(typeof(bool));
            SetCommandParam(enable);
        }
    }

    /// <summary>
    /// Same eleven-double layout as the finger command, with ID gripper_move.
    /// </summary>
    public class CommandGripperMove : Command
    {
        /// <summary>
        /// Declares the eleven doubles without values.
        /// </summary>
        public CommandGripperMove() : base("move", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// Ten explicit slot values followed by speed, which is 200 when omitted.
        /// </summary>
        public CommandGripperMove(double p1, double p2, double p3, double p4, double p5, double p6, double p7, double p8, double p9, double p10, double speed = 200) : base("move", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, speed);
        }

        /// <summary>
        /// Repeats p1 in all ten slots before speed.
        /// </summary>
        public CommandGripperMove(double p1, double speed) : base("move", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1, p1, p1, p1, p1, p1, p1, p1, p1, p1, speed);
        }

        /// <summary>
        /// Each slot is p1 plus the matching corr element; corr needs at least ten elements.
        /// </summary>
        public CommandGripperMove(double p1, double speed, double[] corr) : base("move", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1 + corr[0], p1 + corr[1], p1 + corr[2], p1 + corr[3], p1 + corr[4], p1 + corr[5], p1 + corr[6], p1 + corr[7], p1 + corr[8], p1 + corr[9], speed);
        }

        /// <summary>
        /// Adds p and corr element by element at indices 0 to 9, so both need at least ten
        /// elements; p[0] = 12 with corr[0] = 0.3 gives 12.3 in the first slot.
        /// </summary>
        public CommandGripperMove(double[] p, double speed, double[] corr) : base("move", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p[0] + corr[0], p[1] + corr[1], p[2] + corr[2], p[3] + corr[3], p[4] + corr[4], p[5] + corr[5], p[6] + corr[6], p[7] + corr[7], p[8] + corr[8], p[9] + corr[9], speed);
        }
    }

    /// <summary>
    /// Same eleven-double layout and overload set as the move command, with ID gripper_move_open.
    /// </summary>
    public class CommandGripperMoveOpen : Command
    {
        public CommandGripperMoveOpen() : base("move_open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_open;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// Ten explicit slot values followed by speed, which is 200 when omitted.
        /// </summary>
        public CommandGripperMoveOpen(double p1, double p2, double p3, double p4, double p5, double p6, double p7, double p8, double p9, double p10, double speed = 200) : base("move_open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_open;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, speed);
        }

        /// <summary>
        /// Repeats p1 in all ten slots before speed.
        /// </summary>
        public CommandGripperMoveOpen(double p1, double speed) : base("move_open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_open;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1, p1, p1, p1, p1, p1, p1, p1, p1, p1, speed);
        }

        /// <summary>
        /// Each slot is p1 plus the matching corr element; corr needs at least ten elements, or
        /// indexing throws.
        /// </summary>
        public CommandGripperMoveOpen(double p1, double speed, double[] corr) : base("move_open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_open;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(p1 + corr[0], p1 + corr[1], p1 + corr[2], p1 + corr[3], p1 + corr[4], p1 + corr[5], p1 + corr[6], p1 + corr[7], p1 + corr[8], p1 + corr[9], speed);
        }
    }

    /// <summary>
    /// Two doubles, dist then speed.
    /// </summary>
    public class CommandGripperMoveRel : Command
    {
        public CommandGripperMoveRel() : base("move_rel", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_rel;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// Values go to SetCommandParam in the declared order, dist first.
        /// </summary>
        public CommandGripperMoveRel(double dist, double speed) : base("move_rel", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_rel;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(dist, speed);
        }
    }

    /// <summary>
    /// Ten doubles and no speed.
    /// </summary>
    public class CommandGripperSetOffset : Command
    {
        /// <summary>
        /// Private, so it can be called only from inside this class or through reflection.
        /// </summary>
        private CommandGripperSetOffset() : base("set_offset", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_set_offset;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// Writes the same offset to all ten slots.
        /// </summary>
        public CommandGripperSetOffset(double offset) : base("set_offset", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_set_offset;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(offset, offset, offset, offset, offset, offset, offset, offset, offset, offset);
        }
    }

    /// <summary>
    /// Same ten-double layout as set_offset, with ID gripper_inc_offset.
    /// </summary>
    public class CommandGripperIncOffset : Command
    {
        /// <summary>
        /// Private, so it can be called only from inside this class or through reflection.
        /// </summary>
        private CommandGripperIncOffset() : base("inc_offset", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_inc_offset;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        /// <summary>
        /// Writes the same offset to all ten slots.
        /// </summary>
        public CommandGripperIncOffset(double offset) : base("inc_offset", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_inc_offset;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(offset, offset, offset, offset, offset, offset, offset, offset, offset, offset);
        }
    }
}
