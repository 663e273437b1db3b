/*
 * Bending command MoveSync in two forms that share PLC command ID bending_move_sync. The
 * registered parameterless form expects an int beam number and a double angle. The four-double
 * constructor instead fills lower position, lower speed, upper position and upper speed, in that
 * order, so the number and types of parameters depend on which constructor built the command.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandBendingMoveSync : Command
    {

        // Parameter :
        //  - Träger   -> Längster Träger = 1, Kürzest = 2
        //  - Winkel   -> Grad + (optional) Tool-Kompensation aus Verfahrweg errechnet


        // Aufruf: PLC.Bending.MoveSync Träger Winkel
        public CommandBendingMoveSync()
            : base("MoveSync", "Bending")
        {
            PlcCommand.ID = CommandID.bending_move_sync;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandBendingMoveSync(double lowerPosition, double lowerSpeed, double upperPosition, double upperSpeed)
            : base("MoveSync", "Bending")
        {
            PlcCommand.ID = CommandID.bending_move_sync;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { lowerPosition, lowerSpeed, upperPosition, upperSpeed });
        }
    }
}
