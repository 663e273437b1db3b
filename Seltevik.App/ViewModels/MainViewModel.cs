/*
 * Backs the main window. It keeps a date and time display, runs a watchdog loop against the PLC
 * service on its own thread and swaps the displayed view when a CurrentViewMessage arrives. It
 * also toggles the veil, keyboard and safety-warning overlays. The constructor works in order: it
 * sets the clock, starts the watchdog thread and the timer, and registers message handlers. Next
 * it applies the culture, which also subscribes to safety events. Finally it builds the child view
 * models from the current profile, shows the dashboard and initializes the PLC. The static run
 * flag is shared with the watchdog thread; OnClosing or a confirmed shutdown clears it to end the
 * loop. Navigation methods send CurrentViewMessage, and NavigateToCurrentView applies it.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.App.VirtualKeyboard;
using Seltevik.App.Views;
using Seltevik.App.Views.Dialogs;
using Seltevik.Config;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WPFLocalizeExtension.Engine;
namespace Seltevik.App.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
        /// Timer_Tick may set bound properties directly.
        /// </summary>
        readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Send);
        /// <summary>
        /// Static, so every instance and the watchdog thread read the same flag; clearing it stops
        /// any running loop.
        /// </summary>
        private static Boolean run;
        private Thread thread;
        #region Constructors
        public MainViewModel()
        {
            // The date and time are filled in at once, because UpdateClock refreshes them only
            // during second 0 of a minute.
            DateTime currentTime = DateTime.Now;
            CurrentDate = currentTime.ToShortDateString();
            CurrentTime = currentTime.ToShortTimeString();

            run = true;
            // The new thread is a foreground thread, since IsBackground is left false. The process
            // therefore keeps running until the loop sees run become false.
            thread = new Thread(Watchdog);
            thread.Priority = ThreadPriority.Highest;
            thread.Start();

            // With a 500 ms interval, a tick normally lands inside second 0 of each minute,
            // sometimes twice. The ordinal check in the setters suppresses the repeated
            // notification.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += Timer_Tick;
            _timer.Start();

            Messenger.Default.Register<CurrentViewMessage>(this, NavigateToCurrentView);
            Messenger.Default.Register<VeilVisibleMessage>(this, ChangeVeilVisibility);
            Messenger.Default.Register<DrawingMenuVisibleMessage>(this, ChangeDrawingMenuVisibility);
            Messenger.Default.Register<LoginCompleteMessage>(this, LoginComplete);

            // Besides setting the culture, this subscribes to safety state changes and sets the
            // initial warning state.
            UpdateLanguage();

            // The child view models all receive the profile that
            // ProfileService.Default.CurrentProfile holds at this moment.
            DashboardViewModel = new DashboardViewModel(ProfileService.Default.CurrentProfile);

            ManualModeViewModel = new ManualModeViewModel();

            ProfilesViewModel = new ProfilesViewModel(ProfileService.Default.CurrentProfile);
            AutomaticViewModel = new AutomaticViewModel(ProfileService.Default.CurrentProfile);
            // The view is obtained through App.GetViewByType and cast to AutomaticView. Its Model1
            // is then handed to the view model as the simulation model.
            var view = App.GetViewByType<AutomaticView>(AutomaticViewModel) as AutomaticView;
            AutomaticViewModel.SimulationModel = view.Model1;

            // The dashboard is assigned directly instead of through a CurrentViewMessage. For that
            // reason the flags are set by hand and ViewChanged is not called for this first view.
            CurrentView = App.GetViewByType<DashboardView>(DashboardViewModel);
            IsDashboardView = true;
            IsSettingsView = false;
            // The PLC is initialized last, after the watchdog thread has already started calling
            // the service.
            Seltevik.PLC.PLC.Instance.Initialize();
        }

        void UpdateLanguage()
        {
            System.Globalization.CultureInfo machineCultureInfo = null;
            try
            {
                // An invalid culture name throws a CultureNotFoundException, which derives from
                // ArgumentException. In that case machineCultureInfo stays null and the thread's
                // current culture is used instead.
                machineCultureInfo = new System.Globalization.CultureInfo(MachineConfigService.Instance.ConfigData.AppConfig
                    .LanguageCode);
            }
            catch (ArgumentException)
            {
            }
            var cultureInfo = machineCultureInfo ?? Thread.CurrentThread.CurrentCulture;
            var localizeDictionary = LocalizeDictionary.Instance;
            var availableLanguages = localizeDictionary.DefaultProvider.AvailableCultures;
            // The fallback works in three steps. For example, with "de-AT" configured, an
            // available culture with the same LCID is used if one exists. Otherwise any available
            // culture with the two-letter name "de" is used. If neither exists, InvariantCulture
            // is used.
            var settingsCulture =
                availableLanguages.FirstOrDefault(c => c.LCID == cultureInfo.LCID)
                ?? availableLanguages.FirstOrDefault(c => c.TwoLetterISOLanguageName ==
                                                          cultureInfo.TwoLetterISOLanguageName)
                ?? System.Globalization.CultureInfo.InvariantCulture;
            // The chosen culture goes to the localization dictionary, the defaults for new threads
            // and the current thread, so that formatting and resource lookup agree.
            localizeDictionary.Culture = settingsCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = settingsCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = settingsCulture;
            Thread.CurrentThread.CurrentCulture = settingsCulture;
            Thread.CurrentThread.CurrentUICulture = settingsCulture;

            Seltevik.PLC.PLC.Instance.Service.Safety.SafetyStateChanged += Safety_SafetyStateChanged;
            // The handler is called once by hand, with null arguments, to set WarningVisible
            // before the first event arrives.
            Safety_SafetyStateChanged(null, null);
        }

        private void Safety_SafetyStateChanged(object sender, EventArgs e)
        {
            // The warning stays hidden when the clamping finger reports OK or the configuration
            // disables the finger sensor. It becomes visible only when the sensor is enabled and
            // not OK.
            if (Seltevik.PLC.PLC.Instance.Service.Safety.Clamping_Finger_OK || MachineConfigService.Instance.ConfigData.AppConfig.IsFingerSensor == false)
            {
                WarningVisible = Visibility.Collapsed;
            }
            else
            {
                WarningVisible = Visibility.Visible;
            }
        }
        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Only a result that is a bool true counts as confirmation; a null or false result leaves
        /// the application running. run is cleared before Shutdown so the watchdog loop ends.
        /// </summary>
        private static void ShutdownApp()
        {
            var content = new ExitApplicationDialogView();
            var result = DialogService.ShowDialog(App.GetLocString("caption_ExitApplication"),
                content, null, DialogButtonsType.YesNo);
            if (result is bool confirmed && confirmed)
            {
                run = false;
                Application.Current.Shutdown();
            }
        }

        private void UpdateClock()
        {
            var currentTime = DateTime.Now;
            // The check runs only when the second is 0, so the display changes once a minute.
            if (currentTime.Second == 0)
            {
                CurrentDate = currentTime.ToShortDateString();
                CurrentTime = currentTime.ToShortTimeString();
            }
        }

        #endregion Private Methods

        #region Properties

        private string _currentDate;

        public string CurrentDate
        {
            get { return _currentDate; }
            set
            {
                if (string.Equals(_currentDate, value, StringComparison.Ordinal))
                    return;
                var oldValue = CurrentDate;
                _currentDate = value;
                RaisePropertyChanged(nameof(CurrentDate), oldValue, CurrentDate);
            }
        }

        private string _currentTime;

        public string CurrentTime
        {
            get { return _currentTime; }
            set
            {
                if (string.Equals(_currentTime, value, StringComparison.Ordinal))
                    return;
                var oldValue = CurrentTime;
                _currentTime = value;
                RaisePropertyChanged(nameof(CurrentTime), oldValue, CurrentTime);
            }
        }

        private IView _currentView;

        public IView CurrentView
        {
            get { return _currentView; }
            set
            {
                // Equals on views compares references unless the view type overrides it, so
                // assigning the same instance again raises no notification.
                if (Equals(_currentView, value))
                    return;
                var oldValue = CurrentView;
                _currentView = value;
                RaisePropertyChanged(nameof(CurrentView), oldValue, CurrentView);
            }
        }

        private bool _isDashboardView;

        public bool IsDashboardView
        {
            get { return _isDashboardView; }
            set
            {
                if (_isDashboardView == value)
                    return;
                var oldValue = IsDashboardView;
                _isDashboardView = value;
                RaisePropertyChanged(nameof(IsDashboardView), oldValue, IsDashboardView);
            }
        }

        private bool _isSettingsView;

        public bool IsSettingsView
        {
            get { return _isSettingsView; }
            set
            {
                if (_isSettingsView == value)
                    return;
                var oldValue = IsSettingsView;
                _isSettingsView = value;
                RaisePropertyChanged(nameof(IsSettingsView), oldValue, IsSettingsView);
            }
        }

        private Visibility _veilVisibility = Visibility.Collapsed;

        public Visibility VeilVisibility
        {
            get { return _veilVisibility; }
            set
            {
                if (_veilVisibility == value)
                    return;
                var oldValue = VeilVisibility;
                _veilVisibility = value;
                RaisePropertyChanged(nameof(VeilVisibility), oldValue, VeilVisibility);
            }
        }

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

        private Visibility _drawingMenuVisibility = Visibility.Collapsed;

        public Visibility DrawingMenuVisibility
        {
            get { return _drawingMenuVisibility; }
            set
            {
                if (_drawingMenuVisibility == value)
                    return;
                var oldValue = DrawingMenuVisibility;
                _drawingMenuVisibility = value;
                RaisePropertyChanged(nameof(DrawingMenuVisibility), oldValue, DrawingMenuVisibility);
            }
        }

        private Visibility _warningVisible = Visibility.Collapsed;

        public Visibility WarningVisible
        {
            get { return _warningVisible; }
            set
            {
                if (_warningVisible == value)
                    return;
                var oldValue = WarningVisible;
                _warningVisible = value;
                RaisePropertyChanged(nameof(WarningVisible), oldValue, WarningVisible);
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

        private System.Windows.Point _drawingMenuCenterPoint;
        public System.Windows.Point DrawingMenuCenterPoint
        {
            get { return _drawingMenuCenterPoint; }
            set
            {
                // Point.Equals compares X and Y, so moving to the same coordinates raises no
                // notification.
                if (System.Windows.Point.Equals(_drawingMenuCenterPoint, value))
                    return;
                var oldValue = DrawingMenuCenterPoint;
                _drawingMenuCenterPoint = value;
                RaisePropertyChanged(nameof(DrawingMenuCenterPoint), oldValue, DrawingMenuCenterPoint);
            }
        }
        public RelayCommand ShutdownAppCommand
        {
            get { return new RelayCommand(ShutdownApp); }
        }

        private System.Windows.Controls.TextBox _inputElement;

        public System.Windows.Controls.TextBox InputElement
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


        private DashboardViewModel dashboardViewModel;

        public DashboardViewModel DashboardViewModel
        {
            get { return dashboardViewModel; }
            set
            {
                if (Equals(dashboardViewModel, value))
                    return;

                var oldValue = DashboardViewModel;
                dashboardViewModel = value;
                RaisePropertyChanged(nameof(DashboardViewModel), oldValue, DashboardViewModel);
            }
        }

        private ManualModeViewModel manualModeViewModel;

        public ManualModeViewModel ManualModeViewModel
        {
            get { return manualModeViewModel; }
            set
            {
                if (Equals(manualModeViewModel, value))
                    return;

                var oldValue = ManualModeViewModel;
                manualModeViewModel = value;
                RaisePropertyChanged(nameof(ManualModeViewModel), oldValue, ManualModeViewModel);
            }
        }

        private DraftingViewModel draftingViewModel;
        public DraftingViewModel DraftingViewModel
        {
            get { return draftingViewModel; }
            set
            {
                if (Equals(draftingViewModel, value))
                    return;

                var oldValue = DraftingViewModel;
                draftingViewModel = value;
                RaisePropertyChanged(nameof(DraftingViewModel), oldValue, DraftingViewModel);
            }
        }

        private ProfilesViewModel profilesViewModel;
        public ProfilesViewModel ProfilesViewModel
        {
            get { return profilesViewModel; }
            set
            {
                if (Equals(profilesViewModel, value))
                    return;

                var oldValue = ProfilesViewModel;
                profilesViewModel = value;
                RaisePropertyChanged(nameof(ProfilesViewModel), oldValue, ProfilesViewModel);
            }
        }

        private AutomaticViewModel automaticViewModel;

        public AutomaticViewModel AutomaticViewModel
        {
            get { return automaticViewModel; }
            set
            {
                if (Equals(automaticViewModel, value))
                    return;

                var oldValue = AutomaticViewModel;
                automaticViewModel = value;
                RaisePropertyChanged(nameof(AutomaticViewModel), oldValue, AutomaticViewModel);
            }
        }

        #endregion Properties

        /// <summary>
        /// The loop exits only after its current Sleep finishes, so it stops up to about 500 ms
        /// later.
        /// </summary>
        public void OnClosing()
        {
            run = false;
        }

        /// <summary>
        /// Runs on the thread started in the constructor. It calls the service's Watchdog roughly
        /// every 500 ms plus the call's own duration, for as long as run is true.
        /// </summary>
        public void Watchdog()
        {
            while (run)
            {
                Seltevik.PLC.PLC.Instance.Service.Watchdog();
                Thread.Sleep(500);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateClock();
        }

        /// <summary>
        /// The message must carry a non-null view, because GetType and ViewChanged are called on
        /// it.
        /// </summary>
        private void NavigateToCurrentView(CurrentViewMessage message)
        {
            CurrentView = message.CurrentView;
            // The flags compare exact runtime types, so a view derived from DashboardView or
            // SettingsView sets neither flag.
            IsDashboardView = CurrentView.GetType() == typeof(DashboardView);
            IsSettingsView = CurrentView.GetType() == typeof(SettingsView);
            CurrentView.ViewChanged();
        }

        private void ChangeVeilVisibility(VeilVisibleMessage message)
        {
            VeilVisibility = message.IsVeilVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ChangeDrawingMenuVisibility(DrawingMenuVisibleMessage message)
        {
        }

        private void LoginComplete(LoginCompleteMessage message)
        {
            // Acts only while the settings view is shown. It builds a new SettingsViewModel from
            // Profile and navigates to a fresh settings view through the usual message path.
            if (IsSettingsView)
            {
                var viewModel = new SettingsViewModel(Profile);
                var view = App.GetViewByType<SettingsView>(viewModel);
                Messenger.Default.Send(new CurrentViewMessage(view));
            }
        }
        public void ShowKeyboard(ShowKeyboardMessage message)
        {
            // Keyboard requests are ignored while the main window is not the active window.
            if (Application.Current.MainWindow.IsActive == false)
                return;
            InputElement = message.TextBox;
            KeyboardVisibility = message.IsKeyboardVisible ? Visibility.Visible : Visibility.Collapsed;
            KeyboardType = message.Type;
        }

        public void ShowAutomaticView()
        {
            // A new AutomaticViewModel is built on every call instead of reusing the
            // AutomaticViewModel property.
            var viewModel = new AutomaticViewModel(Profile);
            var view = App.GetViewByType<AutomaticView>(viewModel) as AutomaticView;
            viewModel.SimulationModel = view.Model1;
            Messenger.Default.Send(new CurrentViewMessage(view));
            // Messenger.Send delivers synchronously, so by the time OnEnterView runs,
            // NavigateToCurrentView has already made this view current.
            viewModel.OnEnterView();
        }

        public void ShowAllProfilesView()
        {
            // The method looks for the ProfilesViewModel held by the main window's MainViewModel.
            // If there is no main window, no data context or no such model, it creates a new one
            // from Profile. Otherwise it reuses the existing one and calls ApplyFilter to refresh
            // it.
            var viewModel = ((MainViewModel)Application.Current.MainWindow?.DataContext)?.ProfilesViewModel;

            if (viewModel == null)
                viewModel = new ProfilesViewModel(Profile);
            else
                viewModel.ApplyFilter(); 
            var view = App.GetViewByType<ProfilesView>(viewModel);
            Messenger.Default.Send(new CurrentViewMessage(view));
        }
    }
}
