/*
 * Backs a dialog that looks up a profile from entered text. OnEnter asks the default
 * ProfileService to search. A match is stored in SelectedProfile and the dialog closes with a true
 * result; no match shows an error and leaves the dialog open. Cancel closes with the current
 * IsEnter, which is still false because OnEnter only sets it to true right before closing.
 */
using System;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.ProfileServices;
using Seltevik.App.ViewModels.Controls;
using Seltevik.Localization;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class ScanProfileDialogViewModel : DialogViewModel, IDisposable
    {
        
        /// <summary>
        /// Default caption, width and hint text. Each has a public setter, so they can be changed
        /// before the dialog is shown.
        /// </summary>
        private string _caption = "Name";
        public string Caption
        {
            get => _caption;
            set
            {
                if (string.Equals(_caption, value, StringComparison.Ordinal))
                    return;

                _caption = value;
                RaisePropertyChanged(nameof(Caption));
            }
        }

        private int _inputWidth = 400;
        public int InputWidth
        {
            get => _inputWidth;
            set
            {
                if (_inputWidth == value)
                    return;

                _inputWidth = value;
                RaisePropertyChanged(nameof(InputWidth));
            }
        }

        private string _inputHint = "Scan 2D-Code...";
        public string InputHint
        {
            get => _inputHint;
            set
            {
                if (string.Equals(_inputHint, value, StringComparison.Ordinal))
                    return;

                _inputHint = value;
                RaisePropertyChanged(nameof(InputHint));
            }
        }

        private Visibility _inputHintVisibility = Visibility.Visible;
        public Visibility InputHintVisibility
        {
            get => _inputHintVisibility;
            set
            {
                if (_inputHintVisibility == value)
                    return;

                _inputHintVisibility = value;
                RaisePropertyChanged(nameof(InputHintVisibility));
            }
        }

        /// <summary>
        /// Empty until a search fails. This class never clears or hides it again, so after a failed
        /// search the error stays visible until a later search succeeds and closes the dialog.
        /// </summary>
        private string _errorMessage = "";
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;

                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        private Visibility _errorMessageVisibility = Visibility.Collapsed;
        public Visibility ErrorMessageVisibility
        {
            get => _errorMessageVisibility;
            set
            {
                if (_errorMessageVisibility == value)
                    return;

                _errorMessageVisibility = value;
                RaisePropertyChanged(nameof(ErrorMessageVisibility));
            }
        }
        
        private bool _isEnter = false;
        /// <summary>
        /// Decides the dialog result in CloseWindow, and only a successful OnEnter sets it to true.
        /// </summary>
        public bool IsEnter
        {
            get => _isEnter;
            private set
            {
                if (_isEnter == value)
                    return;

                _isEnter = value;
                // Tells bindings to re-read CancelCommand, whose getter returns a new RelayCommand
                // each time.
                RaisePropertyChanged(nameof(CancelCommand));
                RaisePropertyChanged(nameof(IsEnter));
            }
        }


        public RelayCommand CancelCommand
        {
            get { return new RelayCommand(Cancel); }
        }

        private Profile _selectedProfile;
        public Profile SelectedProfile
        {
            get => _selectedProfile;
            set
            {
                if (Equals(_selectedProfile, value))
                    return;
                _selectedProfile = value;
                RaisePropertyChanged(nameof(SelectedProfile));
            }
        }

        private void Cancel()
        {
            CloseWindow();
        }

        /// <summary>
        /// Matches windows by DataContext type rather than by content, so any open window bound to
        /// a ScanProfileDialogViewModel is closed with this instance's IsEnter.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.DataContext is ScanProfileDialogViewModel)
                {
                    ReturnValue = IsEnter; 
                    window.DialogResult = IsEnter;
                    window.Close();
                }
            }
        }
        

        public void Dispose()
        {
        }

        /// <summary>
        /// Search receives the raw text. If it returns null, for example for "ABC" with no matching
        /// profile, the error reads "Profile 'ABC' not found!" and the hint is collapsed so the
        /// error shows in its place.
        /// </summary>
        public void OnEnter(string text)
        {
            var profile = ProfileService.Default.Search(text);

            if (profile == null)
            {
                ErrorMessage = $"Profile '{text}' not found!";
                ErrorMessageVisibility = Visibility.Visible;
                InputHintVisibility = Visibility.Collapsed;
                return;
            }

            // SelectedProfile and IsEnter are set before CloseWindow, so the profile is already
            // stored and the result is true when the window closes.
            SelectedProfile = profile;
            
            IsEnter = true;
            CloseWindow();
        }
    }
}
