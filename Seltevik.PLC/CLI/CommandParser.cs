/*
 * Turns a text line into a filled command object. The constructor registers seven modules under
 * lowercased names. EvaluateCommand splits the text at the first dot and the first space, looks up
 * the module and then the command, and has the copy parse its parameters. Any failure along the
 * way becomes one exception listing the valid module names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltevik.PLC.CLI
{
    public class CommandParser
    {
        private Dictionary<string, CommandModule> _modules;

        public CommandParser()
        {
            _modules = new Dictionary<string, CommandModule>();

            // hier folgen alle Module
            AddModule(new CommandModuleClamping());
            AddModule(new CommandModuleTable());
            AddModule(new CommandModuleGripper());
            AddModule(new CommandModuleBending());
            AddModule(new CommandModuleHMI());
            AddModule(new CommandModuleCutter());
            AddModule(new CommandModuleProcess());
        }


        private void AddModule(CommandModule module)
        {
            _modules.Add(module.Module.ToLower(), module);
        }

        // entnimmt aus einem Kommandostring Modul, Kommando und Parameter, initialisiert ein Command-Objekt und übergibt dieses.
        // erwarteter Kommandostring Format:   <Module>.<Command> <Parameter...>
        // wenn das Kommando nicht geparst werden kann, wird eine Exception geworfen
        public Command EvaluateCommand(string command)
        {
            try
            {
                string moduleName = command.Substring(0, command.IndexOf('.'));            //Modul
                // The length runs from just after the dot up to and including the first space, and
                // Trim drops that space. For clamping.move 12.5 the dot is at index 8 and the
                // space at 13, so Substring(9, 5) gives "move " and Trim gives move.
                string commandName = command.Substring(command.IndexOf('.') + 1, command.Contains(' ') ? command.IndexOf(' ') - command.IndexOf('.') : command.Length - command.IndexOf('.') - 1).Trim();      //Kommando
                // Without a space the start index is the string length, which yields an empty
                // parameter string. With a space, everything after the first space is taken, so
                // 12.5 in the example.
                string commandParams = command.Substring(command.Contains(' ') ? command.IndexOf(' ') + 1 : command.Length).Trim();      // Kommando-Parameter

                // Module names match regardless of case because both the key and the lookup are
                // lowercased. Command names are not lowercased and must match the registered name
                // exactly.
                CommandModule module = _modules[moduleName.ToLower()];     // Modulobjekt
                Command cmd = module.GetCommand(commandName);                         //Kommandoobjekt
                cmd.ParseCommandParam(commandParams);

                return cmd;
            }
            catch
            {
                // Whatever failed, the original exception is discarded and replaced by one naming
                // the input and the module keys, joined with commas.
                String moduleNames = "";
                foreach (String key in _modules.Keys)
                {
                    if (moduleNames != "")
                        moduleNames += ", ";
                    moduleNames += key;
                }
                throw new Exception(String.Format("Ungültiges Kommando '{0}'! Syntax <Modul>.<Kommando> Parameter.\n\nGültige Modulnamen sind: {1}", command, moduleNames));
            }
        }
    }
}
