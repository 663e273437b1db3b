/*
 * Clamping module that registers six clamping command objects by name. Lookups later clone these
 * objects rather than handing them out directly.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandModuleClamping : CommandModule
    {
        public CommandModuleClamping()
            : base("clamping")
        {
            AddCommand(new CommandClampingCamin());
            AddCommand(new CommandClampingCamout());
            AddCommand(new CommandClampingMove()); 
            AddCommand(new CommandClampingClose());
            AddCommand(new CommandClampingMoveL());
            AddCommand(new CommandClampingPedal());
        }
    }
}
