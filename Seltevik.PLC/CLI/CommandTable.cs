/*
 * Table module with a single move command carrying one double position. The parameterless form
 * serves text parsing and the position constructor fills the value in code; both use PLC ID
 * table_move.
 */
using Seltevik.PLC;

namespace Seltevik.PLC.CLI

{
    public class CommandModuleTable : CommandModule
    {
        public CommandModuleTable()
            : base("table")
        {
            AddCommand(new CommandTableMove());
        }
    }

    public class CommandTableMove : Command
    {

        public CommandTableMove()
            : base("move", "table")
        {
            PlcCommand.ID = CommandID.table_move;
            RequiredParamTypeList.Add(typeof(double));
        }


        public CommandTableMove(double position)
            : base("move", "table")
        {
            PlcCommand.ID = CommandID.table_move;
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { position });
        }
    }
}
