/*
 * Gripper command with PLC ID gripper_toggle and no parameters, registered under the name open.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandGripperToggle : Command
    {
        public CommandGripperToggle()
            : base("open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_toggle;
        }
    }
}
