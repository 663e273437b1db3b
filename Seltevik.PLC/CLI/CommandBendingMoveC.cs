/*
 * Bending command MoveC, whose constructors all use PLC command ID bending_move_bend but declare
 * different parameter lists. The parameterless constructor is the one the bending module
 * registers, so text commands are checked against int, double, string, string, double. The other
 * constructors build filled commands in code. One carries those same five values, and two pass
 * beam, position and speed, with an optional bool, through SetCommandParam.
 */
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
            // Values go through SetCustomParam on the PLC command rather than SetCommandParam,
            // while the type list still declares the five types in the same order.
            PlcCommand.SetCustomParam(beamNr, toolRadius, material, length, kompensation);
        }

        public CommandBendingMoveC(int beamNr, double position, double speed)
            : base("MoveC", "Bending")
        {
            PlcCommand.ID = CommandID.bending_move_bend;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            SetCommandParam(new object[] { beamNr, position, speed });
        }

        public CommandBendingMoveC(int beamNr, double position, double speed, bool moveBack)
            : base("MoveC", "Bending")
        {
            PlcCommand.ID = CommandID.bending_move_bend;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(bool));
            SetCommandParam(new object[] { beamNr, position, speed, moveBack });
        }
    }
}
