/*
 * Gripper command move over eleven doubles. The parameterless form declares all eleven for
 * parsing. The position-and-speed constructor spreads one position over the first ten slots and
 * puts speed in the eleventh, so the ten position slots always hold the same value.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandGripperMove : Command
    {


        public CommandGripperMove()
            : base("move", "gripper")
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

        public CommandGripperMove(double position, double speed)
            : base("move", "gripper")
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

            // For position 40 and speed 15 the array is ten 40s followed by 15. Those eleven
            // entries line up with the eleven declared types, so adding or removing a slot means
            // changing both lists together.
            SetCommandParam(new object[] { position, position, position, position, position, position, position, position, position, position, speed });



        }
    }
}
