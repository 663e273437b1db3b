/*
 * Gripper command take over eleven doubles: ten slot positions, then speed. The parameterless form
 * declares the eleven types for parsing. Of the two filled forms, one copies a single position
 * into all ten slots. The other adds a per-slot correction from an array to a base position, so
 * the slots can differ.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandGripperTake : Command
    {

        public CommandGripperTake()
            : base("take", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_take;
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


        public CommandGripperTake(double position, double speed)
            : base("take", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_take;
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


            SetCommandParam(new object[] { position, position, position, position, position, position, position, position, position, position, speed });
        }
        /// <summary>
        /// corr must hold at least ten entries because indices 0 to 9 are read; a shorter array
        /// throws IndexOutOfRangeException and a null array throws NullReferenceException. Entries
        /// past index 9 are ignored.
        /// </summary>
        public CommandGripperTake(double p1, double speed, double[] corr)
            : base("take", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_take;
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


            // Slot i gets p1 plus corr[i], so with p1 50 and corr[2] of -0.3 the third slot is
            // 49.7. Speed stays the eleventh entry.
            SetCommandParam(new object[] { p1+corr[0], p1 + corr[1], p1 + corr[2], p1 + corr[3], p1 + corr[4], p1 + corr[5], p1 + corr[6], p1 + corr[7], p1 + corr[8], p1 + corr[9], speed });
        }


        
    }
}
