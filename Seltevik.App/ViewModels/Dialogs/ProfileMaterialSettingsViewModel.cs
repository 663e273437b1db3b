/*
 * Backs a dialog for editing a profile's per-stand bend corrections and its upper and lower
 * overbend. The constructor takes the settings object from the profile's bend setup, or builds one
 * from the material's bend info when the setup has none. The wrapper properties then read and
 * write that object's arrays and fields directly, clamping each input. Which stand fields are
 * visible depends on the configured machine variant. Virtual keyboard show and hide requests
 * arrive on the default MvvmLight messenger, and deleting sets a public flag before closing the
 * dialog with a true result.
 */
using System;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ViewModels.Controls;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.Localization;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using Seltevik.App.VirtualKeyboard;
using GalaSoft.MvvmLight.Messaging;


namespace Seltevik.App.ViewModels.Dialogs
{
    /// <summary>
    /// Dispose should be called when the dialog ends, because it is the only place that removes the
    /// messenger registration made in the constructor.
    /// </summary>
    public class ProfileMaterialSettingsViewModel : DialogViewModel, IDisposable
    {
        private Profile _profile;
        public Profile Profile
        {
            get => _profile;
            private set
            {
                if (Equals(_profile, value))
                    return;
                _profile = value;
                RaisePropertyChanged(nameof(Profile));
            }
        }

        private MaterialBendInfo _bendInfo;
        private MaterialBendInfo BendInfo
        {
            get => _bendInfo;
            set
            {
                if (Equals(_bendInfo, value))
                    return;
                _bendInfo = value;
                RaisePropertyChanged(nameof(BendInfo));
            }
        }

        private bool _deleteProfileMaterialSettings = false;
        /// <summary>
        /// Stays false unless DeleteMaterialSettings runs, and it is public so it can be read after
        /// the dialog closes to tell a deletion from a plain close.
        /// </summary>
        public bool DeleteProfileMaterialSettings
        {
            get => _deleteProfileMaterialSettings;
            set
            {
                if (_deleteProfileMaterialSettings == value) return;

                _deleteProfileMaterialSettings = value;
                RaisePropertyChanged(nameof(DeleteProfileMaterialSettings));
            }
        }
        
        private ProfileMaterialSettings _profileMaterialSettings;
        public ProfileMaterialSettings ProfileMaterialSettings
        {
            get => _profileMaterialSettings;
            // Also raises change notifications for every wrapper property, because they all read
            // through this object and bound fields would otherwise keep showing the previous
            // object's values.
            private set
            {
                if (Equals(_profileMaterialSettings, value))
                    return;
                _profileMaterialSettings = value;
                RaisePropertyChanged(nameof(UpperBendCorrection1));
                RaisePropertyChanged(nameof(LowerBendCorrection1));
                RaisePropertyChanged(nameof(UpperBendCorrection2));
                RaisePropertyChanged(nameof(LowerBendCorrection2));
                RaisePropertyChanged(nameof(UpperBendCorrection3));
                RaisePropertyChanged(nameof(LowerBendCorrection3));
                RaisePropertyChanged(nameof(UpperBendCorrection4));
                RaisePropertyChanged(nameof(LowerBendCorrection4));
                RaisePropertyChanged(nameof(UpperBendCorrection5));
                RaisePropertyChanged(nameof(LowerBendCorrection5));
                RaisePropertyChanged(nameof(LowerOverbend));
                RaisePropertyChanged(nameof(UpperOverbend));
                RaisePropertyChanged(nameof(ProfileMaterialSettings));
            }
        }

        /// <summary>
        /// Each UpperBendCorrectionN and LowerBendCorrectionN pair maps to index N-1 of the two
        /// correction arrays, so stand 1 is index 0 and the arrays need at least five entries for
        /// the fifth pair to be read.
        /// </summary>
        public double UpperBendCorrection1
        {
            get => ProfileMaterialSettings.UpperBendCorrection[0];
            set
            {
                // The check compares against the raw input, not the clamped value. With 2 stored,
                // entering 3 passes the check, is clamped back to 2 and still raises a change, so
                // a bound field reverts from 3 to 2.
                if (UpperBendCorrection1 == value)
                    return;

                // Keeps corrections within -2..2, so -2.5 is stored as -2.
                ProfileMaterialSettings.UpperBendCorrection[0] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(UpperBendCorrection1));
            }
        }

