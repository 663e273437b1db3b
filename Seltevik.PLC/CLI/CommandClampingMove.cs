/*
 * Clamping command move with a target position and an optional speed. The parameterless and
 * one-value constructors declare a single double, and the two-value constructor declares two, so
 * the registered form carries only the position.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandClampingMove : Command
    {
        // Aufruf: PLC.Clamping.move <Position>
        public CommandClampingMove()
            : base("move", "clamping")
        {

            PlcCommand.ID = CommandID.clamping_move;
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandClampingMove(double moveTo)
            : base("move", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_move;
            RequiredParamTypeList.Add(typeof(double));

            SetCommandParam(new object[] { moveTo });
        }

        /// <summary>
        /// Declares a second double for speed, so this form carries two values where the registered
        /// form carries one.
        /// </summary>
        public CommandClampingMove(double moveTo, double speed)
            : base("move", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_move;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));

            SetCommandParam(new object[] { moveTo, speed });
        }
    }
}
