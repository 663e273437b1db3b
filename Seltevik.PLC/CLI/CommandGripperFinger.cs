/*
 * Gripper command finger under PLC ID gripper_set_fingersize, declaring one double. It has no
 * constructor that sets the value, so the value arrives through parsing.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandGripperFinger : Command
    {
        public CommandGripperFinger()
            : base("finger", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_set_fingersize;
            RequiredParamTypeList.Add(typeof(double));
        }
    }
}
