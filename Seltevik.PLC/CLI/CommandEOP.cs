/*
 * Defines a parameterless command carrying the eop command ID.
 */
using Serilog;

namespace Seltevik.PLC.CLI
{
    public class CommandEOP : Command
    {
        public CommandEOP() : base("EOP", "EOP")
        {
            PlcCommand.ID = CommandID.eop;
        }
    }
}
