/*
 * Builds counter and jump commands whose parameters are all short values, declared in
 * RequiredParamTypeList in the same order as the values passed to SetCommandParam. Every class
 * here has a private parameterless constructor that declares only the types, and a public
 * constructor that also supplies the values. The jump commands differ only in their ID.
 */
namespace Seltevik.PLC.CLI
{
    /// <summary>
    /// Two shorts: counter, then value.
    /// </summary>
    public class CommandSetCounter : Command
    {
        /// <summary>
        /// Private, so it can be called only from inside this class or through reflection.
        /// </summary>
        private CommandSetCounter() : base("SET_COUNTER", "COUNTER")
        {
            PlcCommand.ID = CommandID.set_counter;
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
        }

        public CommandSetCounter(short counter, short value) : base("SET_COUNTER", "COUNTER")
        {
            PlcCommand.ID = CommandID.set_counter;
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            SetCommandParam(counter, value);
        }
    }

    /// <summary>
    /// One short naming the counter.
    /// </summary>
    public class CommandIncCounter : Command
    {
        private CommandIncCounter() : base("INC_COUNTER", "COUNTER")
        {
            PlcCommand.ID = CommandID.inc_counter;
            RequiredParamTypeList.Add(typeof(short));
        }

        public CommandIncCounter(short counter) : base("INC_COUNTER", "COUNTER")
        {
            PlcCommand.ID = CommandID.inc_counter;
            RequiredParamTypeList.Add(typeof(short));
            SetCommandParam(counter);
        }
    }

    /// <summary>
    /// One short naming the counter, with ID dec_counter.
    /// </summary>
    public class CommandDecCounter : Command
    {
        private CommandDecCounter() : base("DEC_COUNTER", "COUNTER")
        {
            PlcCommand.ID = CommandID.dec_counter;
            RequiredParamTypeList.Add(typeof(short));
        }

        public CommandDecCounter(short counter) : base("DEC_COUNTER", "COUNTER")
        {
            PlcCommand.ID = CommandID.dec_counter;
            RequiredParamTypeList.Add(typeof(short));
            SetCommandParam(counter);
        }
    }


    /// <summary>
    /// Three shorts in the order counter, value, address.
    /// </summary>
    public class CommandJumpEq : Command
    {
        private CommandJumpEq() : base("JUMP_EQ", "COUNTER")
        {
            PlcCommand.ID = CommandID.jump_eq;
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
        }

        /// <summary>
        /// Values must be passed in the order the three types were declared.
        /// </summary>
        public CommandJumpEq(short counter, short value, short address) : base("JUMP_EQ", "COUNTER")
        {
            PlcCommand.ID = CommandID.jump_eq;
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            SetCommandParam(counter, value, address);
        }
    }

    /// <summary>
    /// Same three-short layout as the jump_eq command, with ID jump_neq.
    /// </summary>
    public class CommandJumpNeq : Command
    {
        private CommandJumpNeq() : base("JUMP_NEQ", "COUNTER")
        {
            PlcCommand.ID = CommandID.jump_neq;
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
        }

        public CommandJumpNeq(short counter, short value, short address) : base("JUMP_NEQ", "COUNTER")
        {
            PlcCommand.ID = CommandID.jump_neq;
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            RequiredParamTypeList.Add(typeof(short));
            SetCommandParam(counter, value, address);
        }
    }
}
