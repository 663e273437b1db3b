/*
 * Cutter module registered under cutter with no commands, so every lookup in it fails.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandModuleCutter : CommandModule
    {
        public CommandModuleCutter()
            : base("cutter")
        {
        }
    }
}
