/*
 * Builds a comment command whose one required parameter is the comment text as a string.
 */
namespace Seltevik.PLC.CLI
{
    public class CommandComment : Command
    {
        public CommandComment(string comment) : base("COMMENT", "COMMENT")
        {
            PlcCommand.ID = CommandID.comment;
            RequiredParamTypeList.Add(typeof(string));
            SetCommandParam(comment);
        }
    }
}
