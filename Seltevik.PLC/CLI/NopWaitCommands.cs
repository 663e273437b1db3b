/*
 * Two parameterless commands, NOP and WAIT_ALL_READY. Each uses its own name as its module name
 * and carries only its PLC command ID.
 */
using Seltevik.Core;
using MathNet.Numerics.LinearAlgebra;

namespace Seltevik.PLC.CLI
{
    public class CommandNOP : Command
    {
        public CommandNOP()
            : base("NOP", "NOP")
        {
            PlcCommand.ID = CommandID.nop;
        }
    }

    public class CommandWaitAllReady : Command
    {
        public CommandWaitAllReady()
            : base("WAIT_ALL_READY", "WAIT_ALL_READY")
        {
            PlcCommand.ID = CommandID.wait_all_ready;
        }
    }


    

}
