/*
 * Drives the login and sign-up screen: it switches between the login and sign-up steps and holds
 * the entered credentials as bindable properties. It also shows or hides an on-screen keyboard for
 * a target text box in response to ShowKeyboardMessage. It raises Finished when the flow ends.
 * When the machine configuration does not require login, the constructor queues LoginComplete on
 * the dispatcher, so Finished fires without any user input. Every property setter ignores an equal
 * value; otherwise it stores the new value and raises PropertyChanged with the old and new values.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.VirtualKeyboard;
using Seltevik.Config;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Seltevik.App.ViewModels;

public class LoginViewModel : BaseViewModel
{
    #region Constructors

    public LoginViewModel()
    {
        // Messenger.Default keeps this instance registered as a recipient until LoginComplete
        // unregisters it.
        Messenger.Default.Register<ShowKeyboardMessage>(this, ShowKeyboard);

        // The call is queued rather than made directly. A synchronous Finished inside the
        // constructor would run before the caller could attach a handler, because the object has
        // not been returned yet.
        if (MachineConfigService.Instance.ConfigData.AppConfig.RequireLogin == false)
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(LoginComplete));
        // RememberUser starts true exactly when login is not required, and false when it is.
        RememberUser = !MachineConfigService.Instance.ConfigData.AppConfig.RequireLogin;
    }

    #endregion Constructors

    #region Private Methods

    /// <summary>
    /// Reached from LoginCompleteCommand, SkipRegistrationCommand or the deferred constructor call.
    /// Unregistering first means that keyboard messages sent by Finished handlers, or sent later,
    /// no longer reach this instance. With no subscribers, Finished?.Invoke does nothing.
    /// </summary>
    private void LoginComplete()
    {
        Messenger.Default.Unregister<ShowKeyboardMessage>(this);
        Finished?.Invoke(this, EventArgs.Empty);
    }

    private void ShowSignupForm()
    {
        // AuthorizationStatus is reset so that a status left over from the other step is not shown
        // on the new form.
        LoginFormStep = LoginFormSteps.SignUp;
        AuthorizationStatus = AuthorizationStatus.None;
    }

    private void ShowLoginForm()
    {
        LoginFormStep = LoginFormSteps.Login;
        AuthorizationStatus = AuthorizationStatus.None;

        // Unlike ShowSignupForm, returning to the login form also clears RememberUser. This holds
        // even when the constructor set it to true.
        RememberUser = false;
    }

    private async Task DoLogin()
    {
    }

    private async Task ConfirmEmail()
    {
    }

    private async Task CreateAccount()
    {
    }

    private void ShowKeyboard(ShowKeyboardMessage message)
    {
        // The target text box, the visibility and the keyboard type are copied from the message.
        // Visible is used only when IsKeyboardVisible is true; otherwise Collapsed is used.
        InputElement = message.TextBox;
        KeyboardVisibility = message.IsKeyboardVisible ? Visibility.Visible : Visibility.Collapsed;
        KeyboardType = message.Type;
    }

    #endregion Private Methods

    #region Properties

    public ICommand StartCommand { get; }
    public ICommand AbortCommand { get; private set; }

    /// <summary>
    /// Each read of a command property builds a new RelayCommand, so two bindings never share one
    /// instance.
    /// </summary>
    public RelayCommand ShowSignupFormCommand
    {
        get { return new RelayCommand(ShowSignupForm); }
    }

    public RelayCommand ShowLoginFormCommand
    {
        get { return new RelayCommand(ShowLoginForm); }
    }

    public RelayCommand LoginCompleteCommand
    {
        get { return new RelayCommand(LoginComplete); }
    }

    public RelayCommand SkipRegistrationCommand
    {
        get { return new RelayCommand(LoginComplete); }
    }

    public RelayCommand CreateAccountCommand
    {
        // The async lambda becomes an async void Action, so Execute returns without waiting for
        // the task to complete.
        get { return new RelayCommand(async () => await CreateAccount()); }
    }

    public RelayCommand ConfirmEmailCommand
    {
        get { return new RelayCommand(async () => await ConfirmEmail()); }
    }

    public RelayCommand DoLoginCommand
    {
        get { return new RelayCommand(async () => await DoLogin()); }
    }

    public string UserName
    {
        get { return _userName; }
        set
        {
            // An ordinal comparison means that only an exact character difference raises a
            // notification. Two nulls count as equal.
            if (string.Equals(_userName, value, StringComparison.Ordinal))
                return;
            // The old value is read through the getter before the field is overwritten, so the
            // notification carries both values.
            var oldValue = UserName;
            _userName = value;
            RaisePropertyChanged(nameof(UserName), oldValue, UserName);
        }
    }

    public string UserEmail
    {
        get { return _userEmail; }
        set
        {
            if (string.Equals(_userEmail, value, StringComparison.Ordinal))
                return;
            var oldValue = UserEmail;
            _userEmail = value;
            RaisePropertyChanged(nameof(UserEmail), oldValue, UserEmail);
        }
    }

    public string Password
    {
        get { return _password; }
        set
        {
            if (string.Equals(_password, value, StringComparison.Ordinal))
                return;
            var oldValue = Password;
            _password = value;
            RaisePropertyChanged(nameof(Password), oldValue, Password);
        }
    }

    public string ConfirmationCode
    {
        get { return _confirmationCode; }
        set
        {
            if (string.Equals(_confirmationCode, value, StringComparison.Ordinal))
                return;
            var oldValue = ConfirmationCode;
            _confirmationCode = value;
            RaisePropertyChanged(nameof(ConfirmationCode), oldValue, ConfirmationCode);
        }
    }

    public bool RememberUser
    {
        get { return _rememberUser; }
        set
        {
            if (_rememberUser == value)
                return;
            var oldValue = RememberUser;
            _rememberUser = value;
            RaisePropertyChanged(nameof(RememberUser), oldValue, RememberUser);
        }
    }

    public LoginFormSteps LoginFormStep
    {
        get { return _loginFormStep; }
        set
        {
            if (_loginFormStep == value)
                return;
            var oldValue = LoginFormStep;
            _loginFormStep = value;
            RaisePropertyChanged(nameof(LoginFormStep), oldValue, LoginFormStep);
        }
    }

    public AuthorizationStatus AuthorizationStatus
    {
        get { return _authorizationStatus; }
        set

        {
            if (_authorizationStatus == value)
                return;
            var oldValue = AuthorizationStatus;
            _authorizationStatus = value;
            RaisePropertyChanged(nameof(AuthorizationStatus), oldValue, AuthorizationStatus);
        }
    }

    /// <summary>
    /// The keyboard starts hidden until a ShowKeyboardMessage with IsKeyboardVisible set arrives.
    /// </summary>
    private Visibility _keyboardVisibility = Visibility.Collapsed;

    public Visibility KeyboardVisibility
    {
        get { return _keyboardVisibility; }
        set
        {
            if (_keyboardVisibility == value)
                return;
            var oldValue = KeyboardVisibility;
            _keyboardVisibility = value;
            RaisePropertyChanged(nameof(KeyboardVisibility), oldValue, KeyboardVisibility);
        }
    }

    private VirtualKeyboardType _keyboardType;

    public VirtualKeyboardType KeyboardType
    {
        get { return _keyboardType; }
        set
        {
            if (_keyboardType == value)
                return;
            var oldValue = KeyboardType;
            _keyboardType = value;
            RaisePropertyChanged(nameof(KeyboardType), oldValue, KeyboardType);
        }
    }

    private TextBox _inputElement;
    private AuthorizationStatus _authorizationStatus;
    private LoginFormSteps _loginFormStep;
    private bool _rememberUser;
    private string _confirmationCode;
    private string _password;
    private string _userEmail;
    private string _userName;
    public TextBox InputElement
    {
        get { return _inputElement; }
        set
        {
            if (Equals(_inputElement, value))
                return;

            var oldValue = InputElement;
            _inputElement = value;
            RaisePropertyChanged(nameof(InputElement), oldValue, InputElement);
        }
    }

    #endregion Properties

    #region events

    /// <summary>
    /// Raised with EventArgs.Empty once per LoginComplete call.
    /// </summary>
    public event EventHandler Finished;

    #endregion events

    internal bool IsIndeterminate = false;
}
