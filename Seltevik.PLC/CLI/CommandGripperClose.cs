/*
 * Gripper command close with its PLC command ID and no parameters.
 */
namespace Seltevik.PLC.CLI
{

    public class CommandGripperClose : Command
    {

        public CommandGripperClose()
            : base("close", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_close; 
        }
    }
}
