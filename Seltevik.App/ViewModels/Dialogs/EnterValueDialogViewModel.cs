/*
 * Backs a dialog for entering a text or number value, with visibility properties that pick which
 * input and on-screen keyboard show, and reports whether the value was accepted. Apply, Cancel and
 * a ShowKeyboardMessage from the default messenger each end in CloseWindow. CloseWindow copies
 * IsEnter into ReturnValue and into the DialogResult of every open EnterValueDialogView window,
 * then closes it. The constructor registers for that message and Dispose unregisters, so until
 * disposal every such broadcast closes the dialog.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.VirtualKeyboard;
using Seltevik.App.Views.Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class EnterValueDialogViewModel : DialogViewModel, IDisposable
    {
        public string Caption
        {
            get { return _caption; }
            set
            {
                if (string.Equals(_caption, value, StringComparison.Ordinal)) return;
                _caption = value;
                RaisePropertyChanged("Caption");
            }
        }

        private string _caption = "Name";

        public int InputWidth
        {
            get { return _inputWidth; }
            set
            {
                if (_inputWidth == value) return;
                _inputWidth = value;
                RaisePropertyChanged("InputWidth");
            }
        }

        private int _inputWidth = 400;

        public double NumberValue
        {
            get { return _numberValue; }
            set
            {
                if (_numberValue == value) return;
                _numberValue = value;
                RaisePropertyChanged("NumberValue");
            }
        }

        private double _numberValue;

        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                if (string.Equals(_stringValue, value, StringComparison.Ordinal)) return;
                _stringValue = value;
                RaisePropertyChanged("StringValue");
            }
        }

        private string _stringValue;

        public Visibility IsString
        {
            get { return _isString; }
            set
            {
                if (_isString == value) return;
                _isString = value;
                RaisePropertyChanged("IsString");
            }
        }

        private Visibility _isString = Visibility.Visible;

        public Visibility IsNumber
        {
            get { return _isNumber; }
            set
            {
                if (_isNumber == value) return;
                _isNumber = value;
                RaisePropertyChanged("IsNumber");
            }
        }

        private Visibility _isNumber = Visibility.Hidden;

        public Visibility KeyboardVisibility
        {
            get { return _keyboardVisibility; }
            set
            {
                if (_keyboardVisibility == value) return;
                _keyboardVisibility = value;
                RaisePropertyChanged("KeyboardVisibility");
            }
        }

        private Visibility _keyboardVisibility = Visibility.Visible;

        public VirtualKeyboardType KeyboardType
        {
            get { return _keyboardType; }
            set
            {
                if (_keyboardType == value) return;
                _keyboardType = value;
                RaisePropertyChanged("KeyboardType");
            }
        }

        private VirtualKeyboardType _keyboardType = VirtualKeyboardType.AlphaNumeric;

        public TextBox InputElement
        {
            get { return _inputElement; }
            set
            {
                if (Equals(_inputElement, value)) return;
                _inputElement = value;
                RaisePropertyChanged("InputElement");
            }
        }

        private TextBox _inputElement;

        /// <summary>
        /// True means the value was accepted. The setter also announces CancelCommand and
        /// ApplyCommand, which return a new RelayCommand on each read.
        /// </summary>
        public bool IsEnter
        {
            get { return _isEnter; }
            private set
            {
                if (_isEnter == value) return;
                _isEnter = value;
                RaisePropertyChanged("CancelCommand");
                RaisePropertyChanged("ApplyCommand");
                RaisePropertyChanged("IsEnter");
            }
        }

        private bool _isEnter;

        public EnterValueDialogViewModel()
        {
            // The field already defaults to false, so this assignment is stopped by the equality
            // guard and raises no notification.
            IsEnter = false;
            Messenger.Default.Register<ShowKeyboardMessage>(this, ShowKeyboard);

        }

        /// <summary>
        /// The message's IsEnter decides the outcome, so a message with IsEnter false closes the
        /// dialog like Cancel and one with true closes it like Apply.
        /// </summary>
        private void ShowKeyboard(ShowKeyboardMessage msg)
        {
            KeyboardVisibility = Visibility.Collapsed;
            IsEnter = msg.IsEnter;

            CloseWindow();
        }

        #region Commands

        public RelayCommand CancelCommand
        {
            get { return new RelayCommand(Cancel); }
        }

        /// <summary>
        /// IsEnter is not reset here; the dialog closes with its current value, which is false from
        /// construction unless a message changed it.
        /// </summary>
        private void Cancel()
        {
            CloseWindow();
        }

        public RelayCommand ApplyCommand
        {
            get { return new RelayCommand(Apply); }
        }

        private void Apply()
        {
            IsEnter = true;
            CloseWindow();
        }

        #endregion

        /// <summary>
        /// Window derives from ContentControl, so the cast holds for every window, and the content
        /// type picks out the dialog windows. ReturnValue is only updated inside the loop, so with
        /// no matching window open it keeps its old value. Setting DialogResult requires the window
        /// to have been opened with ShowDialog, as WPF throws otherwise.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (((ContentControl)window).Content is not EnterValueDialogView)
                    continue;

                ReturnValue = IsEnter;
                window.DialogResult = IsEnter;
                window.Close();
            }
        }

        /// <summary>
        /// Removes this instance's registrations for every message type on the default messenger.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
