/*
 * Clamping command Close with two doubles, position then speed. The parameterless form is the one
 * the clamping module registers for text input. The other constructor fills both values in that
 * same order.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandClampingClose : Command
    {
        public CommandClampingClose()
            : base("Close", "clamping")
        {

            PlcCommand.ID = CommandID.clamping_close;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandClampingClose(double position, double speed)
            : base("Close", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_close;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { position, speed });
        }
    }
}
