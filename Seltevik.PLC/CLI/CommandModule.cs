/*
 * Base for command modules: a module name plus a map from command name to a registered command
 * object, which GetCommand copies on every lookup.
 */
using System.Collections.Generic;

namespace Seltevik.PLC.CLI
{
    public class CommandModule
    {
        public string Module { get; private set; }

        private Dictionary<string, Command> _commands;

        public CommandModule(string name)
        {
            Module = name;
            _commands = new Dictionary<string, Command>();
        }

        protected void AddCommand(Command cmd)
        {
            // Dictionary.Add throws ArgumentException if two registered commands share a name, so
            // names within a module must be distinct.
            _commands.Add(cmd.Name, cmd);
        }

        public bool ExistsCommand(string cmdName)
        {
            return _commands.ContainsKey(cmdName);
        }

        public Command GetCommand(string cmdName)
        {
            // Cloning and resetting gives each lookup its own object instead of the registered
            // one. An unknown name throws KeyNotFoundException.
            Command command = (Command)_commands[cmdName].Clone();
            command.Reset();
            return command;
        }
    }
}
