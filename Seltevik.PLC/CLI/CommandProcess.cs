/*
 * Process module with two commands: auto_off, which takes no parameters, and pedal, which takes
 * one int under PLC ID process_pedal. That is the same ID the clamping module's pedal command
 * uses.
 */
using Seltevik.PLC;
using System;

namespace Seltevik.PLC.CLI

{
    public class CommandModuleProcess : CommandModule
    {
        public CommandModuleProcess()
            : base("process")
        {
            AddCommand(new CommandProcessAutoOff());
            AddCommand(new CommandProcessPedal());
        }
    }

    public class CommandProcessAutoOff : Command
    {
        public CommandProcessAutoOff()
            : base("auto_off", "process")
        {
            PlcCommand.ID = CommandID.process_auto_off;
        }
    }

    public class CommandProcessPedal : Command
    {
        public CommandProcessPedal()
            : base("pedal", "process")
        {
            PlcCommand.ID = CommandID.process_pedal;
            RequiredParamTypeList.Add(typeof(int));
        }

        public CommandProcessPedal(int pedal)
            : base("pedal", "process")
        {
            PlcCommand.ID = CommandID.process_pedal;
            RequiredParamTypeList.Add(typeof(int));
            // Fills the single int directly, for code that builds the command without parsing
            // text.
            SetCommandParam(new Object[] { pedal });
        }
    }
}
