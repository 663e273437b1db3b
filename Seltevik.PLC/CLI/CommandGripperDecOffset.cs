/*
 * Gripper command dec_offset carrying ten doubles. Only the offset constructor is public, and it
 * writes one offset into all ten slots, so every slot gets the same value. The parameterless
 * constructor is private and only declares the ten types.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandGripperDecOffset : Command
    {
        /// <summary>
        /// Private, so outside code cannot create an empty instance of this command. The gripper
        /// module does not register one, which means text commands cannot reach dec_offset.
        /// </summary>
        private CommandGripperDecOffset()
            : base("dec_offset", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_dec_offset;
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

        public CommandGripperDecOffset(double offset)
            : base("dec_offset", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_dec_offset;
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

            // For offset 0.5 the array is ten copies of 0.5, one for each declared double.
            SetCommandParam(new object[] { offset, offset, offset, offset, offset, offset, offset, offset, offset, offset });
        }
    }
}
