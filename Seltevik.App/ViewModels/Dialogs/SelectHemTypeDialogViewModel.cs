/*
 * Backs a dialog for choosing a hem type through three independent flags plus an opening value.
 * Apply closes the window with a true result and Cancel closes it with false. Both go through
 * CloseWindow, which copies IsEnter into ReturnValue and DialogResult. Virtual keyboard show and
 * hide requests arrive on the default MvvmLight messenger from construction until Dispose
 * unregisters them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.VirtualKeyboard;
using Seltevik.App.ViewModels.Controls;
using Seltevik.Localization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class SelectHemTypeDialogViewModel : DialogViewModel, IDisposable
    {
        /// <summary>
        /// Backing fields for the hem choice. The three flag setters do not touch one another, so
        /// this class does not stop more than one flag from being true.
        /// </summary>
        private bool _isOpen;
        private bool _isClose;
        private bool _isTearDrop;
        private double _opening;
        
        /// <summary>
        /// Holds the outcome that CloseWindow writes to the window. Apply and Cancel set it right
        /// before closing, which overrides any value left by a keyboard-hide message.
        /// </summary>
        private bool _isEnter = false;
        public bool IsEnter
        {
            get => _isEnter;
            private set
            {
                if (_isEnter == value)
                    return;

                _isEnter = value;
                // Notifies both command properties, whose getters build a new RelayCommand on each
                // read.
                RaisePropertyChanged(nameof(CancelCommand));
                RaisePropertyChanged(nameof(ApplyCommand));
                RaisePropertyChanged(nameof(IsEnter));
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value)
                    return;
                _isOpen = value;
                
                RaisePropertyChanged(nameof(IsOpen));
            }
        }
        
        public bool IsClose
        {
            get => _isClose;
            set
            {
                if (_isClose == value)
                    return;
                _isClose = value;
                
                RaisePropertyChanged(nameof(IsClose));
            }
        }
        
        public bool IsTearDrop
        {
            get => _isTearDrop;
            set
            {
                if (_isTearDrop == value)
                    return;
                _isTearDrop = value;
                
                RaisePropertyChanged(nameof(IsTearDrop));
            }
        }

        /// <summary>
        /// Stored exactly as entered, because this setter applies no range.
        /// </summary>
        public double Opening
        {
            get => _opening;
            set
            {
                if (_opening == value)
                    return;
                _opening = value;
                
                RaisePropertyChanged(nameof(Opening));
            }
        }


        private TextBox _inputElement;
        public TextBox InputElement
        {
            get => _inputElement;
            set
            {
                if (Equals(_inputElement, value))
                    return;
                _inputElement = value;
                RaisePropertyChanged(nameof(InputElement));
            }
        }
        
        private Visibility _keyboardVisibility = Visibility.Hidden;
        public Visibility KeyboardVisibility
        {
            get => _keyboardVisibility;
            set
            {
                if (_keyboardVisibility == value)
                    return;

                _keyboardVisibility = value;
                RaisePropertyChanged(nameof(KeyboardVisibility));
            }
        }
        
        /// <summary>
        /// Defaults to the full alphanumeric layout, and the public setter can switch it.
        /// </summary>
        private VirtualKeyboardType _keyboardType = VirtualKeyboardType.AlphaNumeric;
        public VirtualKeyboardType KeyboardType
        {
            get => _keyboardType;
            set
            {
                if (_keyboardType == value) return;

                _keyboardType = value;
                RaisePropertyChanged(nameof(KeyboardType));
            }
        }
        
        /// <summary>
        /// Setting IsEnter to false here raises no notification, because the field already holds
        /// false and the setter returns early. The registration has no token, so every
        /// ShowKeyboardMessage on the default messenger reaches this instance.
        /// </summary>
        public SelectHemTypeDialogViewModel()
        {
            IsEnter = false;
            Messenger.Default.Register<ShowKeyboardMessage>(this, ShowKeyboard);
        }
        /// <summary>
        /// A hide message stores its enter flag in IsEnter and hides the keyboard. A show message
        /// only makes the keyboard visible and leaves InputElement unchanged.
        /// </summary>
        private void ShowKeyboard(ShowKeyboardMessage msg)
        {
            if (!msg.IsKeyboardVisible)
            {
                IsEnter = msg.IsEnter;
                KeyboardVisibility = Visibility.Hidden;
            }
            else
            {
                KeyboardVisibility = Visibility.Visible;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(Cancel);
            }
        }

        /// <summary>
        /// IsEnter is reset to false before CloseWindow so the window closes with a false result
        /// even after a keyboard-hide message set it to true.
        /// </summary>
        private void Cancel()
        {
            IsEnter = false;
            CloseWindow();
        }
        
        public RelayCommand ApplyCommand
        {
            get
            {
                return new RelayCommand(Apply);
            }
        }
        /// <summary>
        /// IsEnter must be true before CloseWindow reads it, otherwise Apply would close with the
        /// earlier value.
        /// </summary>
        private void Apply()
        {
            IsEnter = true;
            CloseWindow();
        }
        /// <summary>
        /// Closes each open window whose content is a SelectHemTypeDialogView, passing IsEnter as
        /// both ReturnValue and DialogResult. WPF throws when DialogResult is set on a window that
        /// was not opened with ShowDialog.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Content is Seltevik.App.Views.Dialogs.SelectHemTypeDialogView)
                {
                    ReturnValue = IsEnter;
                    window.DialogResult = IsEnter;
                    window.Close();
                }
            }
        }
        
        /// <summary>
        /// Removes every messenger registration for this instance. Without this call, ShowKeyboard
        /// keeps receiving messages while the instance is alive.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }

    }
}
