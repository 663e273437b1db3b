/*
 * Opens dialogs as borderless, transparent windows that cover the active screen and host a
 * caller-supplied view bound to an optional DialogViewModel. The Show methods block until the
 * window closes and turn its DialogResult into a return value. The Create methods return the
 * window without showing it, and ShowInfo shows a buttonless window without blocking. A
 * DialogViewModel closes the window hosting it when a CloseDialogMessage arrives through the MVVM
 * Light default messenger, and stores the ReturnValue that the Show methods hand back.
 */
using System.Windows;
using System.Windows.Controls;
using Seltevik.App.Messages;
using Seltevik.App.Views.Dialogs;
using GalaSoft.MvvmLight;

namespace Seltevik.App.Core
{
    public static class DialogService
    {
        /// <summary>
        /// The view model gets the button type before it becomes the view's DataContext. Without a
        /// view model, the view keeps whatever DataContext it already had.
        /// </summary>
        public static object ShowDialog(string title, FrameworkElement view, DialogViewModel viewModel = null, DialogButtonsType dialogButtonsType = DialogButtonsType.Close)
        {
            if (viewModel != null)
            {
                viewModel.DialogButtonsType = dialogButtonsType;
                view.DataContext = viewModel;
            }

            // Position and size are the active screen's bounds divided by App.ActiveScreenDpi, so
            // the window fills that screen.
            var window = new MessageWindow
            {
                Title = title,
                Content = view,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DialogButtonsType = dialogButtonsType,
                Left = App.ActiveScreen.Bounds.Left / App.ActiveScreenDpi,
                Top = App.ActiveScreen.Bounds.Top / App.ActiveScreenDpi,
                Width = App.ActiveScreen.Bounds.Width / App.ActiveScreenDpi,
                Height = App.ActiveScreen.Bounds.Height / App.ActiveScreenDpi
            };
            // A true DialogResult yields the view model's ReturnValue, or true when there is no
            // view model or ReturnValue is null. A false or unset result yields false. The result
            // is an object, so callers must check its type.
            return window.ShowDialog() == true ? viewModel?.ReturnValue ?? true : false;
        }

        public static object ShowSettingsDialog(string title, FrameworkElement view, DialogViewModel viewModel = null, DialogButtonsType dialogButtonsType = DialogButtonsType.Close)
        {
            if (viewModel != null)
            {
                viewModel.DialogButtonsType = dialogButtonsType;
                view.DataContext = viewModel;
            }

            var window = new SettingsWindow
            {
                Title = title,
                Content = view,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DialogButtonsType = dialogButtonsType,
                Left = App.ActiveScreen.Bounds.Left / App.ActiveScreenDpi,
                Top = App.ActiveScreen.Bounds.Top / App.ActiveScreenDpi,
                Width = App.ActiveScreen.Bounds.Width / App.ActiveScreenDpi,
                Height = App.ActiveScreen.Bounds.Height / App.ActiveScreenDpi
            };
            return window.ShowDialog() == true ? viewModel?.ReturnValue ?? true : false;
        }

        /// <summary>
        /// Unlike the Show methods, this also sets the window's DataContext to the view model and
        /// leaves showing and reading the result to the caller.
        /// </summary>
        public static Window CreateDialog(string title, FrameworkElement view, DialogViewModel viewModel = null, DialogButtonsType dialogButtonsType = DialogButtonsType.Close)
        {
            if (viewModel != null)
            {
                viewModel.DialogButtonsType = dialogButtonsType;
                view.DataContext = viewModel;
            }

            var window = new MessageWindow
            {
                Title = title,
                Content = view,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DialogButtonsType = dialogButtonsType,
                DataContext = viewModel,
                Left = App.ActiveScreen.Bounds.Left / App.ActiveScreenDpi,
                Top = App.ActiveScreen.Bounds.Top / App.ActiveScreenDpi,
                Width = App.ActiveScreen.Bounds.Width / App.ActiveScreenDpi,
                Height = App.ActiveScreen.Bounds.Height / App.ActiveScreenDpi
            };
            return window;
        }

        public static Window CreateSettingsDialog(string title, FrameworkElement view, DialogViewModel viewModel = null, DialogButtonsType dialogButtonsType = DialogButtonsType.Close)
        {
            if (viewModel != null)
            {
                viewModel.DialogButtonsType = dialogButtonsType;
                view.DataContext = viewModel;
            }

            var window = new SettingsWindow
            {
                Title = title,
                Content = view,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DialogButtonsType = dialogButtonsType,
                DataContext = viewModel,
                Left = App.ActiveScreen.Bounds.Left / App.ActiveScreenDpi,
                Top = App.ActiveScreen.Bounds.Top / App.ActiveScreenDpi,
                Width = App.ActiveScreen.Bounds.Width / App.ActiveScreenDpi,
                Height = App.ActiveScreen.Bounds.Height / App.ActiveScreenDpi
            };
            return window;
        }

        /// <summary>
        /// Shows the window modelessly and returns at once. The caller keeps the window and must
        /// close it, because it has no buttons.
        /// </summary>
        public static Window ShowInfo(string title, FrameworkElement view)
        {
            var window = new MessageWindow
            {
                Title = title,
                Content = view,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DialogButtonsType = DialogButtonsType.None,
                Left = App.ActiveScreen.Bounds.Left / App.ActiveScreenDpi,
                Top = App.ActiveScreen.Bounds.Top / App.ActiveScreenDpi,
                Width = App.ActiveScreen.Bounds.Width / App.ActiveScreenDpi,
                Height = App.ActiveScreen.Bounds.Height / App.ActiveScreenDpi
            };
            window.Show();
            return window;
        }
    }

    /// <summary>
    /// Each instance registers with the default messenger when constructed, so every live
    /// DialogViewModel receives every CloseDialogMessage.
    /// </summary>
    public class DialogViewModel : ViewModelBase
    {
        public object ReturnValue
        {
            get { return returnValue; }
            protected set
            {
                if (Equals(returnValue, value)) return;
                returnValue = value;
                RaisePropertyChanged("ReturnValue");
            }
        }
        private object returnValue;

        public DialogButtonsType DialogButtonsType
        {
            get { return _dialogButtonsType; }
            set
            {
                if (_dialogButtonsType == value) return;
                _dialogButtonsType = value;
                RaisePropertyChanged("DialogButtonsType");
            }
        }
        private DialogButtonsType _dialogButtonsType;

        public DialogViewModel()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CloseDialogMessage>(this, CloseDialog);
        }

        /// <summary>
        /// Only windows whose Content is a UserControl bound to this exact instance are closed.
        /// Other dialogs that receive the same message ignore it, and a view that is not a
        /// UserControl is never matched. The result is stored in ReturnValue before the window
        /// closes, so ShowDialog can read it after the window returns.
        /// </summary>
        protected void CloseDialog(CloseDialogMessage result)
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.Content is UserControl uc)
                    if (uc.DataContext == this)
                    {
                        ReturnValue = result.Result;
                        w.DialogResult = result.Result;
                        w.Close();
                    }
            }
        }
    }

}
