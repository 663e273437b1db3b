/*
 * Bending command SwitchTable with its PLC command ID and no parameters.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandBendingSwitchTable : Command
    {
        public CommandBendingSwitchTable()
            : base("SwitchTable", "Bending")
        {
            PlcCommand.ID = CommandID.bending_switch_table;
        }
    }
}
