/*
 * Gripper command finger_enable with one bool. Only the bool constructor sets IsBlocking to false.
 * The registered parameterless form keeps the base class setting, so parsed and code-built
 * commands can differ in blocking.
 */
using Seltevik.Simulation;

namespace Seltevik.PLC.CLI
{
    public class CommandGripperFingerEnable : Command
    //Enable- Disable Command
    {
        public CommandGripperFingerEnable()
            : base("finger_enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger_enable;
            RequiredParamTypeList.Add(typeof(bool));
        }

        public CommandGripperFingerEnable(bool enable)
            : base("finger_enable", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_finger_enable;
            RequiredParamTypeList.Add(typeof(bool));
            IsBlocking = false;
            SetCommandParam(new object[] { enable });
        }
    }
}
