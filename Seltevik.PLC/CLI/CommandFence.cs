/*
 * Holds the event data that CommandController passes with UserAction, which is the raw ST_Command
 * read from the HMI structure. It also holds the fence_move command, which takes one double
 * parameter.
 */
using Serilog;

namespace Seltevik.PLC.CLI
{
    public class CommandEventArgs : System.EventArgs
    {
        public Data.ST_Command PlcCommand { get; set; }

        public CommandEventArgs(Data.ST_Command cmd) : base()
        {
            PlcCommand = cmd;
        }
    }

    public class CommandFenceMoveAbs : Command
    {
        /// <summary>
        /// Declares the double parameter without a value, and can be reached only from inside this
        /// assembly.
        /// </summary>
        internal CommandFenceMoveAbs() : base("move", "fence")
        {
            PlcCommand.ID = CommandID.fence_move;
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandFenceMoveAbs(double position) : base("move", "fence")
        {
            PlcCommand.ID = CommandID.fence_move;
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(position);
        }
    }
}
