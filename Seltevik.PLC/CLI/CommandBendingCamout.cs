/*
 * Bending command CamOut that carries only its PLC command ID and declares no parameters.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandBendingCamout : Command
    {
        // Aufruf: PLC.Bending.CamOut
        public CommandBendingCamout()
            : base("CamOut", "Bending")
        {
            PlcCommand.ID = CommandID.bending_camout;
        }
    }
}
