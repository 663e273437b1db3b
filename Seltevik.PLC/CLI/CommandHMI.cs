/*
 * Defines the hmi module and two HMI commands. The module registers only the table command, whose
 * parameters are beam, tool radius, sheet thickness, bend radius and path type, declared as int,
 * three doubles and int. The user action command takes an action and a message as two ints. Both
 * commands can also be built filled in code.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using System;

namespace Seltevik.PLC.CLI

{
    public class CommandModuleHMI : CommandModule
    {
        public CommandModuleHMI()
            : base("hmi")
        {
            AddCommand(new CommandHMITable());
        }
    }

    public class CommandHMITable : Command
    {
        public CommandHMITable()
            : base("table", "HMI")
        {
            PlcCommand.ID = CommandID.hmi_table;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(int));
        }

        public CommandHMITable(int bendingBeam, double toolRadius, double sheetThickness, double bendRadius, BendPathType pathType)
            : base("table", "HMI")
        {
            PlcCommand.ID = CommandID.hmi_table;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(int));
            // The path type enum is cast to int so the value matches the int slot at the end of
            // the type list.
            SetCommandParam(new Object[] { bendingBeam, toolRadius, sheetThickness, bendRadius, ((int)pathType) });
        }
    }


    public class CommandHMIUserAction : Command
    {
        public CommandHMIUserAction()
            : base("user_action", "HMI")
        {
            PlcCommand.ID = CommandID.hmi_user_action;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(int));
        }

        public CommandHMIUserAction(int action, int message)
            : base("user_action", "HMI")
        {
            PlcCommand.ID = CommandID.hmi_user_action;
            RequiredParamTypeList.Add(typeof(int));
            RequiredParamTypeList.Add(typeof(int));
            SetCommandParam(new Object[] { action, message });
        }

        /// <summary>
        /// Chains to the two-int constructor with message 0, so a user action given without a
        /// message still carries both ints.
        /// </summary>
        public CommandHMIUserAction(int action)
            : this(action, 0)
        {
        }
    }
}
