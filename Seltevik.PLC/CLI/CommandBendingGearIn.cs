/*
 * Bending command GearIn with its PLC command ID and no parameters.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandBendingGearIn : Command
    {
        public CommandBendingGearIn()
            : base("GearIn", "Bending")
        {
            PlcCommand.ID = CommandID.bending_gearin;
        }
    }
}
