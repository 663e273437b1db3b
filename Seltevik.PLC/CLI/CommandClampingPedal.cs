/*
 * Pedal command in the clamping module taking one int. It uses PLC command ID process_pedal, the
 * same ID and one-int layout as CommandProcessPedal, so clamping.pedal and process.pedal yield the
 * same PLC command.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandClampingPedal : Command
    {

        // Aufruf: PLC.Clamping.Pedal <FP_On|FP_Off>
        public CommandClampingPedal()
            : base("pedal", "clamping")
        {
            PlcCommand.ID = CommandID.process_pedal;
            RequiredParamTypeList.Add(typeof(int));
        }

        public CommandClampingPedal(int pedalOnOff)
        : base("pedal", "clamping")
        {
            PlcCommand.ID = CommandID.process_pedal;
            RequiredParamTypeList.Add(typeof(int));
            SetCommandParam(new object[] { pedalOnOff });
        }
    }
}
