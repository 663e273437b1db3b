/*
 * Defines a parameterless command that sets the PLC command ID to cutter_cut.
 */
using Seltevik.PLC.Data;
using Serilog;

namespace Seltevik.PLC.CLI
{
    public class CommandCutterCut : Command
    {
        public CommandCutterCut() : base("cut", "cutter")
        {
            PlcCommand.ID = CommandID.cutter_cut;
        }
    }
}
