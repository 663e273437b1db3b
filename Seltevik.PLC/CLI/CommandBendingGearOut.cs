/*
 * Bending command GearOut with its PLC command ID and no parameters.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandBendingGearOut : Command
    {
        // Aufruf: PLC.Bending.GearOut
        public CommandBendingGearOut()
            : base("GearOut", "Bending")
        {
            PlcCommand.ID = CommandID.bending_gearout;
        }
    }
}
