/*
 * Backs the profile drafting screen by exposing the current Profile, its bend setup and the
 * selected simulation bow as bindable properties. User actions are forwarded to a DraftingModel
 * and a SimulationViewport_2D, both attached after construction. Most setters first compare the
 * new value with the stored one and capture the old values of every property derived from it. They
 * then write through to the Profile or the model and raise change notifications carrying old and
 * new values, so dependent bindings refresh. Drafting mode, selected tab and view choice are
 * coupled: entering a mode runs the model's leave step for the previous mode and its enter step
 * for the new one, and bend-order mode and tab 2 switch each other. Overlap gap, press offset and
 * finger position are kept in millimetres and converted only for display when the machine config
 * is set to inches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Seltevik.App.Core;
using Seltevik.App.Drafting;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.Views;
using Seltevik.App.Views.Dialogs;
using Seltevik.Config;
using Seltevik.Core.Data;
using Seltevik.Core.Material;
using Seltevik.Localization;
using Seltevik.Simulation;
using devDept.Eyeshot;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;

namespace Seltevik.App.ViewModels
{
    public class DraftingViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Current drafting mode. It is assigned only inside the SelectedDraftingMode setter, which
        /// also moves the old value into PrevDraftingMode, so the two fields always change
        /// together.
        /// </summary>
        private DraftingMode _selectedDraftingMode;
        private bool _isView2D;
        private bool _isView3D;
        private bool _isViewFlat;
        private DrawingTool _selectedDrawingTool;
        /// <summary>
        /// The two side colours, created once in the constructor. UpdateBrush hands them out to
        /// UpperSide and LowerSide according to Profile.ColorSide.
        /// </summary>
        private Brush brush1;
        private Brush brush2;
        private Material _selectedMaterial;

        /// <summary>
        /// A plain public field rather than a notifying property, so assignments such as the reset
        /// in SetProfile raise no change notification.
        /// </summary>
        public Visibility ChangeProfileWidthVisibility = Visibility.Collapsed;

        /// <summary>
        /// Starts at 0, so the first non-zero radius assigned in the constructor differs from the
        /// stored value and gets past the equality check in the ToolRadius setter.
        /// </summary>
        [SuppressMessage("Style", "IDE0044:Modifizierer \"readonly\" hinzufügen", Justification = "<Ausstehend>")]
        private double _toolRadius = 0;
        /// <summary>
        /// Default clamping open end. The ClampingOpenEnd setter falls back to the same 6.0 for
        /// out-of-range input, and the constructor overwrites this field from the profile's bend
        /// setup.
        /// </summary>
        private double _clampOpenEnd = 6.0;
        #endregion

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isAlignEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isProfileMenuVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility _isBendPropertiesVisible = Visibility.Hidden;

        private bool _showAdvancedSettings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Brush _upperSide;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Brush _lowerSide;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _bendAngle = 0d;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _zoomSheet = false;

        private bool _showBegin = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _automaticZoom;

        /// <summary>
        /// Current bend simulation step. NextStep and PrevStep move it by one, and NextStepEnable
        /// and PrevStepEnable express the range 0 to MaxStep for the bound buttons.
        /// </summary>
        private int _simuOrderNumber = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Bow _currentSimulationBow;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _maxStep;

        /// <summary>
        /// Index of the selected tab. On tab 1 ShowSelectedEntity highlights the selected sequence
        /// step, and tab 2 is paired with DraftingMode.Bendorder in both directions.
        /// </summary>
        private int _selectedTab;
        public bool DoChangeProfileWidth;
        /// <summary>
        /// Tri-state stick-together choice: false means not stuck together, true means stuck
        /// together, and null means stuck together with the inside-out option set. The constructor
        /// derives it from the profile, and IsStickTogether writes it back.
        /// </summary>
        private bool? _isStickTogether;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _bendCutInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _changeInsideOut;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDrawingMenuVisible;

        /// <summary>
        /// Row selected in the bend sequence grid. It drives the details visibility properties and,
        /// on tab 1, which entity the model highlights.
        /// </summary>
        private SequenceStep _selectedSequenceStep;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _selectedIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DraftingModel _draftingModel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SimulationViewport_2D _simulationModel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _profileWidthOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _maxBendAngle;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DraftingMode _prevDraftingMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DraftingFunction _selectedDraftingFunction;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isUndoAvailable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isRedoAvailable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility _errorVisibility;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _errorMessageHeader;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _errorMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility _inputVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility _menuVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _editMenuSelected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _conicityMenuSelected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _settingsMenuSelected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _inputText;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _inputTag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _inputLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _inputX;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _inputY;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _inputX2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _inputY2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _inputX3;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _inputY3;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _showAllSteps = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CommandStep _selectedCommandStep;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _hotErrorMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _hotErrorMessageBend;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _drawingMessage;

        /// <summary>
        /// Win32 imports used by OpenForstner to restore a window and bring it to the foreground.
        /// SW_RESTORE is the ShowWindow command value for restoring a minimised window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr WindowHandle);
        public const Int32 SW_RESTORE = 9;

        #region Properties

        /// <summary>
        /// Profile name shown in the editor. Setting it renames the profile through the profile
        /// service, and the change also affects FileName.
        /// </summary>
        public string ProfileName
        {
            get => Profile?.ProfileName;
            set
            {
                // Ordinal comparison, so only an exact match skips both the rename and the
                // notifications; a change in case alone still goes through.
                if (string.Equals(ProfileName, value, StringComparison.Ordinal))
                    return;

                string oldName = ProfileName;
                string oldNameWithExtension = FileName;
                // The rename runs only when the profile and its current name exist and the new
                // value is non-empty, so assigning an empty string leaves the stored name
                // unchanged.
                if (Profile != null && Profile.ProfileName != null && Profile.ProfileName != value && value != "")
                {
                    Profile.ProfileName = value;
                    ProfileService.Default.Rename(Profile);
                }
                // Both notifications are raised even when the rename was skipped, so bindings
                // re-read the name actually stored on the profile.
                RaisePropertyChanged(nameof(FileName), oldNameWithExtension, FileName);
                RaisePropertyChanged(nameof(ProfileName), oldName, ProfileName);
            }
        }

        /// <summary>
        /// Display name of the open profile file. It is the path relative to the local profiles
        /// folder when the file lies inside that folder, otherwise the full path.
        /// </summary>
        public string FileName
        {
            get
            {
                if (ProfileService.Default.CurrentProfileReference != null)
                {
                    // The prefix test lower-cases both sides, but the result keeps the original
                    // casing. For example, with folder D:\P\ and file d:\p\sub\x.profile the
                    // prefix matches, and removing its 5 characters gives sub\x.profile.
                    var profilePath = MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath.ToLower();
                    return ProfileService.Default.CurrentProfileReference.FullName.ToLower().StartsWith(profilePath)
                        ? ProfileService.Default.CurrentProfileReference.FullName.Remove(0, profilePath.Length)
                        : ProfileService.Default.CurrentProfileReference.FullName;
                }

                // Without a current profile reference, the name is built from ProfileName, for
                // example "Gutter" becomes "Gutter.profile".
                return ProfileName + ".profile";
            }
        }

        public ObservableCollection<Material> MaterialsCollection => MaterialService.Default.MaterialsCollection;

        /// <summary>
        /// Selected material. Setting it stores the material ID on the profile, picks a tool radius
        /// that fits the material and notifies that Profile changed.
        /// </summary>
        public Material SelectedMaterial
        {
            get => _selectedMaterial;
            set
            {
                // Equals also matches two nulls, so assigning a null material while none is
                // selected returns here before _selectedMaterial.ID is read.
                if (Equals(_selectedMaterial, value))
                    return;

                var oldValue = SelectedMaterial;
                _selectedMaterial = value;
                RaisePropertyChanged(nameof(SelectedMaterial), oldValue, SelectedMaterial);

                Profile.Material = _selectedMaterial.ID.ToString();

                // use existing value if it fits new material, otherwise take value for new material and clear user defined value
                if (Profile.BendSetup != null)
                {
                    // For example, with a user radius of 10 and a new minimum of 6 the 10 is kept.
                    // With 3, or with 0 when no radius was user defined, and a minimum of 6, the
                    // material's default radius is taken instead.
                    if (Profile.BendSetup.UserDefinedToolRadius >= _selectedMaterial.MaterialBendInfo.MinToolRadius)
                        ToolRadius = Profile.BendSetup.UserDefinedToolRadius;
                    else
                    {
                        ToolRadius = _selectedMaterial.MaterialBendInfo.ToolRadius;
                        // This reset comes after the assignment above because the ToolRadius
                        // setter writes the new radius into UserDefinedToolRadius. In this order
                        // the material default ends up active without being recorded as user
                        // defined.
                        Profile.BendSetup.UserDefinedToolRadius = 0;
                    }
                }
                else
                    ToolRadius = _selectedMaterial.MaterialBendInfo.ToolRadius;

                // The model's leave-drawing step runs before the Profile notification. It is
                // skipped while no model is attached, as during construction.
                if (DraftingModel != null)
                    DraftingModel.OnLeaveDrawing();
                this.RaisePropertyChanged<Profile>(() => Profile);
            }
        }

        /// <summary>
        /// Visible only in bend-order mode. SelectedDraftingMode raises it whenever the mode
        /// changes.
        /// </summary>
        public Visibility IsBendOrder => SelectedDraftingMode == DraftingMode.Bendorder ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// Cutting flag stored on the bend setup. RawSizeVisible is derived from the same flag, so
        /// both are raised together.
        /// </summary>
        public bool IsCutting
        {
            get => Profile.BendSetup.IsCutting;
            set
            {
                if (IsCutting == value)
                    return;

                Profile.BendSetup.IsCutting = value;
                this.RaisePropertyChanged(nameof(IsCutting));
                this.RaisePropertyChanged(nameof(RawSizeVisible));
            }
        }


        public Visibility RawSizeVisible => Profile.BendSetup.IsCutting ? Visibility.Visible : Visibility.Hidden;

        public bool IsAlignEnabled
        {
            get => _isAlignEnabled;
            set
            {
                if (_isAlignEnabled == value)
                    return;

                var oldvalue = IsAlignEnabled;
                _isAlignEnabled = value;
                RaisePropertyChanged(nameof(IsAlignEnabled), oldvalue, IsAlignEnabled);
            }
        }

        /// <summary>
        /// Besides its own notification, it raises ShowProfileMenuCommand. Each read of that
        /// command property builds a new RelayCommand, so its old and new values always differ.
        /// </summary>
        public bool IsProfileMenuVisible
        {
            get => _isProfileMenuVisible;
            set
            {
                if (_isProfileMenuVisible == value)
                    return;

                var oldvalue = IsProfileMenuVisible;
                var oldvalue1 = ShowProfileMenuCommand;
                _isProfileMenuVisible = value;
                RaisePropertyChanged(nameof(ShowProfileMenuCommand), oldvalue1, ShowProfileMenuCommand);
                RaisePropertyChanged(nameof(IsProfileMenuVisible), oldvalue, IsProfileMenuVisible);
            }
        }

        /// <summary>
        /// Advanced bend-order controls depend on the configured software level. Level 1 hides
        /// them, and level 2 or higher shows them.
        /// </summary>
        public Visibility IsBendOrderAdvVisible =>
            MachineConfigService.Instance.ConfigData.AppConfig.SoftwareLevel < 2 ? Visibility.Hidden : Visibility.Visible;

        /// <summary>
        /// Multi-part controls appear only for a conical profile with more than one piece; a null
        /// profile counts as hidden.
        /// </summary>
        public Visibility IsMultiPartVisible => Profile != null && Profile.IsConical() && Profile.NumberOfPieces > 1
            ? Visibility.Visible :
            Visibility.Hidden;

        public Visibility IsBendPropertiesVisible
        {
            get => _isBendPropertiesVisible;
            set
            {
                if (_isBendPropertiesVisible == value)
                    return;

                var oldvalue = IsBendPropertiesVisible;
                _isBendPropertiesVisible = value;
                RaisePropertyChanged(nameof(IsBendPropertiesVisible), oldvalue, IsBendPropertiesVisible);
            }
        }

        /// <summary>
        /// Turning advanced settings on or off also shows or hides the bend properties panel, so
        /// the two stay in step.
        /// </summary>
        public bool ShowAdvancedSettings
        {
            get => _showAdvancedSettings;
            set
            {
                if (_showAdvancedSettings == value)
                    return;

                var oldvalue = ShowAdvancedSettings;
                _showAdvancedSettings = value;
                RaisePropertyChanged(nameof(ShowAdvancedSettings), oldvalue, ShowAdvancedSettings);

                if (value)
                    IsBendPropertiesVisible = Visibility.Visible;
                else
                    IsBendPropertiesVisible = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Drawing rotation stored on the profile, rounded to two decimals; for example 30.004 is
        /// stored as 30.
        /// </summary>
        public double DrawingAngle
        {
            get => Profile.DrawingAngle;
            set
            {
                if (DrawingAngle == value)
                    return;

                var oldValue = DrawingAngle;
                Profile.DrawingAngle = Math.Round(value, 2);
                // RotateDrawing is called here with 0, whereas DrawPlus and DrawMinus pass +10 and
                // -10 to rotate in steps.
                DraftingModel?.RotateDrawing(0);
                RaisePropertyChanged(nameof(DrawingAngle), oldValue, DrawingAngle);
            }
        }

        public Brush UpperSide
        {
            get => _upperSide;
            set
            {
                if (Equals(_upperSide, value))
                    return;

                var oldValue = UpperSide;
                _upperSide = value;
                RaisePropertyChanged(nameof(UpperSide), oldValue, UpperSide);
            }
        }

        public Brush LowerSide
        {
            get => _lowerSide;
            set
            {
                if (Equals(_lowerSide, value))
                    return;

                var oldValue = LowerSide;
                _lowerSide = value;
                RaisePropertyChanged(nameof(LowerSide), oldValue, LowerSide);
            }
        }

        public double BendAngle
        {
            get => _bendAngle;
            set
            {
                if (_bendAngle == value)
                    return;

                var oldValue = BendAngle;
                _bendAngle = value;
                RaisePropertyChanged(nameof(BendAngle), oldValue, BendAngle);
            }
        }

        public bool ZoomSheet
        {
            get => _zoomSheet;
            set
            {
                if (_zoomSheet == value)
                    return;

                var oldValue = ZoomSheet;
                _zoomSheet = value;
                RaisePropertyChanged(nameof(ZoomSheet), oldValue, ZoomSheet);
            }
        }

        /// <summary>
        /// Setting this flag re-runs the simulation at the current step, so the view reflects the
        /// new choice straight away.
        /// </summary>
        public bool ShowBegin
        {
            get => _showBegin;
            set
            {
                if (_showBegin == value)
                    return;

                var oldValue = ShowBegin;
                _showBegin = value;
                RaisePropertyChanged(nameof(ShowBegin), oldValue, ShowBegin);
                DraftingModel.SimulateBending(_simuOrderNumber);
            }
        }

        public bool AutomaticZoom
        {
            get => _automaticZoom;
            set
            {
                if (_automaticZoom == value)
                    return;

                var oldValue = AutomaticZoom;
                _automaticZoom = value;
                RaisePropertyChanged(nameof(AutomaticZoom), oldValue, AutomaticZoom);
            }
        }

        /// <summary>
        /// The setter has no early return, so assigning the current value still raises all
        /// step-dependent notifications.
        /// </summary>
        public int SimuOrderNumber
        {
            get => _simuOrderNumber;
            set
            {
                var oldValue = SimuOrderNumber;
                var oldValue1 = IsFlipRotateAllowed;
                var oldValue2 = IsPressStep;
                var oldValue3 = NextStepEnable;
                var oldValue4 = PrevStepEnable;
                var oldValue5 = NextStepCommand;
                var oldValue6 = PrevStepCommand;
                // Only a real change re-runs the simulation; the notifications below are raised
                // either way.
                if (_simuOrderNumber != value)
                {
                    DraftingModel.SimulateBending(value);
                }
                _simuOrderNumber = value;
                RaisePropertyChanged(nameof(IsFlipRotateAllowed), oldValue1, IsFlipRotateAllowed);
                RaisePropertyChanged(nameof(IsPressStep), oldValue2, IsPressStep);
                RaisePropertyChanged(nameof(NextStepEnable), oldValue3, NextStepEnable);
                RaisePropertyChanged(nameof(PrevStepEnable), oldValue4, PrevStepEnable);
                RaisePropertyChanged(nameof(NextStepCommand), oldValue5, NextStepCommand);
                RaisePropertyChanged(nameof(PrevStepCommand), oldValue6, PrevStepCommand);
                RaisePropertyChanged(nameof(SimuOrderNumber), oldValue, SimuOrderNumber);
            }
        }

        /// <summary>
        /// Flip and rotate choices apply from step 2 on; steps 0 and 1 report false.
        /// </summary>
        public bool IsFlipRotateAllowed => (SimuOrderNumber > 1);

        /// <summary>
        /// Flip flag of the current simulation bow, which reads false when no bow is selected.
        /// Setting it without a bow changes nothing but still raises the notification.
        /// </summary>
        public bool Flip
        {
            get => CurrentSimulationBow == null ? false : CurrentSimulationBow.Flip;
            set
            {
                if (Flip == value)
                    return;

                var oldValue = Flip;
                // After the bow is changed, the simulation is re-run at the current step so the
                // view shows the flipped part.
                if (CurrentSimulationBow != null)
                {
                    CurrentSimulationBow.Flip = value;
                    DraftingModel.SimulateBending(_simuOrderNumber);
                }
                RaisePropertyChanged(nameof(Flip), oldValue, Flip);
            }
        }

        /// <summary>
        /// True when the current bow is a hem whose second order number equals the current
        /// simulation step, meaning this step is its pressing step.
        /// </summary>
        public bool IsPressStep => CurrentSimulationBow != null && CurrentSimulationBow.IsHem && CurrentSimulationBow.Order2 == SimuOrderNumber;

        /// <summary>
        /// Backgauge position as text: "0" without a bow, three decimals in inch mode and one
        /// decimal otherwise. For example, a position of 123.456 mm shows as "123.5".
        /// </summary>
        public string BackgaugePos =>
            CurrentSimulationBow == null
                ? "0"
                : ((MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    ? App.ToInch(CurrentSimulationBow.Pos).ToString("0.000")
                    : CurrentSimulationBow.Pos.ToString("0.0"));

        /// <summary>
        /// Rotate flag of the current bow, with the same no-bow behaviour as Flip. A change re-runs
        /// the simulation at the current step.
        /// </summary>
        public bool Rotate
        {
            get => CurrentSimulationBow == null ? false : CurrentSimulationBow.Rotate;
            set
            {
                if (Rotate == value)
                    return;

                var oldValue = Rotate;
                if (CurrentSimulationBow != null)
                {
                    CurrentSimulationBow.Rotate = value;
                    DraftingModel.SimulateBending(_simuOrderNumber);
                }
                RaisePropertyChanged(nameof(Rotate), oldValue, Rotate);
            }
        }

        /// <summary>
        /// Upside-down flag stored on the bend setup. Every change re-runs the simulation at the
        /// current step.
        /// </summary>
        public bool UpsideDown
        {
            get => Profile.BendSetup.UpsideDown;
            set
            {
                if (UpsideDown == value)
                    return;

                var oldValue = UpsideDown;
                Profile.BendSetup.UpsideDown = value;

                DraftingModel.SimulateBending(_simuOrderNumber);
                RaisePropertyChanged(nameof(UpsideDown), oldValue, UpsideDown);
            }
        }

        /// <summary>
        /// Bow shown by the simulation. The old values of every bow-derived property are captured
        /// before the swap so each notification carries both old and new values.
        /// </summary>
        public Bow CurrentSimulationBow
        {
            get => _currentSimulationBow;
            set
            {
                if (Equals(_currentSimulationBow, value))
                    return;

                var oldValue = CurrentSimulationBow;
                var oldValue0 = Flip;
                var oldValue2 = IsPressStep;
                var oldValue1 = BackgaugePos;
                var oldValue3 = Rotate;
                var oldValue4 = FingerPos;
                var oldValue5 = ParkPosition;
                var oldValue6 = PressOffset;
                var oldValue7 = DisplayPressOffset;
                var oldValue8 = AddSecondStepCommand;
                _currentSimulationBow = value;
                RaisePropertyChanged(nameof(Flip), oldValue0, Flip);

                RaisePropertyChanged(nameof(IsPressStep), oldValue2, IsPressStep);

                RaisePropertyChanged(nameof(BackgaugePos), oldValue1, BackgaugePos);
                RaisePropertyChanged(nameof(Rotate), oldValue3, Rotate);
                RaisePropertyChanged(nameof(FingerPos), oldValue4, FingerPos);
                RaisePropertyChanged(nameof(ParkPosition), oldValue5, ParkPosition);
                RaisePropertyChanged(nameof(PressOffset), oldValue6, PressOffset);
                RaisePropertyChanged(nameof(DisplayPressOffset), oldValue7, DisplayPressOffset);

                RaisePropertyChanged(nameof(AddSecondStepCommand), oldValue8, AddSecondStepCommand);

                RaisePropertyChanged(nameof(CurrentSimulationBow), oldValue, CurrentSimulationBow);
            }
        }

        /// <summary>
        /// For example, with MaxStep 5 the next button is enabled at steps 0 to 4 and disabled at
        /// step 5, and it is always disabled outside bend-order mode.
        /// </summary>
        public bool NextStepEnable => SelectedDraftingMode == DraftingMode.Bendorder && SimuOrderNumber < MaxStep;

        public bool PrevStepEnable => SelectedDraftingMode == DraftingMode.Bendorder && SimuOrderNumber > 0;

        /// <summary>
        /// Highest simulation step. NextStepEnable depends on it, so that flag is raised together
        /// with MaxStep.
        /// </summary>
        public int MaxStep
        {
            get => _maxStep;
            set
            {
                if (_maxStep == value)
                    return;

                var oldValue = MaxStep;
                var oldvalue1 = NextStepEnable;
                _maxStep = value;
                RaisePropertyChanged(nameof(NextStepEnable), oldvalue1, NextStepEnable);
                RaisePropertyChanged(nameof(MaxStep), oldValue, MaxStep);
            }
        }

        /// <summary>
        /// Selected tab index, coupled with bend-order mode and with the entity highlight.
        /// </summary>
        public int SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (_selectedTab == value)
                    return;

                var oldValue = SelectedTab;
                // Leaving tab 2 while in bend-order mode returns to the mode that was active
                // before bend order. When SelectedDraftingMode itself sets the tab to 0 for Select
                // or Draw, the mode is already switched, so this branch does not fire again.
                if (_selectedTab == 2 && SelectedDraftingMode == DraftingMode.Bendorder && value != 2)
                    SelectedDraftingMode = PrevDraftingMode;
                // Opening tab 2 outside bend-order mode asks the model to start bend order. When
                // the Bendorder mode sets the tab to 2, the mode is already Bendorder, so the
                // model is not asked twice.
                if (value == 2 && SelectedDraftingMode != DraftingMode.Bendorder)
                {
                    DraftingModel?.BendOrder();
                }

                _selectedTab = value;
                RaisePropertyChanged(nameof(SelectedTab), oldValue, SelectedTab);
                // Re-applied on every tab change, so the bend properties panel follows
                // ShowAdvancedSettings.
                IsBendPropertiesVisible = ShowAdvancedSettings ? Visibility.Visible : Visibility.Hidden;
                // Refreshes the highlight, which only tab 1 shows.
                ShowSelectedEntity();
            }
        }

        /// <summary>
        /// Stick-together options appear when the profile is stuck together or conical.
        /// </summary>
        public Visibility StickTogetherSelected =>
            Profile.IsStickTogether || Profile.IsConical()
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Tri-state stick-together choice; see _isStickTogether for the meaning of null.
        /// </summary>
        public bool? IsStickTogether
        {
            get => _isStickTogether;
            set
            {
                if (_isStickTogether == value)
                    return;

                var oldValue = IsStickTogether;
                DraftingModel.ConicityChanged = true;
                // Maps the tri-state choice to the profile flag: null or true gives true, and
                // false gives false. Null additionally sets ChangeInsideOut.
                Profile.IsStickTogether = value == null || value.Value;
                if (value == null)
                    ChangeInsideOut = true;
                else
                    ChangeInsideOut = false;

                _isStickTogether = value;
                RaisePropertyChanged(nameof(IsStickTogether), oldValue, IsStickTogether);
                // The inside-out flag is copied to the profile before the model's leave-drawing
                // step, so that step sees both updated values.
                Profile.ChangeInsideOut = ChangeInsideOut;
                DraftingModel.OnLeaveDrawing();
                RaisePropertyChanged(nameof(StickTogetherSelected));
                // The reference point visibilities depend on StickTogetherSelected, so they are
                // raised after it.
                RaisePropertyChanged(nameof(IsReferencePoint2Visible));
                RaisePropertyChanged(nameof(IsReferencePoint3Visible));
            }
        }

        /// <summary>
        /// Overlap gap in millimetres, stored on the bend setup. Each change runs the model's
        /// leave-drawing step, and DisplayOverlapGap is raised with it.
        /// </summary>
        public double OverlapGap
        {
            get => Profile.BendSetup.OverlapGap;
            set
            {
                if (OverlapGap == value) 
                    return;

                var oldValue = OverlapGap;
                var oldValue0 = DisplayOverlapGap;
                Profile.BendSetup.OverlapGap = value;
                DraftingModel.OnLeaveDrawing();
                RaisePropertyChanged(nameof(DisplayOverlapGap), oldValue0, DisplayOverlapGap);
                RaisePropertyChanged(nameof(OverlapGap), oldValue, OverlapGap);
            }
        }

        /// <summary>
        /// Overlap gap in display units. In inch mode the input is converted to millimetres before
        /// it reaches OverlapGap, so storage stays metric.
        /// </summary>
        public double DisplayOverlapGap
        {
            get => MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToInch(OverlapGap) : OverlapGap;
            set
            {
                if (DisplayOverlapGap == value)
                    return;

                var oldValue = DisplayOverlapGap;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    OverlapGap = App.ToMM(value);
                else
                    OverlapGap = value;
                RaisePropertyChanged(nameof(DisplayOverlapGap), oldValue, DisplayOverlapGap);
            }
        }

        /// <summary>
        /// Press offset in display units, converted to millimetres in inch mode before it is
        /// written to PressOffset.
        /// </summary>
        public double DisplayPressOffset
        {
            get => MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToInch(PressOffset) : PressOffset;
            set
            {
                if (DisplayPressOffset == value)
                    return;

                var oldValue = DisplayPressOffset;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    PressOffset = App.ToMM(value);
                else
                    PressOffset = value;
                RaisePropertyChanged(nameof(DisplayPressOffset), oldValue, DisplayPressOffset);
            }
        }

        /// <summary>
        /// Row details open for a curve, or for a bend sharper than 150 degrees in either direction
        /// that is not the first row. For example, an angle of -170 at index 2 opens them, but the
        /// same angle at index 0 does not unless the step is a curve.
        /// </summary>
        public DataGridRowDetailsVisibilityMode DetailsVisible =>
            SelectedSequenceStep != null && ((Math.Abs(SelectedSequenceStep.Angle) > 150 && SelectedIndex > 0) || SelectedSequenceStep.IsCurve) ? DataGridRowDetailsVisibilityMode.VisibleWhenSelected : DataGridRowDetailsVisibilityMode.Collapsed;

        /// <summary>
        /// Hem details appear for detail-worthy steps that are not SequenceCurve objects; curve
        /// details appear for those that are, so at most one of the two is shown.
        /// </summary>
        public Visibility HemDetailsVisible =>
            DetailsVisible == DataGridRowDetailsVisibilityMode.VisibleWhenSelected && SelectedSequenceStep != null && SelectedSequenceStep as SequenceCurve == null? Visibility.Visible : Visibility.Collapsed;

        public Visibility CurveDetailsVisible =>
            DetailsVisible == DataGridRowDetailsVisibilityMode.VisibleWhenSelected && SelectedSequenceStep != null && SelectedSequenceStep as SequenceCurve != null ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The bend-cut option requires both the cutter and the cut-bend function to be enabled in
        /// the machine config.
        /// </summary>
        public Visibility IsBendCutAvailable =>
            MachineConfigService.Instance.ConfigData.Cutter.EnableCutter &&
            MachineConfigService.Instance.ConfigData.Cutter.EnableCutBend
                ? Visibility.Visible
                : Visibility.Collapsed;

        public Visibility IsSegmentedGripperAvailable =>
            MachineConfigService.Instance.ConfigData.Gripper.IsSegmentedGripper
                ? Visibility.Visible
                : Visibility.Collapsed;

        public Visibility EnableCutter => MachineConfigService.Instance.ConfigData.Cutter.EnableCutter
            ? Visibility.Visible
            : Visibility.Collapsed;

        public string BendCutInfo
        {
            get => _bendCutInfo;
            set
            {
                if (string.Equals(_bendCutInfo, value, StringComparison.Ordinal))
                    return;

                string oldValue = BendCutInfo;
                _bendCutInfo = value;
                RaisePropertyChanged("BendCutInfo", oldValue, BendCutInfo);
            }
        }

        public bool ChangeInsideOut
        {
            get => _changeInsideOut;
            set
            {
                if (_changeInsideOut == value)
                    return;

                bool oldValue = ChangeInsideOut;
                _changeInsideOut = value;
                RaisePropertyChanged(nameof(ChangeInsideOut), oldValue, ChangeInsideOut);
            }
        }

        /// <summary>
        /// True only in Draw mode; Erase, Align and the other modes report false.
        /// </summary>
        public bool IsDrafting => SelectedDraftingMode == DraftingMode.Draw;

        /// <summary>
        /// Selecting needs both Select mode and the 2D view, so IsView2D raises this flag as well.
        /// </summary>
        public bool IsSelecting => SelectedDraftingMode == DraftingMode.Select && IsView2D;

        public bool IsDrawingMenuVisible
        {
            get => _isDrawingMenuVisible;
            set
            {
                if (_isDrawingMenuVisible == value)
                    return;

                var oldValue = IsDrawingMenuVisible;
                _isDrawingMenuVisible = value;
                RaisePropertyChanged(nameof(IsDrawingMenuVisible), oldValue, IsDrawingMenuVisible);
            }
        }

        /// <summary>
        /// Selected grid row. Changing it re-evaluates the three details visibilities and updates
        /// the model's highlight.
        /// </summary>
        public SequenceStep SelectedSequenceStep
        {
            get => _selectedSequenceStep;
            set
            {
                if (Equals(_selectedSequenceStep, value))
                    return;

                var oldValue = SelectedSequenceStep;
                var oldValue1 = CurveDetailsVisible;
                var oldValue2 = HemDetailsVisible;
                var oldValue3 = DetailsVisible;
                _selectedSequenceStep = value;
                RaisePropertyChanged(nameof(DetailsVisible), oldValue3, DetailsVisible);
                RaisePropertyChanged(nameof(HemDetailsVisible), oldValue2, HemDetailsVisible);
                RaisePropertyChanged(nameof(CurveDetailsVisible), oldValue1, CurveDetailsVisible);
                RaisePropertyChanged(nameof(SelectedSequenceStep), oldValue, SelectedSequenceStep);

                ShowSelectedEntity();
            }
        }

        /// <summary>
        /// Index of the selected grid row. DetailsVisible treats index 0 differently, so the
        /// details properties are raised with it.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value)
                    return;

                var oldValue = SelectedIndex;
                var oldValue1 = CurveDetailsVisible;
                var oldValue2 = HemDetailsVisible;
                var oldValue3 = DetailsVisible;

                _selectedIndex = value;

                RaisePropertyChanged(nameof(DetailsVisible), oldValue3, DetailsVisible);
                RaisePropertyChanged(nameof(HemDetailsVisible), oldValue2, HemDetailsVisible);
                RaisePropertyChanged(nameof(CurveDetailsVisible), oldValue1, CurveDetailsVisible);

                RaisePropertyChanged(nameof(SelectedIndex), oldValue, SelectedIndex);
            }
        }

        /// <summary>
        /// Drafting model attached by the view. Every command property builds a new RelayCommand on
        /// each read, so all of them are re-raised here together with IsCancelVisible, which reads
        /// the model.
        /// </summary>
        public DraftingModel DraftingModel
        {
            get => _draftingModel;
            set
            {
                if (Equals(_draftingModel, value))
                    return;

                var oldValue = DraftingModel;
                var oldvalue1 = NewProfileCommand;
                var oldvalue2 = CopyProfileCommand;
                var oldvalue3 = DxfImportCommand;
                var oldvalue4 = PdfExportCommand;
                var oldvalue5 = OpenProfileCommand;
                var oldvalue6 = SimulateCurrentProfileCommand;
                var oldvalue7 = UndoCommand;
                var oldvalue8 = RedoCommand;
                var oldvalue9 = CopyEdgeCommand;
                var oldvalue10 = CancelCommand;
                var oldvalue11 = MenuEditCommand;
                var oldvalue12 = MenuConicityCommand;
                var oldvalue13 = MenuSettingCommand;
                var oldvalue14 = DrawPlusCommand;
                var oldvalue15 = DrawMinusCommand;
                var oldvalue16 = EraseCommand;
                var oldvalue17 = MeasureCommand;
                var oldvalue18 = BendorderCommand;
                var oldvalue19 = AddSecondStepCommand;
                var oldvalue20 = NextVariantCommand;
                var oldvalue21 = PrevVariantCommand;
                var oldvalue22 = UpdateCommand;

                var oldValue23 = IsCancelVisible;
                _draftingModel = value;
                
                RaisePropertyChanged(nameof(IsCancelVisible), oldValue23, IsCancelVisible);
                RaisePropertyChanged(nameof(NewProfileCommand), oldvalue1, NewProfileCommand);
                RaisePropertyChanged(nameof(CopyProfileCommand), oldvalue2, CopyProfileCommand);
                RaisePropertyChanged(nameof(DxfImportCommand), oldvalue3, DxfImportCommand);
                RaisePropertyChanged(nameof(PdfExportCommand), oldvalue4, PdfExportCommand);
                RaisePropertyChanged(nameof(OpenProfileCommand), oldvalue5, OpenProfileCommand);
                RaisePropertyChanged(nameof(SimulateCurrentProfileCommand), oldvalue6, SimulateCurrentProfileCommand);
                RaisePropertyChanged(nameof(UndoCommand), oldvalue7, UndoCommand);
                RaisePropertyChanged(nameof(RedoCommand), oldvalue8, RedoCommand);
                RaisePropertyChanged(nameof(CopyEdgeCommand), oldvalue9, CopyEdgeCommand);
                RaisePropertyChanged(nameof(CancelCommand), oldvalue10, CancelCommand);
                RaisePropertyChanged(nameof(MenuEditCommand), oldvalue11, MenuEditCommand);
                RaisePropertyChanged(nameof(MenuConicityCommand), oldvalue12, MenuConicityCommand);
                RaisePropertyChanged(nameof(MenuSettingCommand), oldvalue13, MenuSettingCommand);
                RaisePropertyChanged(nameof(DrawPlusCommand), oldvalue14, DrawPlusCommand);
                RaisePropertyChanged(nameof(DrawMinusCommand), oldvalue15, DrawMinusCommand);
                RaisePropertyChanged(nameof(EraseCommand), oldvalue16, EraseCommand);
                RaisePropertyChanged(nameof(MeasureCommand), oldvalue17, MeasureCommand);
                RaisePropertyChanged(nameof(BendorderCommand), oldvalue18, BendorderCommand);
                RaisePropertyChanged(nameof(AddSecondStepCommand), oldvalue19, AddSecondStepCommand);
                RaisePropertyChanged(nameof(NextVariantCommand), oldvalue20, NextVariantCommand);
                RaisePropertyChanged(nameof(PrevVariantCommand), oldvalue21, PrevVariantCommand);
                RaisePropertyChanged(nameof(UpdateCommand), oldvalue22, UpdateCommand);
                RaisePropertyChanged(nameof(DraftingModel), oldValue, DraftingModel);
            }
        }

        /// <summary>
        /// 2D simulation viewport used for bend collision checks. The commands listed here are
        /// re-raised when it changes.
        /// </summary>
        public SimulationViewport_2D SimulationModel
        {
            get => _simulationModel;
            set
            {
                if (Equals(_simulationModel, value))
                    return;

                var oldValue = SimulationModel;
                var oldvalue1 = DxfImportCommand;
                var oldvalue2 = NewProfileCommand;
                _simulationModel = value;
                RaisePropertyChanged(nameof(NewProfileCommand), oldvalue2, NewProfileCommand);
                RaisePropertyChanged(nameof(DxfImportCommand), oldvalue1, DxfImportCommand);
                RaisePropertyChanged(nameof(SimulationModel), oldValue, SimulationModel);
            }
        }

        public double ProfileWidthOffset
        {
            get => _profileWidthOffset;
            set
            {
                if (_profileWidthOffset == value)
                    return;

                var oldValue = ProfileWidthOffset;
                _profileWidthOffset = value;
                RaisePropertyChanged(nameof(ProfileWidthOffset), oldValue, ProfileWidthOffset);
            }
        }
        /// <summary>
        /// Tool radius in millimetres. Values below the material's minimum are rejected with a
        /// dialog and replaced by that minimum; accepted values are stored as the user-defined
        /// radius.
        /// </summary>
        public double ToolRadius
        {
            get => _toolRadius;
            set
            {
                if (_toolRadius == value)
                    return;

                var oldValue = ToolRadius;
                var oldvalue1 = NewProfileCommand;
                var oldvalue2 = DxfImportCommand;
                // For example, with a minimum of 4, entering 2 shows the dialog, and the recursive
                // assignment below then stores 4 through the else branch.
                if (Profile.MaterialData != null && value < Profile.MaterialData.MaterialBendInfo.MinToolRadius)
                {
                    DialogService.ShowDialog(App.GetLocString("lbl_InvalidValue"),
                        new InvalidInputDialogView(App.GetLocString("txt_InvalidToolRadius"),
                            string.Format(App.GetLocString("txt_ToolRadiusRange"), Profile.MaterialData.MaterialBendInfo.MinToolRadius)));
                    ToolRadius = Profile.MaterialData.MaterialBendInfo.MinToolRadius;
                }
                else
                {
                    _toolRadius = value;
                    RaisePropertyChanged(nameof(NewProfileCommand), oldvalue1, NewProfileCommand);
                    RaisePropertyChanged(nameof(DxfImportCommand), oldvalue2, DxfImportCommand);
                    RaisePropertyChanged(nameof(ToolRadius), oldValue, ToolRadius);
                    // Each accepted radius is recorded on the bend setup, which is why
                    // SelectedMaterial clears UserDefinedToolRadius afterwards when it falls back
                    // to the material default.
                    Profile.BendSetup.UserDefinedToolRadius = _toolRadius;
                    // With a viewport attached, the largest collision-free bend angle is
                    // recomputed for the new radius.
                    if (SimulationModel != null)
                        MaxBendAngle = SimulationModel.BendCollisionDetection(_toolRadius);
                }
            }
        }

        /// <summary>
        /// Profile length as shown to the user. The reference point visibilities compare the length
        /// against the machine width, so they are raised too.
        /// </summary>
        public double ProfileLength
        {
            get => Profile.DisplayProfileLength;
            set
            {
                if (ProfileLength == value)
                    return;

                var oldValue = ProfileLength;
                Profile.DisplayProfileLength = value;
                RaisePropertyChanged(nameof(IsReferencePoint2Visible));
                RaisePropertyChanged(nameof(IsReferencePoint3Visible));
                RaisePropertyChanged(nameof(ProfileLength), oldValue, ProfileLength);
            }
        }

        /// <summary>
        /// Number of pieces on the profile. Reference points 2 and 3 require at least 2 and 3
        /// pieces, so both visibilities are raised.
        /// </summary>
        public uint NumberOfPieces
        {
            get => Profile.NumberOfPieces;
            set
            {
                if (NumberOfPieces == value)
                    return;

                var oldValue = NumberOfPieces;
                Profile.NumberOfPieces = value;
                RaisePropertyChanged(nameof(IsReferencePoint2Visible));
                RaisePropertyChanged(nameof(IsReferencePoint3Visible));
                RaisePropertyChanged(nameof(NumberOfPieces), oldValue, NumberOfPieces);
            }
        }

        /// <summary>
        /// Largest bend angle allowed for the current tool radius. WarningBendradius is derived
        /// from it and raised first.
        /// </summary>
        public double MaxBendAngle
        {
            get => _maxBendAngle;
            set
            {
                if (_maxBendAngle == value)
                    return;

                var oldValue = MaxBendAngle;
                var oldValue1 = WarningBendradius;
                _maxBendAngle = value;
                RaisePropertyChanged(nameof(WarningBendradius), oldValue1, WarningBendradius);
                RaisePropertyChanged(nameof(MaxBendAngle), oldValue, MaxBendAngle);
            }
        }

        /// <summary>
        /// Warns when the tool radius limits bends to less than 150 degrees; for example, a limit
        /// of 120 shows the warning.
        /// </summary>
        public Visibility WarningBendradius => MaxBendAngle < 150 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Finger position of the current bow, in display units, or 0 without a bow.
        /// </summary>
        public double FingerPos
        {
            get =>
                CurrentSimulationBow == null
                    ? 0
                    : ((MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                        ? App.ToInch(CurrentSimulationBow.FingerPos)
                        : CurrentSimulationBow.FingerPos);
            set
            {
                if (FingerPos == value)
                    return;

                var oldValue = FingerPos;
                // Accepted only from 0 to 95 mm after conversion; for example, 100 entered in
                // metric mode is ignored. The value is passed to the model rather than written to
                // the bow directly.
                if (value >= 0 && (MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToMM(value) : value) <= 95)
                {
                    if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                        DraftingModel.SetCurrentFingerPos(App.ToMM(value));
                    else
                        DraftingModel.SetCurrentFingerPos(value);
                }
                // Raised even for rejected input, so the binding re-reads the bow's unchanged
                // value.
                RaisePropertyChanged(nameof(FingerPos), oldValue, FingerPos);
            }
        }

        /// <summary>
        /// Park position of the current bow, reading 100 when no bow is selected. Values from 0 to
        /// 100 are passed to the model, and anything else is ignored.
        /// </summary>
        public double ParkPosition
        {
            get => CurrentSimulationBow == null ? 100 : CurrentSimulationBow.ParkPosition;
            set
            {
                if (ParkPosition == value)
                    return;

                var oldValue = ParkPosition;
                if (value >= 0 && value <= 100)
                {
                    DraftingModel.SetParkPosition(value);
                }
                RaisePropertyChanged(nameof(ParkPosition), oldValue, ParkPosition);
            }
        }

        /// <summary>
        /// Press offset of the current bow in millimetres. A change re-runs the simulation at the
        /// current step; without a bow it reads 0 and ignores writes.
        /// </summary>
        public double PressOffset
        {
            get => CurrentSimulationBow == null ? 0 : CurrentSimulationBow.PressOffset;
            set
            {
                if (PressOffset == value)
                    return;

                var oldValue = PressOffset;
                var oldValue2 = DisplayPressOffset;
                if (CurrentSimulationBow != null)
                {
                    CurrentSimulationBow.PressOffset = value;
                    DraftingModel.SimulateBending(SimuOrderNumber);
                }
                RaisePropertyChanged(nameof(DisplayPressOffset), oldValue2, DisplayPressOffset);
                RaisePropertyChanged(nameof(PressOffset), oldValue, PressOffset);
            }
        }

        /// <summary>
        /// Clamping open end kept in this view model and mirrored into the bend setup.
        /// </summary>
        public double ClampingOpenEnd
        {
            get => _clampOpenEnd;
            set
            {
                if (_clampOpenEnd == value)
                    return;

                var oldValue = ClampingOpenEnd;
                // Out-of-range input does not clamp to the nearest limit but resets to 6.0; for
                // example, 200 or -1 both store 6.0.
                if (value >= 0 && value <= 150)
                    _clampOpenEnd = value;
                else
                    _clampOpenEnd = 6.0;
                RaisePropertyChanged(nameof(ClampingOpenEnd), oldValue, ClampingOpenEnd);

                // The value is written back to the profile's bend setup whenever a profile is
                // present.
                if (Profile != null)
                    Profile.BendSetup.ClampingOpenEnd = _clampOpenEnd;
            }
        }

        public double ProfileWidth => Profile.DisplayProfileWidth;

        public double ProfileWidth2 => Profile.DisplayProfileWidth2;

        /// <summary>
        /// Radio-style flag for outer dimensioning. Only setting true changes the profile; setting
        /// false just raises the notification.
        /// </summary>
        public bool IsOD
        {
            get => Profile.DimReference == DimReference.Outer;
            set
            {
                if (IsOD == value)
                    return;

                var oldValue = IsOD;
                if (value)
                {
                    Profile.DimReference = DimReference.Outer;
                    DraftingModel?.OnLeaveDrawing();
                }
                RaisePropertyChanged(nameof(IsOD), oldValue, IsOD);
            }
        }

        /// <summary>
        /// Radio-style flag for inner dimensioning, with the same true-only behaviour as IsOD.
        /// </summary>
        public bool IsID
        {
            get => Profile.DimReference == DimReference.Inner;
            set
            {
                if (IsID == value)
                    return;

                var oldValue = IsID;
                if (value)
                {
                    Profile.DimReference = DimReference.Inner;
                    DraftingModel?.OnLeaveDrawing();
                }
                RaisePropertyChanged(nameof(IsID), oldValue, IsID);
            }
        }

        /// <summary>
        /// Multi-part means the profile has variants. Turning it on builds variants from the
        /// conical profile, and turning it off removes them; the model then reloads its geometry
        /// from the sequence.
        /// </summary>
        public bool IsMultiPart
        {
            get => Profile.Variants.Count > 0;
            set
            {
                if (IsMultiPart == value)
                    return;

                var oldValue = IsMultiPart;
                if (value)
                    Profile.CreateMultiPartFromConical();
                else
                    Profile.RemoveAllVariants();
                DraftingModel?.GetProfileFromSequence();
                DraftingModel?.Invalidate();
                this.RaisePropertyChanged(nameof(ProfileLength));
                RaisePropertyChanged(nameof(IsMultiPart), oldValue, IsMultiPart);
            }
        }

        /// <summary>
        /// Sets both profile widths. A second width of 0 or less means the profile is not tapered:
        /// SetProfileWidth(500) stores 500 and 500, while SetProfileWidth(500, 450) stores 500 and
        /// 450.
        /// </summary>
        public void SetProfileWidth(double width, double width2 = 0)
        {
            Profile.ProfileWidth = width;
            if (width2 > 0)
                Profile.ProfileWidth2 = width2;
            else
                Profile.ProfileWidth2 = width;
            this.RaisePropertyChanged(nameof(ProfileWidth));
            this.RaisePropertyChanged(nameof(ProfileWidth2));
            this.RaisePropertyChanged(nameof(IsReferencePoint2Visible));
            this.RaisePropertyChanged(nameof(IsReferencePoint3Visible));
        }

        public DrawingTool SelectedDrawingTool
        {
            get => _selectedDrawingTool;
            set
            {
                if (_selectedDrawingTool == value)
                    return;

                var oldValue = SelectedDrawingTool;
                var oldValue1 = DrawingToolIcon;
                _selectedDrawingTool = value;
                RaisePropertyChanged(nameof(DrawingToolIcon), oldValue1, DrawingToolIcon);
                RaisePropertyChanged(nameof(SelectedDrawingTool), oldValue, SelectedDrawingTool);
            }
        }

        /// <summary>
        /// Icon for the selected drawing tool, looked up by resource key. TryFindResource yields
        /// null when a key is missing, and any tool other than Freehand, Arc or Line throws.
        /// </summary>
        public StreamGeometry DrawingToolIcon
        {
            get
            {
                switch (SelectedDrawingTool)
                {
                    case DrawingTool.Freehand:
                        return (StreamGeometry)Application.Current.TryFindResource("IconGeometry.DraftingToolFreehand");
                    case DrawingTool.Arc:
                        return (StreamGeometry)Application.Current.TryFindResource("IconGeometry.DraftingToolArc");
                    case DrawingTool.Line:
                        return (StreamGeometry)Application.Current.TryFindResource("IconGeometry.DraftingToolLine");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public DraftingMode PrevDraftingMode
        {
            get => _prevDraftingMode;
            set
            {
                if (_prevDraftingMode == value)
                    return;

                var oldValue = PrevDraftingMode;
                _prevDraftingMode = value;
                RaisePropertyChanged(nameof(PrevDraftingMode), oldValue, PrevDraftingMode);
            }
        }

        /// <summary>
        /// Switches the drafting mode. It blocks some transitions, records the previous mode,
        /// raises the mode-dependent flags and runs the model's leave step for the old mode and
        /// enter step for the new one.
        /// </summary>
        public DraftingMode SelectedDraftingMode
        {
            get => _selectedDraftingMode;
            set
            {
                // There is no equality check, so reassigning the current mode skips the leave step
                // below, because the previous and new modes match, but runs the enter step again.
                var oldValue = SelectedDraftingMode;
                var oldValue1 = IsSelecting;
                var oldValue2 = IsDrafting;
                var oldValue3 = PrevStepEnable;
                var oldValue4 = NextStepEnable;
                var oldValue5 = IsBendOrder;

                // One way only, Bendorder->Erase, Draw->Erase, Select->Erase
                if (_selectedDraftingMode == DraftingMode.Bendorder && value == DraftingMode.Erase)
                    return;

                if ((_selectedDraftingMode == DraftingMode.Draw || _selectedDraftingMode == DraftingMode.Select) && value == DraftingMode.Erase)
                    return;

                // Bend-order mode cannot be entered while the profile has no sequence; the request
                // is ignored and the mode stays as it was.
                if (Profile.Sequence.Count == 0 && value == DraftingMode.Bendorder)
                    return;

                // The previous mode is recorded before the new one is stored. SelectedTab relies
                // on this value to restore the mode when the bend-order tab is left.
                PrevDraftingMode = _selectedDraftingMode;
                _selectedDraftingMode = value;
                RaisePropertyChanged(nameof(IsBendOrder), oldValue5, IsBendOrder);
                RaisePropertyChanged(nameof(NextStepEnable), oldValue4, NextStepEnable);
                RaisePropertyChanged(nameof(PrevStepEnable), oldValue3, PrevStepEnable);
                RaisePropertyChanged(nameof(IsDrafting), oldValue2, IsDrafting);
                RaisePropertyChanged(nameof(IsSelecting), oldValue1, IsSelecting);
                RaisePropertyChanged(nameof(SelectedDraftingMode), oldValue, SelectedDraftingMode);

                // Without a model only the stored mode and the notifications change. This is why
                // the constructor can set Unknown, which the switch below would reject.
                if (DraftingModel == null)
                    return;

                // Leave steps run only for a real change away from a known mode.
                if (PrevDraftingMode != DraftingMode.Unknown && PrevDraftingMode != _selectedDraftingMode)
                {
                    switch (PrevDraftingMode)
                    {
                        case DraftingMode.Bendorder:
                            DraftingModel.OnLeaveBendOrder();
                            break;
                        case DraftingMode.Draw:
                            // Switching from Draw to Align or Copy keeps the drawing open, so the
                            // leave-drawing step is skipped for those two.
                            if (_selectedDraftingMode != DraftingMode.Align && _selectedDraftingMode != DraftingMode.Copy)
                                DraftingModel.OnLeaveDrawing();
                            break;
                        // Leaving Measure cancels the model's current action.
                        case DraftingMode.Measure:
                            DraftingModel.Cancel();
                            break;
                    }
                }

                // Every listed mode resets the model's action mode to None except Select. Modes
                // not listed, including Unknown, throw ArgumentOutOfRangeException once a model is
                // attached.
                switch (value)
                {
                    // Select and Draw move away from the bend-order tab, and this nested
                    // SelectedTab call finds the mode already changed, so it does not restore the
                    // previous mode.
                    case DraftingMode.Select:
                        if (SelectedTab == 2)
                            SelectedTab = 0;
                        IsAlignEnabled = true;
                        DraftingModel.UpdateLayers(true);
                        break;
                    case DraftingMode.Draw:
                        DraftingModel.ActionMode = actionType.None;
                        if (SelectedTab == 2)
                            SelectedTab = 0;
                        IsAlignEnabled = true;
                        DraftingModel.OnEnterDrawing();
                        break;
                    // Bend-order mode turns off aligning and forces tab 2. Because the mode is
                    // already stored, the SelectedTab setter does not call the model's BendOrder
                    // again.
                    case DraftingMode.Bendorder:
                        DraftingModel.ActionMode = actionType.None;
                        IsAlignEnabled = false;
                        SelectedTab = 2;
                        DraftingModel.OnEnterBendOrder();
                        break;
                    case DraftingMode.Erase:
                        DraftingModel.ActionMode = actionType.None;
                        DraftingModel.OnEnterDrawing();
                        break;
                    // Preview runs the leave-drawing step; IsViewFlat uses this mode for the flat
                    // view.
                    case DraftingMode.Preview:
                        DraftingModel.ActionMode = actionType.None;
                        DraftingModel.OnLeaveDrawing();
                        break;
                    case DraftingMode.Align:
                        DraftingModel.ActionMode = actionType.None;
                        IsAlignEnabled = false;
                        DraftingModel.OnEnterAlign();
                        break;
                    case DraftingMode.Measure:
                        DraftingModel.ActionMode = actionType.None;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        public DraftingFunction SelectedDraftingFunction
        {
            get => _selectedDraftingFunction;
            set
            {
                if (_selectedDraftingFunction == value)
                    return;

                var oldValue = SelectedDraftingFunction;
                _selectedDraftingFunction = value;
                RaisePropertyChanged(nameof(SelectedDraftingFunction), oldValue, SelectedDraftingFunction);
            }
        }

        public bool IsUndoAvailable
        {
            get => _isUndoAvailable;
            set
            {
                if (_isUndoAvailable == value)
                    return;

                var oldValue = IsUndoAvailable;
                _isUndoAvailable = value;
                RaisePropertyChanged(nameof(IsUndoAvailable), oldValue, IsUndoAvailable);
            }
        }

        public bool IsRedoAvailable
        {
            get => _isRedoAvailable;
            set
            {
                if (_isRedoAvailable == value)
                    return;

                var oldValue = IsRedoAvailable;
                _isRedoAvailable = value;
                RaisePropertyChanged(nameof(IsRedoAvailable), oldValue, IsRedoAvailable);
            }
        }

        /// <summary>
        /// Simulation controls follow the visibility granted by the access service.
        /// </summary>
        public Visibility IsSimulationVisible => AccessService.Default.AdminVisible;

        /// <summary>
        /// Reference point 2 needs stick-together or conical, more than one piece, and two profile
        /// lengths shorter than the machine width. For example, a length of 1500 on a width of 4000
        /// gives 3000 &lt; 4000, so it is visible.
        /// </summary>
        public Visibility IsReferencePoint2Visible =>
            StickTogetherSelected == Visibility.Visible && Profile.NumberOfPieces > 1 &&
            Profile.ProfileLength * 2 < MachineConfigService.Instance.ConfigData.General.MachineWidth
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Same as point 2 with three pieces; for example, a length of 1500 needs 4500 &lt; width,
        /// so a width of 4000 hides it.
        /// </summary>
        public Visibility IsReferencePoint3Visible =>
            StickTogetherSelected == Visibility.Visible && Profile.NumberOfPieces > 2 &&
            Profile.ProfileLength * 3 < MachineConfigService.Instance.ConfigData.General.MachineWidth
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// The 2D, 3D and flat views behave like radio buttons: setting one true clears the other
        /// two, hides the error banner and switches the model's view. Setting one false does
        /// nothing further.
        /// </summary>
        public bool IsView2D
        {
            get => _isView2D;
            set
            {
                if (_isView2D == value)
                    return;

                var oldValue = IsView2D;
                var oldValue1 = IsSelecting;
                _isView2D = value;
                RaisePropertyChanged(nameof(IsSelecting), oldValue1, IsSelecting);
                RaisePropertyChanged(nameof(IsView2D), oldValue, IsView2D);

                if (value)
                {
                    // The nested assignments set the other views false, so they do not cascade
                    // back into this setter.
                    IsView3D = false;
                    IsViewFlat = false;
                    ErrorVisibility = Visibility.Collapsed;
                    ErrorMessageHeader = "";
                    ErrorMessage = "";
                    DraftingModel?.Show2DView();
                }
            }
        }

        public bool IsView3D
        {
            get => _isView3D;
            set
            {
                if (_isView3D == value)
                    return;

                var oldValue = IsView3D;
                // NewProfileCommand is re-raised here, and NewProfile switches from 3D back to 2D
                // before creating the profile.
                var oldValue1 = NewProfileCommand;
                _isView3D = value;
                RaisePropertyChanged(nameof(NewProfileCommand), oldValue1, NewProfileCommand);
                RaisePropertyChanged(nameof(IsView3D), oldValue, IsView3D);

                if (value)
                {
                    IsView2D = false;
                    IsViewFlat = false;
                    ErrorVisibility = Visibility.Collapsed;
                    ErrorMessageHeader = "";
                    ErrorMessage = "";
                    DraftingModel?.Show3DView();
                }
            }
        }

        public bool IsViewFlat
        {
            get => _isViewFlat;
            set
            {
                if (_isViewFlat == value)
                    return;

                var oldValue = IsViewFlat;
                _isViewFlat = value;
                RaisePropertyChanged(nameof(IsViewFlat), oldValue, IsViewFlat);

                if (value)
                {
                    IsView2D = false;
                    IsView3D = false;
                    // The flat view forces Preview mode before showing the flat view, which runs
                    // the model's leave-drawing step first.
                    SelectedDraftingMode = DraftingMode.Preview;
                    ErrorVisibility = Visibility.Collapsed;
                    ErrorMessageHeader = "";
                    ErrorMessage = "";
                    DraftingModel?.ShowFlatView();
                }
            }
        }

        public Visibility ErrorVisibility
        {
            get => _errorVisibility;
            set
            {
                if (_errorVisibility == value)
                    return;

                var oldValue = ErrorVisibility;
                _errorVisibility = value;
                RaisePropertyChanged(nameof(ErrorVisibility), oldValue, ErrorVisibility);
            }
        }

        public string ErrorMessageHeader
        {
            get => _errorMessageHeader;
            set
            {
                if (string.Equals(_errorMessageHeader, value, StringComparison.Ordinal))
                    return;

                var oldValue = ErrorMessageHeader;
                _errorMessageHeader = value;
                RaisePropertyChanged(nameof(ErrorMessageHeader), oldValue, ErrorMessageHeader);
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;

                var oldValue = ErrorMessage;
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage), oldValue, ErrorMessage);
            }
        }

        public Visibility InputVisible
        {
            get => _inputVisible;
            set
            {
                if (_inputVisible == value)
                    return;

                var oldValue = InputVisible;
                _inputVisible = value;
                RaisePropertyChanged(nameof(InputVisible), oldValue, InputVisible);
            }
        }

        public Visibility MenuVisible
        {
            get => _menuVisible;
            set
            {
                if (_menuVisible == value)
                    return;

                var oldValue = MenuVisible;
                _menuVisible = value;
                RaisePropertyChanged(nameof(MenuVisible), oldValue, MenuVisible);
            }
        }

        public bool EditMenuSelected
        {
            get => _editMenuSelected;
            set
            {
                if (_editMenuSelected == value)
                    return;

                var oldValue = EditMenuSelected;
                _editMenuSelected = value;
                RaisePropertyChanged(nameof(EditMenuSelected), oldValue, EditMenuSelected);
            }
        }

        public bool ConicityMenuSelected
        {
            get => _conicityMenuSelected;
            set
            {
                if (_conicityMenuSelected == value)
                    return;

                var oldValue = ConicityMenuSelected;
                _conicityMenuSelected = value;
                RaisePropertyChanged(nameof(ConicityMenuSelected), oldValue, ConicityMenuSelected);
            }
        }

        public bool SettingsMenuSelected
        {
            get => _settingsMenuSelected;
            set
            {
                if (_settingsMenuSelected == value)
                    return;

                var oldValue = SettingsMenuSelected;
                _settingsMenuSelected = value;
                RaisePropertyChanged(nameof(SettingsMenuSelected), oldValue, SettingsMenuSelected);
            }
        }

        public double InputText
        {
            get => _inputText;
            set
            {
                if (_inputText == value)
                    return;

                var oldValue = InputText;
                _inputText = value;
                RaisePropertyChanged(nameof(InputText), oldValue, InputText);
            }
        }

        public string InputTag
        {
            get => _inputTag;
            set
            {
                if (string.Equals(_inputTag, value, StringComparison.Ordinal))
                    return;

                var oldValue = InputTag;
                _inputTag = value;
                RaisePropertyChanged(nameof(InputTag), oldValue, InputTag);
            }
        }

        public string InputLabel
        {
            get => _inputLabel;
            set
            {
                if (string.Equals(_inputLabel, value, StringComparison.Ordinal))
                    return;

                var oldValue = InputLabel;
                _inputLabel = value;
                RaisePropertyChanged(nameof(InputLabel), oldValue, InputLabel);
            }
        }

        /// <summary>
        /// Screen position of the edit menu button. Margin is built from it, and UpdateMenuState
        /// hit-tests against it.
        /// </summary>
        public int InputX
        {
            get => _inputX;
            set
            {
                if (_inputX == value)
                    return;

                var oldValue = InputX;
                var oldValue1 = Margin;
                _inputX = value;
                RaisePropertyChanged(nameof(Margin), oldValue1, Margin);
                RaisePropertyChanged(nameof(InputX), oldValue, InputX);
            }
        }

        public int InputY
        {
            get => _inputY;
            set
            {
                if (_inputY == value)
                    return;

                var oldValue = InputY;
                var oldValue1 = Margin;
                _inputY = value;
                RaisePropertyChanged(nameof(Margin), oldValue1, Margin);
                RaisePropertyChanged(nameof(InputY), oldValue, InputY);
            }
        }

        public int InputX2
        {
            get => _inputX2;
            set
            {
                if (_inputX2 == value)
                    return;

                var oldValue = InputX2;
                var oldValue1 = Margin2;
                _inputX2 = value;
                RaisePropertyChanged(nameof(Margin2), oldValue1, Margin2);
                RaisePropertyChanged(nameof(InputX2), oldValue, InputX2);
            }
        }

        public int InputY2
        {
            get => _inputY2;
            set
            {
                if (_inputY2 == value)
                    return;

                var oldValue = InputY2;
                var oldValue1 = Margin2;
                _inputY2 = value;
                RaisePropertyChanged(nameof(Margin2), oldValue1, Margin2);
                RaisePropertyChanged(nameof(InputY2), oldValue, InputY2);
            }
        }

        public int InputX3
        {
            get => _inputX3;
            set
            {
                if (_inputX3 == value)
                    return;

                var oldValue = InputX3;
                var oldValue1 = Margin3;
                _inputX3 = value;
                RaisePropertyChanged(nameof(Margin3), oldValue1, Margin3);
                RaisePropertyChanged(nameof(InputX3), oldValue, InputX3);
            }
        }

        public int InputY3
        {
            get => _inputY3;
            set
            {
                if (_inputY3 == value)
                    return;

                var oldValue = InputY3;
                var oldValue1 = Margin3;
                _inputY3 = value;
                RaisePropertyChanged(nameof(Margin3), oldValue1, Margin3);
                RaisePropertyChanged(nameof(InputY3), oldValue, InputY3);
            }
        }

        /// <summary>
        /// Left and top offsets for the edit menu overlay. Margin2 and Margin3 do the same for the
        /// conicity and settings buttons.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                return new Thickness(InputX, InputY, 0, 0);
            }
        }

        public Thickness Margin2
        {
            get
            {
                return new Thickness(InputX2, InputY2, 0, 0);
            }
        }

        public Thickness Margin3
        {
            get
            {
                return new Thickness(InputX3, InputY3, 0, 0);
            }
        }

        /// <summary>
        /// The cancel button follows the model's IsCancelable flag and stays collapsed while no
        /// model is attached.
        /// </summary>
        public Visibility IsCancelVisible => DraftingModel != null ?
            (DraftingModel.IsCancelable ? Visibility.Visible : Visibility.Collapsed)
            : Visibility.Collapsed;

        public bool ShowAllSteps
        {
            get => _showAllSteps;
            set
            {
                if (_showAllSteps == value)
                    return;

                var oldValue = ShowAllSteps;
                _showAllSteps = value;
                RaisePropertyChanged(nameof(ShowAllSteps), oldValue, ShowAllSteps);
            }
        }
        /// <summary>
        /// Selected manual command step. ClearManualSteps removes just this step when one is
        /// selected, and the whole list otherwise.
        /// </summary>
        public CommandStep SelectedCommandStep
        {
            get => _selectedCommandStep;
            set
            {
                if (Equals(_selectedCommandStep, value))
                    return;

                var oldValue = SelectedCommandStep;
                var oldValue1 = ClearManualStepsCommand;
                _selectedCommandStep = value;
                RaisePropertyChanged(nameof(ClearManualStepsCommand), oldValue1, ClearManualStepsCommand);

                RaisePropertyChanged(nameof(SelectedCommandStep), oldValue, SelectedCommandStep);
            }
        }
        #endregion

        /// <summary>
        /// Builds the view model for a profile, creating a new profile when null is passed. The
        /// order of the assignments below matters because several setters read Profile and the bend
        /// setup.
        /// </summary>
        public DraftingViewModel(Profile profile)
        {
            if (profile == null)
                profile = ProfileService.Default.Create();
            InputVisible = Visibility.Hidden;
            MenuVisible = Visibility.Hidden;
            // Profile must be assigned before SelectedDraftingMode, because that setter reads
            // Profile.Sequence.
            Profile = profile;
            Profile.PropertyChanged += Profile_PropertyChanged;
            // Unknown is set while DraftingModel is still null, so the setter returns before the
            // switch that would throw for this mode.
            SelectedDraftingMode = DraftingMode.Unknown;
            SelectedDrawingTool = DrawingTool.Line;
            ErrorVisibility = Visibility.Collapsed;
            ErrorMessageHeader = "";
            ErrorMessage = "";
            AutomaticZoom = true;
            // If the profile has no material data, this is a null-to-null assignment, so the
            // setter returns early.
            SelectedMaterial = profile.MaterialData;
            this.RaisePropertyChanged<double>(() => InputText);
            this.RaisePropertyChanged<Profile>(() => Profile);
            // The drawing menu visibility is driven by messages; ToolSelected sends one to hide
            // it.
            Messenger.Default.Register<DrawingMenuVisibleMessage>(this, ChangeDrawingMenuVisibility);
            // A stored user radius wins. Otherwise the material default is used, and 8.0 when the
            // profile has no material data. Either path passes through the ToolRadius minimum
            // check.
            if (Profile.BendSetup.UserDefinedToolRadius > 0)
                ToolRadius = Profile.BendSetup.UserDefinedToolRadius;
            else
                ToolRadius = (Profile.MaterialData != null ? Profile.MaterialData.MaterialBendInfo.ToolRadius : 8.0);
            // No viewport is attached yet, so the limit starts at 150 without a collision check;
            // OnEnterView recomputes it.
            MaxBendAngle = 150.0;
            // Assigned to the field, so the ClampingOpenEnd setter's range check and write-back
            // are skipped.
            _clampOpenEnd = Profile.BendSetup.ClampingOpenEnd;

            brush1 = new SolidColorBrush(Color.FromRgb(240, 58, 118));
            brush2 = new SolidColorBrush(Color.FromRgb(79, 182, 247));
            UpdateBrush();
            // Maps the two profile flags to the tri-state field without going through the
            // IsStickTogether setter, which would touch the still-null model.
            if (Profile.IsStickTogether)
                if (Profile.ChangeInsideOut)
                    _isStickTogether = null;
                else
                    _isStickTogether = true;
            else
                _isStickTogether = false;

        }

        /// <summary>
        /// When the view is entered, the viewport is given the profile's material and the bend
        /// angle limit is recomputed for the current tool radius.
        /// </summary>
        public override void OnEnterView()
        {
            base.OnEnterView();
            if (SimulationModel != null)
            {
                SimulationModel.Material = Profile.MaterialData;
                MaxBendAngle = SimulationModel.BendCollisionDetection(_toolRadius); // limit blocking
            }
        }

        private void ChangeDrawingMenuVisibility(DrawingMenuVisibleMessage message)
        {
            IsDrawingMenuVisible = message.IsVisible;
        }

        /// <summary>
        /// Replaces the current profile with a new one and resets the editor: menus closed, 3D view
        /// swapped for 2D, material, stick-together, radius, clamping and undo history reset, and
        /// Draw mode entered.
        /// </summary>
        private void NewProfile()
        {
            IsProfileMenuVisible = false;
            ShowAdvancedSettings = false;
            // The old drawing is processed by the model before the profile is replaced.
            DraftingModel?.OnLeaveDrawing();
            if (IsView3D)
            {
                IsView3D = false;
                IsView2D = true;
            }

            Profile = ProfileService.Default.Create();
            SelectedMaterial = Profile.MaterialData;
            IsStickTogether = false;
            // The new profile takes its material's default radius.
            ToolRadius = Profile.MaterialData.MaterialBendInfo.ToolRadius;

            // Unlike ToolRadius, which assigns the collision result directly, the limit is capped
            // at 150 here.
            double max1 = SimulationModel.BendCollisionDetection(ToolRadius);
            MaxBendAngle = Math.Min(150, max1);
            // Goes through the setter, which range-checks the value and writes it back into the
            // new profile's bend setup.
            ClampingOpenEnd = Profile.BendSetup.ClampingOpenEnd;

            // Undo history belongs to the old profile, so it is cleared before the model loads the
            // new sequence.
            DraftingModel?.ClearUndoRedoStack();
            DraftingModel?.GetProfileFromSequence();
            SelectedDraftingMode = DraftingMode.Draw;
            UpdateBrush();
        }

        /// <summary>
        /// Continues editing a clone of the current profile after the model has run its
        /// leave-drawing step.
        /// </summary>
        private void CopyProfile()
        {
            IsProfileMenuVisible = false;
            DraftingModel?.OnLeaveDrawing();
            Profile = ProfileService.Default.Clone(Profile);
        }

        /// <summary>
        /// Renders the drawing into a 2500 by 2500 bitmap and passes it with the profile to the PDF
        /// service.
        /// </summary>
        private void PdfExport()
        {
            // Only ColorSide 0 or 1 gets an outline highlight. The call with -1 afterwards turns
            // the highlight off again for the on-screen view.
            if (Profile.ColorSide == 0 || Profile.ColorSide == 1)
                DraftingModel.HighlightOutline(Profile.ColorSide);
            var bmp = DraftingModel.RenderToBitmap(new System.Drawing.Size(2500, 2500));
            DraftingModel.HighlightOutline(-1);
            PdfService.Default.CreatePdf(bmp, Profile);
            IsProfileMenuVisible = false;
        }

        /// <summary>
        /// Imports a DXF or DWG file through a preview dialog and makes the imported profile the
        /// current one.
        /// </summary>
        private void DxfImport()
        {
            IsProfileMenuVisible = false;
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "DXF files (*.dxf)|*.dxf" + "|" + "DWG files (*.dwg)|*.dwg" + "|" + "All files (*.*)|*.*"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                ImportDxfDialogView view = new ImportDxfDialogView();
                // The dialog view model draws into the view's design control, so the view is
                // created first.
                ImportDxfDialogViewModel vm = new ImportDxfDialogViewModel(openFileDialog.FileName)
                {
                    Design = view.Design1
                };
                Window dlg = DialogService.CreateDialog("Import DXF/DWG", view, vm, DialogButtonsType.Cancel);
                var result = dlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // The profile service switches to the imported profile with the source file's
                    // folder before SetProfile loads it into this view model. The model then
                    // reloads, fits and redraws.
                    ProfileService.Default.SwitchToImportedProfile(vm.Profile, System.IO.Path.GetDirectoryName(openFileDialog.FileName));
                    SetProfile(vm.Profile);
                    DraftingModel?.ClearUndoRedoStack();
                    DraftingModel?.GetProfileFromSequence();
                    DraftingModel?.ZoomFit();
                    DraftingModel?.Invalidate();
                }
            }
        }

        /// <summary>
        /// Toggles the profile menu.
        /// </summary>
        private void ShowProfileMenu()
        {
            if (IsProfileMenuVisible)
                IsProfileMenuVisible = false;
            else
                IsProfileMenuVisible = true;
        }

        /// <summary>
        /// Edits per-profile material settings in a dialog. The view model is disposed when the
        /// dialog closes, whatever the result.
        /// </summary>
        private void ShowMaterialDialog()
        {
            using (ProfileMaterialSettingsViewModel vm = new ProfileMaterialSettingsViewModel(Profile))
            {
                ProfileMaterialSettingsDialog view = new ProfileMaterialSettingsDialog();
                Window dlg = DialogService.CreateSettingsDialog("Profile material settings", view, vm, DialogButtonsType.OkCancel);
                var result = dlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // On OK, either the settings from the dialog are stored, or null is stored
                    // when the dialog asked for deletion.
                    Profile.BendSetup.ProfileMaterialSettings = vm.DeleteProfileMaterialSettings ? null : vm.ProfileMaterialSettings;
                }
            }
        }

        /// <summary>
        /// Saves the profile and switches the main window to the list of all profiles, if its
        /// DataContext is a MainViewModel.
        /// </summary>
        private void OpenProfile()
        {
            LeaveDrafting();
            ((MainViewModel)App.Current.MainWindow?.DataContext)?.ShowAllProfilesView();
        }

        /// <summary>
        /// Finishes editing and saves. Select mode is entered and the drawing processed before the
        /// profile is written to the current reference's folder.
        /// </summary>
        public void LeaveDrafting()
        {
            SelectedDraftingMode = DraftingMode.Select;
            DraftingModel?.OnLeaveDrawing();
            ProfileService.Default.Save(Profile, ProfileService.Default.CurrentProfileReference.Path.FullName);
        }

        /// <summary>
        /// Opens the simulation view for the current profile. LastViewModel points back here, and
        /// the view is installed through a CurrentViewMessage before it is initialised.
        /// </summary>
        private void SimulateProfile()
        {
            DraftingModel?.OnLeaveDrawing();
            SimulationViewModel viewmodel = new SimulationViewModel(Profile);
            viewmodel.LastViewModel = this;
            SimulationView view = App.GetViewByType<SimulationView>(viewmodel) as SimulationView;
            view.DataContext = viewmodel;
            viewmodel.SimulationModel = view.Model1;
            Messenger.Default.Send(new CurrentViewMessage(view));
            view?.InitView();
        }

        private void Profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void UndoDrafting()
        {
            DraftingModel.Undo();
        }

        private void RedoDrafting()
        {
            DraftingModel.Redo();
        }

        private void CopyEdge()
        {
            DraftingModel.CopyEdge();
        }

        private void Cancel()
        {
            DraftingModel?.Cancel();
        }

        /// <summary>
        /// The message reaches ChangeDrawingMenuVisibility on this instance as well, so the drawing
        /// menu closes.
        /// </summary>
        private void ToolSelected()
        {
            Messenger.Default.Send(new DrawingMenuVisibleMessage(false));
        }

        /// <summary>
        /// Does not clamp; the bound next and previous commands rely on NextStepEnable and
        /// PrevStepEnable to stay between 0 and MaxStep.
        /// </summary>
        private void NextStep()
        {
            SimuOrderNumber++;
        }

        private void PrevStep()
        {
            SimuOrderNumber--;
        }

        private void Resolve()
        {
        }

        /// <summary>
        /// Loads another profile into the editor, for example after an import, and recomputes the
        /// radius, bend limit, clamping, width state and colours from it.
        /// </summary>
        public void SetProfile(Profile profile)
        {
            // Assigning the fields skips the ToolRadius and ClampingOpenEnd setters, so no range
            // dialog appears and nothing is written back to the incoming profile. The radius falls
            // back to the material default, then 8.0.
            _toolRadius = profile.BendSetup.UserDefinedToolRadius > 0
                ? profile.BendSetup.UserDefinedToolRadius
                : (profile.MaterialData != null ? profile.MaterialData.MaterialBendInfo.ToolRadius : 8.0);
            // This is computed from the new radius before Profile is replaced.
            MaxBendAngle = SimulationModel.BendCollisionDetection(_toolRadius);
            _clampOpenEnd = profile.BendSetup.ClampingOpenEnd;
            Profile = profile;
            ProfileWidthOffset = 0;
            DoChangeProfileWidth = false;
            ChangeProfileWidthVisibility = Visibility.Collapsed;
            DrawingMessage = "";
            this.RaisePropertyChanged(nameof(Profile));
            this.RaisePropertyChanged(nameof(ProfileWidth));
            // Runs last, after Profile has been replaced, so the material setter's radius rules
            // work on the new profile.
            SelectedMaterial = profile.MaterialData;
            UpdateBrush();
        }

        /// <summary>
        /// ColorSide 0 gives brush1 on top and brush2 below, 1 swaps them, and any other value uses
        /// brush2 on both sides so no side stands out.
        /// </summary>
        private void UpdateBrush()
        {
            if (Profile.ColorSide == 0)
            {
                UpperSide = brush1;
                LowerSide = brush2;
            }
            else if (Profile.ColorSide == 1)
            {
                UpperSide = brush2;
                LowerSide = brush1;
            }
            else
            {
                UpperSide = brush2;
                LowerSide = brush2;
            }
        }

        /// <summary>
        /// SelectUpper stores ColorSide 0 and SelectLower stores 1; both refresh the side brushes
        /// right away.
        /// </summary>
        private void SelectUpper()
        {
            Profile.ColorSide = 0;
            UpdateBrush();
        }

        private void SelectLower()
        {
            Profile.ColorSide = 1;
            UpdateBrush();
        }

        /// <summary>
        /// Brings an already running viewer process to the front by restoring its first main
        /// window, or starts the viewer executable with its fixed argument when none is running.
        /// </summary>
        private void OpenForstner()
        {
            Process[] processes = Process.GetProcessesByName("VNCViewer");
            if (processes.Length != 0)
            {
                IntPtr handle = processes[0].MainWindowHandle;
                ShowWindow(handle, SW_RESTORE);
                SetForegroundWindow(handle);
            }
            else
            {
                Process.Start("C:\\Program Files\\uvnc bvba\\UltraVNC\\vncviewer.exe", "192.168.0.10");
            }
        }

        /// <summary>
        /// Marks a menu button as hovered when the pointer lies strictly inside its 50 by 50 box.
        /// For example, with InputX 100 and InputY 200, the point (120, 230) selects Edit but (100,
        /// 230) does not, because the edge is excluded.
        /// </summary>
        public void UpdateMenuState(System.Drawing.Point mousePos)
        {
            EditMenuSelected = mousePos.X > InputX && mousePos.X < InputX + 50 && mousePos.Y > InputY && mousePos.Y < InputY + 50;
            ConicityMenuSelected = mousePos.X > InputX2 && mousePos.X < InputX2 + 50 && mousePos.Y > InputY2 && mousePos.Y < InputY2 + 50;
            SettingsMenuSelected = mousePos.X > InputX3 && mousePos.X < InputX3 + 50 && mousePos.Y > InputY3 && mousePos.Y < InputY3 + 50;
        }

        /// <summary>
        /// Hides the menu and marks Edit as chosen before opening the model's inline editor.
        /// OnMenuConicity opens the same editor with the Conicity flag set instead.
        /// </summary>
        private void OnMenuEdit()
        {
            MenuVisible = Visibility.Hidden;
            EditMenuSelected = true;
            DraftingModel?.ShowInlineEdit();
        }

        private void OnMenuConicity()
        {
            MenuVisible = Visibility.Hidden;
            ConicityMenuSelected = true;
            DraftingModel?.ShowInlineEdit();
        }

        private void OnMenuSetting()
        {
            MenuVisible = Visibility.Hidden;
            SettingsMenuSelected = true;
            DraftingModel?.ShowEntitySettings();
        }

        /// <summary>
        /// Rotates the drawing in 10 degree steps; DrawMinus goes the other way.
        /// </summary>
        private void DrawPlus()
        {
            DraftingModel?.RotateDrawing(10);
        }

        private void DrawMinus()
        {
            DraftingModel?.RotateDrawing(-10);
        }

        private void Erase()
        {
            DraftingModel?.Erase();
        }

        private void Measure()
        {
            DraftingModel?.Measure();
        }

        private void BendOrder()
        {
            DraftingModel?.BendOrder();
        }

        /// <summary>
        /// Works out how many pieces fit on the raw sheet and the leftover width, and shows them as
        /// text in the display unit.
        /// </summary>
        private void BendCutResolve()
        {
            if (ProfileWidth > 0)
            {
                // The uint cast truncates. For example, a raw width of 1250 and a profile width of
                // 300 give 4 pieces.
                uint pieces = (uint)(Profile.BendSetup.RawSheetWidth / Profile.ProfileWidth);
                if (Profile.NumberOfPieces == 0)
                {
                    Profile.NumberOfPieces = pieces;
                }
                // The rest uses the profile's stored piece count, which is set to the fitted count
                // only when it was 0. With 3 pieces stored, the example gives 1250 - 900 = 350,
                // shown as "350.00 mm (4)".
                double rest = Profile.BendSetup.RawSheetWidth - Profile.NumberOfPieces * Profile.ProfileWidth;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    BendCutInfo = string.Format("{0:0.000} \" ({1})", App.ToInch(rest), pieces);
                else
                    BendCutInfo = string.Format("{0:0.00} mm ({1})", rest, pieces);
            }
            else
            {
                BendCutInfo = "";
            }
        }

        /// <summary>
        /// Always clears the current highlight, and highlights the selected sequence step again
        /// only on tab 1.
        /// </summary>
        private void ShowSelectedEntity()
        {
            DraftingModel?.UnselectEntity();
            if (_selectedTab == 1 && _selectedSequenceStep != null)
            {
                DraftingModel?.SelectEntity(_selectedSequenceStep.ID);
                DraftingModel?.Invalidate();
            }
        }

        /// <summary>
        /// Appends a manual bend numbered one past the current count; for example, with two steps
        /// present it becomes number 3.
        /// </summary>
        private void AddManualBend()
        {
            CommandStep step = new CommandStep(CommandStepType.Bend, "MANUAL_STEP", 0, 0, 0);
            step.Number = Profile.BendSetup.ManualCommandSteps.Count + 1;
            Profile?.BendSetup?.ManualCommandSteps.Add(step);
        }

        private void AddManualMove()
        {
            CommandStep step = new CommandStep(CommandStepType.Move, "MANUAL_STEP", 0, 0, 0);
            step.Number = Profile.BendSetup.ManualCommandSteps.Count + 1;
            // Manual moves start with a value of 20, while manual bends and presses keep the 0
            // passed to the constructor.
            step.Value = 20;
            Profile?.BendSetup?.ManualCommandSteps.Add(step);
        }

        private void AddManualPress()
        {
            CommandStep step = new CommandStep(CommandStepType.ManualPress, "MANUAL_STEP", 0, 0, 0);
            step.Number = Profile.BendSetup.ManualCommandSteps.Count + 1;
            Profile?.BendSetup?.ManualCommandSteps.Add(step);
        }

        /// <summary>
        /// With no step selected the whole manual list is cleared. Otherwise only the selected step
        /// is removed and the selection is reset.
        /// </summary>
        private void ClearManualSteps()
        {
            if (SelectedCommandStep == null)
            {
                Profile?.BendSetup?.ManualCommandSteps.Clear();
            }
            else
            {
                Profile.BendSetup.ManualCommandSteps.Remove(SelectedCommandStep);
                SelectedCommandStep = null;
            }
        }

        /// <summary>
        /// Applies the second-step choice of the current bow. Hems never keep a second step, a bow
        /// without one gets order 0, and the model then rebuilds the bend order.
        /// </summary>
        private void AddSecondStep()
        {
            if (CurrentSimulationBow != null)
            {
                if (CurrentSimulationBow.IsHem)
                    CurrentSimulationBow.EnableSecondStep = false;
                if (!CurrentSimulationBow.EnableSecondStep)
                    CurrentSimulationBow.Order2 = 0;
                DraftingModel.ChangeBendorder();
            }
        }

        /// <summary>
        /// Each command property creates a new RelayCommand on every read, so the setters above
        /// raise notifications for the commands whose bindings need refreshing.
        /// </summary>
        public RelayCommand NewProfileCommand => new RelayCommand(NewProfile);

        public RelayCommand CopyProfileCommand => new RelayCommand(CopyProfile);

        public RelayCommand DxfImportCommand => new RelayCommand(DxfImport);

        public RelayCommand PdfExportCommand => new RelayCommand(PdfExport);

        public RelayCommand OpenProfileCommand => new RelayCommand(OpenProfile);

        public RelayCommand ShowProfileMenuCommand => new RelayCommand(ShowProfileMenu);

        public RelayCommand ShowMaterialDialogCommand => new RelayCommand(ShowMaterialDialog);

        public RelayCommand SimulateCurrentProfileCommand => new RelayCommand(SimulateProfile);

        public RelayCommand UndoCommand => new RelayCommand(UndoDrafting);

        public RelayCommand RedoCommand => new RelayCommand(RedoDrafting);

        public RelayCommand CopyEdgeCommand => new RelayCommand(CopyEdge);

        public RelayCommand CancelCommand => new RelayCommand(Cancel);

        public RelayCommand ToolSelectedCommand => new RelayCommand(ToolSelected);

        public RelayCommand NextStepCommand => new RelayCommand(NextStep);

        public RelayCommand PrevStepCommand => new RelayCommand(PrevStep);

        public RelayCommand ResolveCommand => new RelayCommand(Resolve);

        public RelayCommand SelectUpperCommand => new RelayCommand(SelectUpper);

        public RelayCommand SelectLowerCommand => new RelayCommand(SelectLower);

        public RelayCommand OpenForstnerCommand => new RelayCommand(OpenForstner);

        public RelayCommand MenuEditCommand => new RelayCommand(OnMenuEdit);

        public RelayCommand MenuConicityCommand => new RelayCommand(OnMenuConicity);

        public RelayCommand MenuSettingCommand => new RelayCommand(OnMenuSetting);

        public RelayCommand DrawPlusCommand => new RelayCommand(DrawPlus);

        public RelayCommand DrawMinusCommand => new RelayCommand(DrawMinus);

        public RelayCommand EraseCommand => new RelayCommand(Erase);

        public RelayCommand MeasureCommand => new RelayCommand(Measure);

        public RelayCommand BendorderCommand => new RelayCommand(BendOrder);

        public RelayCommand BendCutResolveCommand => new RelayCommand(BendCutResolve);

        public RelayCommand AddManualBendCommand => new RelayCommand(AddManualBend);

        public RelayCommand AddManualMoveCommand => new RelayCommand(AddManualMove);

        public RelayCommand AddManualPressCommand => new RelayCommand(AddManualPress);

        public RelayCommand ClearManualStepsCommand => new RelayCommand(ClearManualSteps);

        public RelayCommand AddSecondStepCommand => new RelayCommand(AddSecondStep);

        public RelayCommand NextVariantCommand => new RelayCommand(NextVariant);

        public RelayCommand PrevVariantCommand => new RelayCommand(PrevVariant);

        /// <summary>
        /// Error text shown for the current state. HotErrorMessageBend and DrawingMessage follow
        /// the same pattern, and SetProfile clears DrawingMessage.
        /// </summary>
        public string HotErrorMessage
        {
            get => _hotErrorMessage;
            set
            {
                if (string.Equals(_hotErrorMessage, value, StringComparison.Ordinal))
                    return;

                var oldValue = HotErrorMessage;
                _hotErrorMessage = value;
                RaisePropertyChanged(nameof(HotErrorMessage), oldValue, HotErrorMessage);
            }
        }

        public string HotErrorMessageBend
        {
            get => _hotErrorMessageBend;
            set
            {
                if (string.Equals(_hotErrorMessageBend, value, StringComparison.Ordinal))
                    return;

                var oldValue = HotErrorMessageBend;
                _hotErrorMessageBend = value;
                RaisePropertyChanged(nameof(HotErrorMessageBend), oldValue, HotErrorMessageBend);
            }
        }

        public string DrawingMessage
        {
            get => _drawingMessage;
            set
            {
                if (string.Equals(_drawingMessage, value, StringComparison.Ordinal))
                    return;

                var oldValue = DrawingMessage;
                _drawingMessage = value;
                RaisePropertyChanged(nameof(DrawingMessage), oldValue, DrawingMessage);
            }
        }

        public RelayCommand UpdateCommand => new RelayCommand(Update);

        /// <summary>
        /// The model's leave-drawing step runs before its debug stop.
        /// </summary>
        private void Update() //temporarily for debugging
        {
            DraftingModel.OnLeaveDrawing();
            DraftingModel.DebugStop();
        }

        /// <summary>
        /// Moves to the next variant and wraps to the first. For example, with 3 variants and
        /// current "2", the index becomes 3 and wraps to 0. A non-numeric current variant parses as
        /// 0, so the index becomes 1.
        /// </summary>
        private void NextVariant()
        {
            int current = 0;
            // TryParse leaves 0 on failure, which the increment then turns into 1.
            int.TryParse(Profile.CurrentVariant, out current);
            current++;
            if (current >= Profile.Variants.Count)
            {
                current = 0;
            }
            // After activation, the model reloads the variant's sequence and redraws, and
            // ProfileLength is raised because the variant can change it.
            Profile.ActivateVariant(current);
            DraftingModel?.GetProfileFromSequence();
            DraftingModel?.Invalidate();
            this.RaisePropertyChanged(nameof(ProfileLength));
        }

        /// <summary>
        /// Moves to the previous variant and wraps to the last. For example, with 3 variants and
        /// current "0", the index becomes -1 and wraps to 2.
        /// </summary>
        private void PrevVariant()
        {
            int current = 0;
            int.TryParse(Profile.CurrentVariant, out current);
            current--;
            if (current < 0)
            {
                current = Profile.Variants.Count - 1;
            }
            Profile.ActivateVariant(current);
            DraftingModel?.GetProfileFromSequence();
            DraftingModel?.Invalidate();
            this.RaisePropertyChanged(nameof(ProfileLength));
        }
    }

}
