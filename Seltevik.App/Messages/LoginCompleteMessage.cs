/*
 * Carries two public mutable flags, the call's success and the user's logged-in state.
 */
namespace Seltevik.App.Messages
{
    public class LoginCompleteMessage
    {
        public bool IsSuccessfull;
        public bool IsUserLoggegIn;

        public LoginCompleteMessage(bool isSuccessfull, bool isUserLoggedIn)
        {
            IsSuccessfull = isSuccessfull;
            IsUserLoggegIn = isUserLoggedIn;
        }
    }
}
