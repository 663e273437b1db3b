/*
 * Steps of the login form, numbered from Login to Complete.
 */
namespace Seltevik.App.ViewModels
{
    public enum LoginFormSteps
    {
        Login = 0,
        SignUp = 1,
        ConfirmEmail = 2,
        Complete = 3
    }
}
