/*
 * Builds the clamping command move_min with its position and speed, both sent as double in that
 * order.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandClampingMoveMin : Command
    {
        public CommandClampingMoveMin(double position, double speed)
            : base("move_min", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_move_min;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { position, speed });
        }
    }
}
