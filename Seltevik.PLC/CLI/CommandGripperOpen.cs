/*
 * Gripper command open with its PLC command ID and no parameters.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandGripperOpen : Command
    {
        public CommandGripperOpen()
            : base("open", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_open;
        }
    }
}
