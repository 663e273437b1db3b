/*
 * Clamping command moveL with a single double position under PLC command ID clamping_movel. It
 * comes in a parameterless form for parsing and in a form that sets the position directly.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI
{
    public class CommandClampingMoveL : Command
    {
        // Aufruf: PLC.Clamping.moveL <Position>
        public CommandClampingMoveL()
            : base("moveL", "clamping")
        {

            PlcCommand.ID = CommandID.clamping_movel;
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandClampingMoveL(double moveToLight)
            : base("moveL", "clamping")
        //Kommandokonstruktor mit Bewegungsposition
        {
            PlcCommand.ID = CommandID.clamping_movel;
            RequiredParamTypeList.Add(typeof(double));

            SetCommandParam(new object[] { moveToLight });
        }
    }
}
