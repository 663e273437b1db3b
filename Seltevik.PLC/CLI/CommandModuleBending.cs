/*
 * Bending module that registers eight bending command objects, each keyed by its own name. The
 * names must be distinct, because a repeated name makes Dictionary.Add throw.
 */
using Seltevik.PLC.Data;

namespace Seltevik.PLC.CLI
{
    public class CommandModuleBending : CommandModule
    {
        public CommandModuleBending()
            : base("bending")
        {
            AddCommand(new CommandBendingMoveC());
            AddCommand(new CommandBendingCamin());
            AddCommand(new CommandBendingCamout());
            AddCommand(new CommandBendingGearIn());
            AddCommand(new CommandBendingGearOut());
            AddCommand(new CommandBendingCorrection());
            AddCommand(new CommandBendingMoveSync());
            AddCommand(new CommandBendingSwitchTable());
        }
    }
}
