/*
 * Gripper command enable with one bool. Only the bool constructor sets IsBlocking to false. The
 * registered parameterless form keeps the base class setting, so a parsed command and one built in
 * code can differ in blocking.
 */
using Seltevik.Simulation;

namespace Seltevik.PLC.CLI
{
    public class CommandGripperEnable : Command
    //Enable- Disable Command
    {
        public CommandGripperEnable()
            : base("enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_enable;
            RequiredParamTypeList.Add(typeof(bool));
        }

        public CommandGripperEnable(bool enable )
            : base("enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_enable;
            RequiredParamTypeList.Add(typeof(bool));
            IsBlocking = false;
            SetCommandParam(new object[] { enable });
        }
    }
}