        public double LowerBendCorrection1
        {
            get => ProfileMaterialSettings.LowerBendCorrection[0];
            set
            {
                if (LowerBendCorrection1 == value)
                    return;

                ProfileMaterialSettings.LowerBendCorrection[0] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(LowerBendCorrection1));
            }
        }

        public double UpperBendCorrection2
        {
            get => ProfileMaterialSettings.UpperBendCorrection[1];
            set
            {
                if (UpperBendCorrection2 == value)
                    return;

                ProfileMaterialSettings.UpperBendCorrection[1] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(UpperBendCorrection2));
            }
        }

        public double LowerBendCorrection2
        {
            get => ProfileMaterialSettings.LowerBendCorrection[1];
            set
            {
                if (LowerBendCorrection2 == value)
                    return;

                ProfileMaterialSettings.LowerBendCorrection[1] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(LowerBendCorrection2));
            }
        }

        public double UpperBendCorrection3
        {
            get => ProfileMaterialSettings.UpperBendCorrection[2];
            set
            {
                if (UpperBendCorrection3 == value)
                    return;

                ProfileMaterialSettings.UpperBendCorrection[2] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(UpperBendCorrection3));
            }
        }

        public double LowerBendCorrection3
        {
            get => ProfileMaterialSettings.LowerBendCorrection[2];
            set
            {
                if (LowerBendCorrection3 == value)
                    return;

                ProfileMaterialSettings.LowerBendCorrection[2] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(LowerBendCorrection3));
            }
        }

        public double UpperBendCorrection4
        {
            get => ProfileMaterialSettings.UpperBendCorrection[3];
            set
            {
                if (UpperBendCorrection4 == value)
                    return;

                ProfileMaterialSettings.UpperBendCorrection[3] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(UpperBendCorrection4));
            }
        }

        public double LowerBendCorrection4
        {
            get => ProfileMaterialSettings.LowerBendCorrection[3];
            set
            {
                if (LowerBendCorrection4 == value)
                    return;

                ProfileMaterialSettings.LowerBendCorrection[3] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(LowerBendCorrection4));
            }
        }

        public double UpperBendCorrection5
        {
            get => ProfileMaterialSettings.UpperBendCorrection[4];
            set
            {
                if (UpperBendCorrection5 == value)
                    return;

                ProfileMaterialSettings.UpperBendCorrection[4] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(UpperBendCorrection5));
            }
        }

        public double LowerBendCorrection5
        {
            get => ProfileMaterialSettings.LowerBendCorrection[4];
            set
            {
                if (LowerBendCorrection5 == value)
                    return;

                ProfileMaterialSettings.LowerBendCorrection[4] = Math.Clamp(value, -2, 2);
                RaisePropertyChanged(nameof(LowerBendCorrection5));
            }
        }

        /// <summary>
        /// Overbend uses a wider range of -10..10, so 12 is stored as 10.
        /// </summary>
        public double LowerOverbend
        {
            get => ProfileMaterialSettings.LowerOverbend;
            set
            {
                if (LowerOverbend == value)
                    return;

                ProfileMaterialSettings.LowerOverbend = Math.Clamp(value, -10, 10);
                RaisePropertyChanged(nameof(LowerOverbend));
            }
        }

        public double UpperOverbend
        {
            get => ProfileMaterialSettings.UpperOverbend;
            set
            {
                if (UpperOverbend == value)
                    return;

                ProfileMaterialSettings.UpperOverbend = Math.Clamp(value, -10, 10);
                RaisePropertyChanged(nameof(UpperOverbend));
            }
        }
        
        private bool _isEnter = false;
        /// <summary>
        /// Set to true by DeleteMaterialSettings or by a keyboard-hide message that carries
        /// IsEnter. CloseWindow copies it into both ReturnValue and DialogResult.
        /// </summary>
        public bool IsEnter
        {
            get => _isEnter;
            private set
            {
                if (_isEnter == value)
                    return;

                _isEnter = value;
                // The command getter builds a new RelayCommand on every read, so this notification
                // makes bindings fetch a fresh instance.
                RaisePropertyChanged(nameof(DeleteMaterialSettingsCommand));
                RaisePropertyChanged(nameof(IsEnter));
            }
        }
        
        public RelayCommand DeleteMaterialSettingsCommand
        {
            get { return new RelayCommand(DeleteMaterialSettings); }
        }

        /// <summary>
        /// Uses the bend setup's existing settings when there are any. Otherwise it creates
        /// settings from the material's bend info, which needs p's MaterialData to be set.
        /// </summary>
        public ProfileMaterialSettingsViewModel(Profile p)
        {
            Profile = p;
            if (Profile.BendSetup.ProfileMaterialSettings != null)
                ProfileMaterialSettings = Profile.BendSetup.ProfileMaterialSettings;
            else
                ProfileMaterialSettings = new ProfileMaterialSettings(p.MaterialData.MaterialBendInfo);
            
            // Registered without a token, so every ShowKeyboardMessage sent on the default
            // messenger reaches this instance until Dispose unregisters it.
            Messenger.Default.Register<ShowKeyboardMessage>(this, ShowKeyboard);
        }
        
        /// <summary>
        /// IsEnter must be set before CloseWindow, which reads it to produce the true dialog
        /// result. In the reverse order the dialog would close with whatever value IsEnter held
        /// before.
        /// </summary>
        private void DeleteMaterialSettings()
        {
            IsEnter = true;
            DeleteProfileMaterialSettings = true;
            CloseWindow();
        }

        /// <summary>
        /// Shows the fourth-stand fields when the variant string contains "D600" or "D800",
        /// compared case-sensitively, and collapses them otherwise. This class raises no change
        /// notification for it.
        /// </summary>
        public Visibility Stand4Visible
        {
            get
            {
                var config = MachineConfigService.Instance;
                var Variant = config.ConfigData.General.MachineVariant;
                if (Variant.Contains("D600") || Variant.Contains("D800"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Fifth-stand fields appear only for variants containing "D800", so a variant containing
        /// only "D600" shows stand 4 but not stand 5.
        /// </summary>
        public Visibility Stand5Visible
        {
            get
            {
                var config = MachineConfigService.Instance;
                var Variant = config.ConfigData.General.MachineVariant;
                if (Variant.Contains("D800"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Starts hidden, and ShowKeyboard toggles it between Visible and Hidden. Hidden, unlike
        /// Collapsed, keeps the keyboard's layout space reserved.
        /// </summary>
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
        /// Defaults to the numeric pad, which suits the numeric fields this dialog edits.
        /// </summary>
        private VirtualKeyboardType _keyboardType = VirtualKeyboardType.NumPad;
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
        /// Holds the TextBox named in the last show-keyboard message; hiding the keyboard does not
        /// clear it.
        /// </summary>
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

        /// <summary>
        /// A hide message carries whether input ended with enter, which is stored in IsEnter. A
        /// show message carries the target TextBox. Hiding the keyboard does not close the dialog.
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
                InputElement = msg.TextBox;
                KeyboardVisibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Closes each open window whose content is a ProfileMaterialSettingsDialog, first setting
        /// ReturnValue and DialogResult from IsEnter. WPF throws when DialogResult is set on a
        /// window that was not opened with ShowDialog.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Content is Seltevik.App.Views.Dialogs.ProfileMaterialSettingsDialog)
                {
                    ReturnValue = IsEnter;
                    window.DialogResult = IsEnter;
                    window.Close();
                }
            }
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
