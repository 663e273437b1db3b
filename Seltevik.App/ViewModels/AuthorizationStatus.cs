/*
 * Outcomes of login, signup and email confirmation, with None as the zero default.
 */
namespace Seltevik.App.ViewModels
{
    public enum AuthorizationStatus
    {
        None = 0,
        LoginFailed = 1,
        LoginSuccessfull = 2,
        EmailConfirmationFailed = 3,
        ConfirmSignup = 4,
        SignupFailed = 5,
        UserExist = 6
    }
}
