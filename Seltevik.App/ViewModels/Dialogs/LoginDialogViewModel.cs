/*
 * Dialog state for choosing one of two roles and checking the entry through AccessService. The
 * first role is checked against a fixed password. The second is checked against a numeric response
 * to a generated challenge number. Login runs either from LoginCommand or from a
 * ShowKeyboardMessage flagged IsEnter, and both paths go through CheckPassword. On success, the
 * window hosting LoginDialogView closes with DialogResult true. On failure, InvalidPassword is
 * shown and a new challenge is drawn. The constructor registers with Messenger, so Dispose must be
 * called to unregister.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.App.VirtualKeyboard;
using Seltevik.App.Views.Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class LoginDialogViewModel : DialogViewModel, IDisposable
    {
        private ObservableCollection<string> userCollection;
        private string selectedUser;
        private string password;
        private Visibility invalidPassword = Visibility.Collapsed;
        private Visibility keyboardVisibility = Visibility.Hidden;
        private VirtualKeyboardType keyboardType = VirtualKeyboardType.AlphaNumeric;
        private TextBox inputElement;
        private bool isEnter;
        private int adminChallange;
        private string challangeText;

        public ObservableCollection<string> UserCollection
        {
            get => userCollection;
            set
            {
                if (object.Equals(userCollection, value))
                    return;
                userCollection = value;
                RaisePropertyChanged("AdminLoginVisible");
                RaisePropertyChanged("EngineerLoginVisible");
                RaisePropertyChanged("LoginCommand");
                RaisePropertyChanged("UserCollection");
            }
        }

        public string SelectedUser
        {
            get => selectedUser;
            set
            {
                if (string.Equals(selectedUser, value, StringComparison.Ordinal))
                    return;
                selectedUser = value;
                RaisePropertyChanged("AdminLoginVisible");
                RaisePropertyChanged("EngineerLoginVisible");
                RaisePropertyChanged("LoginCommand");
                RaisePropertyChanged("SelectedUser");
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                    return;
                password = value;
                RaisePropertyChanged("LoginCommand");
                RaisePropertyChanged("Password");
            }
        }

        /// <summary>
        /// Collapsed while the first entry is selected. This needs UserCollection to hold at least
        /// two entries, which the constructor provides.
        /// </summary>
        public Visibility AdminLoginVisible
            => SelectedUser == UserCollection[0] ? Visibility.Collapsed : Visibility.Visible;

        public Visibility EngineerLoginVisible
            => SelectedUser == UserCollection[1] ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Read straight from AccessService. No change notification is raised for it here.
        /// </summary>
        public Visibility ChangePasswordVisible
            => AccessService.Default.SupervisorVisible;

        public Visibility InvalidPassword
        {
            get => invalidPassword;
            set
            {
                if (invalidPassword == value)
                    return;
                invalidPassword = value;
                RaisePropertyChanged("InvalidPassword");
            }
        }

        public Visibility KeyboardVisibility
        {
            get => keyboardVisibility;
            set
            {
                if (keyboardVisibility == value)
                    return;
                keyboardVisibility = value;
                RaisePropertyChanged("KeyboardVisibility");
            }
        }

        public VirtualKeyboardType KeyboardType
        {
            get => keyboardType;
            set
            {
                if (keyboardType == value)
                    return;
                keyboardType = value;
                RaisePropertyChanged("KeyboardType");
            }
        }

        public TextBox InputElement
        {
            get => inputElement;
            set
            {
                if (object.Equals(inputElement, value))
                    return;
                inputElement = value;
                RaisePropertyChanged("InputElement");
            }
        }

        public bool IsEnter
        {
            get => isEnter;
            private set
            {
                if (isEnter == value)
                    return;
                isEnter = value;
                RaisePropertyChanged("LoginCommand");
                RaisePropertyChanged("IsEnter");
            }
        }

        public string ChallangeText
        {
            get => challangeText;
            set
            {
                if (string.Equals(challangeText, value, StringComparison.Ordinal))
                    return;
                challangeText = value;
                RaisePropertyChanged("ChallangeText");
            }
        }

        /// <summary>
        /// UserCollection is filled before SelectedUser is set, because the visibility getters
        /// index into it.
        /// </summary>
        public LoginDialogViewModel()
        {
            UserCollection = new ObservableCollection<string>();
            UserCollection.Add(App.GetLocString("lbl_RoleSupervisor"));
            UserCollection.Add(App.GetLocString("lbl_RoleAdmin"));
            SelectedUser = UserCollection[0];
            NewChallange();
            Messenger.Default.Register<ShowKeyboardMessage>(this, ShowKeyboard);
        }

        /// <summary>
        /// Multiples of 10 are raised by one, so 120 becomes 121. The text pads to four digits, so
        /// 7 shows as 0007.
        /// </summary>
        private void NewChallange()
        {
            adminChallange = AccessService.Default.GetAdminChallange();
            if (adminChallange % 10 == 0)
                adminChallange++;
            ChallangeText = $"Admin challange: {adminChallange:0000}";
        }

        /// <summary>
        /// Every keyboard message hides the keyboard. Only one with IsEnter attempts a login.
        /// </summary>
        private void ShowKeyboard(ShowKeyboardMessage msg)
        {
            KeyboardVisibility = Visibility.Hidden;
            IsEnter = msg.IsEnter;

            if (msg.IsEnter)
            {
                if (CheckPassword())
                    CloseWindow();
                else
                {
                    InvalidPassword = Visibility.Visible;
                    NewChallange();
                }
            }
        }

        /// <summary>
        /// Every open window is scanned, and each one hosting LoginDialogView is closed. Setting
        /// DialogResult requires the window to have been opened with ShowDialog.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (((ContentControl)window).Content is LoginDialogView)
                {
                    ReturnValue = true;
                    window.DialogResult = true;
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Sets AccessService.Default.Role as a side effect and returns whether login succeeded.
        /// </summary>
        private bool CheckPassword()
        {
            // The supervisor check is an ordinal, case-sensitive match against a fixed string.
            if (SelectedUser == UserCollection[0] && Password == "<SUPERVISOR_PASSWORD>")
            {
                AccessService.Default.Role = UserRole.Supervisor;
                return true;
            }

            if (SelectedUser == UserCollection[1])
            {
                try
                {
                    // An empty, non-numeric or out-of-range entry throws in int.Parse, and the
                    // catch turns that into false. Success is judged by whether GetTemporaryAccess
                    // left Role as Administrator.
                    int password = int.Parse(Password);
                    AccessService.Default.GetTemporaryAccess(adminChallange, password);
                    return AccessService.Default.Role == UserRole.Administrator;
                }
                catch
                {
                    return false;
                }
            }

            // Reached only when the first role is selected and the password did not match. Role
            // drops to Operator.
            AccessService.Default.Role = UserRole.Operator;
            return false;
        }

        /// <summary>
        /// Unregisters every message for this instance, so ShowKeyboard stops receiving keyboard
        /// messages once the dialog is done.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// A new command is created on each read. Raising "LoginCommand" makes bindings fetch it
        /// again.
        /// </summary>
        public RelayCommand LoginCommand
            => new RelayCommand(Login);

        /// <summary>
        /// Same outcome as the Enter path in ShowKeyboard, except that the keyboard visibility is
        /// not changed.
        /// </summary>
        private void Login()
        {
            if (CheckPassword())
                CloseWindow();
            else
            {
                InvalidPassword = Visibility.Visible;
                NewChallange();
            }
        }
    }
}
