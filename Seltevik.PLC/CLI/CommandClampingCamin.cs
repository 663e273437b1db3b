/*
 * Clamping command CamIn taking one double speed. The parameterless form only declares the type,
 * and the speed constructor also sets the value, so the command comes filled without any text to
 * parse.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandClampingCamin : Command
    {

        // Aufruf: PLC.Clamping.CamIn <Geschwindigkeit>
        public CommandClampingCamin()
            : base("CamIn", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_camin;
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandClampingCamin(double speed)
        : base("CamIn", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_camin;
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { speed });
        }
    }
}
