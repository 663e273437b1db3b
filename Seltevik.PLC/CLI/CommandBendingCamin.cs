/*
 * Bending command CamIn that carries only its PLC command ID and declares no parameters.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandBendingCamin : Command
    {
        // Aufruf: PLC.Bending.CamIn
        public CommandBendingCamin()
            : base("CamIn", "Bending")
        {
            PlcCommand.ID = CommandID.bending_camin;
        }
    }
}
