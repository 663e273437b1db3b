/*
 * Declares the bending command that selects a table; its single int parameter is filled later
 * through SetCommandParam or ParseCommandParam.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandBendingSelectTable : Command
    {
        public CommandBendingSelectTable()
            : base("SelectTable", "Bending")
        {
            PlcCommand.ID = CommandID.bending_select_table;
            RequiredParamTypeList.Add(typeof(int));
        }
    }
}
