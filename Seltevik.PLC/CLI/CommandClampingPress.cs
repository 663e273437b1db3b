/*
 * Builds the clamping press command with position and speed, both converted to double and stored
 * in that order.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandClampingPress : Command
    {
        public CommandClampingPress(double position, double speed)
            : base("press", "clamping")
        {
            PlcCommand.ID = CommandID.clamping_press;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { position, speed });
        }
    }
}
