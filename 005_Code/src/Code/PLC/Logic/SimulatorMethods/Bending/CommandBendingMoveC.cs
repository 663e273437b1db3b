using Seltevik.Core;
using System;

namespace Seltevik.PLC.CLI
{

    public class CommandBendingMoveC : Command
    {
        public CommandBendingMoveC()
            : base("MoveC", "Bending")
        {
            PlcCommand.ID = CommandID.bending_move_bend;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(String));
            RequiredParamTypeList.Add(typeof(String));
            RequiredParamTypeList.Add(typeof(double));
        }

        public CommandBendingMoveC(int beamNr, double toolRadius, String material, String length, double kompensation)
            : base("MoveC", "Bending")
        {
            PlcCommand.ID = CommandID.bending_move_bend;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(String));
            RequiredParamTypeList.Add(typeof(String));
            RequiredParamTypeList.Add(typeof(double));
            PlcCommand.SetCustomParam(beamNr, toolRadius, material, length, kompensation);
        }
    }
}
