/*
 * Gripper module that registers nine gripper command objects by name. The names must differ
 * because the map rejects repeats. dec_offset, pressure_onoff and the toggle command are not among
 * those registered.
 */
using Seltevik.Core;
using Seltevik.Simulation;

namespace Seltevik.PLC.CLI
{
    public class CommandModuleGripper : CommandModule
    {
        public CommandModuleGripper()
            : base("gripper")
        {
            AddCommand(new CommandGripperMove());
            AddCommand(new CommandGripperOpen());
            AddCommand(new CommandGripperClose());

            AddCommand(new CommandGripperTake());

            AddCommand(new CommandGripperEnable());

            AddCommand(new CommandGripperFinger());
            AddCommand(new CommandGripperMoveOpen());
            AddCommand(new CommandGripperFingerEnable());

            AddCommand(new CommandGripperEmboss());
        }

    }
}
