/*
 * Groups four small messages: a profile with a starting step index, a startup result flag, an
 * integer user action code and a veil visibility flag.
 */
using Seltevik.App.Core;

namespace Seltevik.App.Messages
{
    public class StartProfileMessage
    {
        public Profile Profile { get; private set; }
        public int StartStep { get; private set; }

        public StartProfileMessage(Profile p, int step)
        {
            Profile = p;
            StartStep = step;
        }
    }

    public class StartupCompleteMessage
    {
        /// <summary>
        /// Private and readonly, so only the constructor can set it.
        /// </summary>
        private readonly bool IsSuccessfull;

        /// <summary>
        /// Callers that pass no argument get true.
        /// </summary>
        public StartupCompleteMessage(bool isSuccessfull = true)
        {
            IsSuccessfull = isSuccessfull;
        }
    }

    public class UserActionMessage
    {
        public int UserAction { get; set; }

        public UserActionMessage(int action)
        {
            UserAction = action;
        }
    }

    public class VeilVisibleMessage
    {
        public bool IsVeilVisible { get; set; }

        public VeilVisibleMessage(bool b)
        {
            IsVeilVisible= b;
        }
    }
}
