/*
 * Builds the clamping proc_end command: it sets the command ID, requires two double parameters and
 * stores position and then speed in that same order.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandClampingProcEnd : Command
    {
        public CommandClampingProcEnd(double position, double speed)
            : base("proc_end", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_proc_end;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { position, speed });
        }
    }
}
