/*
 * Bending command Correction with four parameters declared as string, string, double, string, in
 * the same order as Curve, Mat, Target and U. It has only the parameterless constructor, so the
 * values come from parsed text.
 */
using System;

namespace Seltevik.PLC.CLI
{
    public class CommandBendingCorrection : Command
    {

        // Parameter :
        //  - Curve (Correctioncurve)
        //  - Mat (Length(n;1))
        //  - Target (Grad)
        //  - U (Length(n;1))


        public CommandBendingCorrection()
            : base("Correction", "Bending")
        {
            PlcCommand.ID = CommandID.bending_correction;
            RequiredParamTypeList.Add(typeof(String));
            RequiredParamTypeList.Add(typeof(String));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(String));
        }
    }
}
