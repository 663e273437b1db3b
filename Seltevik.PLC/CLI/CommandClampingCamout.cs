/*
 * Clamping command CamOut that carries only its PLC command ID and declares no parameters.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandClampingCamout : Command
    {

        // Aufruf: PLC.Clamping.CamOut
        public CommandClampingCamout()
            : base("CamOut", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_camout;
        }
    }
}
