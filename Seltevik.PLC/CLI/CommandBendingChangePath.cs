/*
 * Builds the bending command that changes the bend path of one beam, using tool radius, sheet
 * thickness and bend radius.
 */
using Seltevik.PLC.Data;

namespace Seltevik.PLC.CLI
{
    public class CommandBendingChangePath : Command
    {
        public CommandBendingChangePath(BendCheekPosition position, BendPathType pathType, double toolRadius, double sheetThickness, double bendRadius)
            : base("ChangePath", "Bending")
        {
            PlcCommand.ID = CommandID.bending_change_path;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(int));
            // The enums are cast to int to match the declared types. The path type is sent last,
            // in a different position than in the constructor.
            SetCommandParam(new object[] { (int)position, toolRadius, sheetThickness, bendRadius, (int)pathType });
        }
    }
}
