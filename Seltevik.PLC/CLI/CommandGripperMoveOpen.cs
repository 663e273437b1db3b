/*
 * Gripper command move_open declaring three doubles. It has only a parameterless constructor, so
 * its values come from EvaluateCommand's call to ParseCommandParam.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandGripperMoveOpen : Command
    {
        public CommandGripperMoveOpen()
            : base("move_open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_move_open;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

    }
}
