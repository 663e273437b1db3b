/*
 * Base of the PLC commands. Each instance wraps an ST_Command with a process-wide increasing Magic
 * number. Subclasses set the command ID and the list of parameter types, then fill the parameters
 * either from values or from blank-separated text. Clone gives the copy its own Magic, and Reset
 * clears the parameters but keeps ID and Magic.
 */
using Seltevik.PLC.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Seltevik.PLC.CLI
{
    public abstract class Command : ICloneable
    {
        /// <summary>
        /// Shared by all commands. Interlocked.Increment gives each new or cloned command its own
        /// value, starting at 1, even when commands are created from several threads.
        /// </summary>
        private static uint _lastMagic;

        private readonly string _module;

        public string Name { get; private set; }

        public CommandID ID => PlcCommand.ID;

        public ST_Command PlcCommand { get; private set; }
        public List<Type> RequiredParamTypeList { get; private set; }

        public bool Enabled { get; set; } = true;
        public bool IsBlocking { get; set; } = true;
        public bool IsBendStep { get; set; }

        protected Command(string name, string module)
        {
            Name = name;
            _module = module;
            PlcCommand = new ST_Command();
            PlcCommand.Magic = Interlocked.Increment(ref _lastMagic);
            RequiredParamTypeList = new List<Type>();
        }

        // Values are converted to the required type of their position and stored in the PLC command
        public void SetCommandParam(params object[] param)
        {
            object[] values = new object[param.Length];
            for (int i = 0; i < param.Length; i++)
            {
                // Values beyond the declared types are stored unchanged. For example, with types
                // double and double, the text parts "12.5" and "100" become 12.5 and 100.0 under
                // the invariant culture. A value that cannot be converted throws.
                values[i] = i < RequiredParamTypeList.Count
                    ? Convert.ChangeType(param[i], RequiredParamTypeList[i], CultureInfo.InvariantCulture)
                    : param[i];
            }
            PlcCommand.SetCustomParam(values);
        }

        // Parameter text: values separated by blanks, one for each required type
        public void ParseCommandParam(string param)
        {
            string[] parts = param.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // The count must match exactly; otherwise an ArgumentException names the module, the
            // command and both counts.
            if (parts.Length != RequiredParamTypeList.Count)
                throw new ArgumentException(String.Format("{0}.{1} expects {2} parameters, got {3}", _module, Name, RequiredParamTypeList.Count, parts.Length));

            SetCommandParam(parts);
        }

        public object Clone()
        {
            // MemberwiseClone would share the PLC command and the type list, so both are replaced
            // to keep the copy independent of the original.
            Command cmd = (Command)MemberwiseClone();
            cmd.PlcCommand = (ST_Command)PlcCommand.Clone();
            cmd.PlcCommand.Magic = Interlocked.Increment(ref _lastMagic);
            cmd.RequiredParamTypeList = new List<Type>(RequiredParamTypeList);
            return cmd;
        }

        public void Reset()
        {
            // A fresh ST_Command drops all parameters while ID and Magic are kept.
            ST_Command cmd = new ST_Command();
            cmd.ID = PlcCommand.ID;
            cmd.Magic = PlcCommand.Magic;
            PlcCommand = cmd;
        }
    }
}
