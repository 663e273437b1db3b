/*
 * Wraps the Profile given to the constructor in a property that stays publicly settable.
 */
using Seltevik.App.Core;

namespace Seltevik.App.Messages
{
    public class ChangeCurrentProfileMessage
    {
        public Profile Profile { get; set; }

        public ChangeCurrentProfileMessage(Profile profile)
        {
            Profile = profile;
        }

    }
}
