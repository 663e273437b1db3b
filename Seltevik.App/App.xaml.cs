/*
 * Runs a WPF machine-control application from launch to exit. The constructor sets up Serilog
 * logging and the global exception handlers, then loads data, machine configuration, material and
 * clamping data, picks the display and its scale factor, and prunes old temporary and log files.
 * At startup a login window is shown when the configuration requires it, and its Finished event
 * starts loading; otherwise loading starts directly. Loading shows a splash whose view model runs
 * queued actions: one per view type, each creating a view into a shared cache, then the online
 * connection, then main-window creation. When the splash finishes, the main window is shown and
 * GetViewByType serves the cached views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Seltevik.App.Core;
using Seltevik.App.Core.DataCollection;
using Seltevik.App.Drafting;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.App.ViewModels;
using Seltevik.App.Views;
using Seltevik.App.WebAPI;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.Online;
using Seltevik.Simulation.Util;
using devDept.Geometry;
using GalaSoft.MvvmLight.Messaging;
using Serilog;
using Serilog.Events;
using WPFLocalizeExtension.Engine;
using Screen = System.Windows.Forms.Screen;

namespace Seltevik.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Set once in the constructor to the millimetre-to-inch factor (1/25.4); ToInch multiplies
        /// by it and ToMM divides by it.
        /// </summary>
        private static double inchFactor;
        private ILogger logger;

        private MainWindow MainApplicationWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Created in StartLoading and filled with one instance per IView type by PreLoadView;
        /// GetViewByType searches only this list.
        /// </summary>
        private static List<UserControl> CachedViews
        {
            get;
            set;
        }

        /// <summary>
        /// Used as a queue: StartLoading fills it and queues one PreLoadView action per entry, and
        /// each action removes the first entry, so the list is empty once every view is cached.
        /// </summary>
        public static List<Type> ViewTypes
        {
            get;
            set;
        }

        private MainViewModel MainViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true only by SetDpiUnaware.
        /// </summary>
        public static bool IsDpiUnaware
        {
            get;
            set;
        }

        public static Screen ActiveScreen
        {
            get;
            set;
        }

        /// <summary>
        /// WPF-to-device scale of ActiveScreen, for example 1.5 at 144 DPI; window bounds divide
        /// pixel coordinates by it, so a 2880 px wide working area gives Width 1920. It stays 1
        /// until GetActiveScreenDpi runs.
        /// </summary>
        public static double ActiveScreenDpi
        {
            get;
            set;
        } = 1d;

        private LoginWindow LoginWindow
        {
            get;
            set;
        }

        private StartupWindow Splash
        {
            get;
            set;
        }

        public App()
        {
            // The file sink rolls daily under .\log, caps each file at 1 GiB and keeps 14 files;
            // shared lets a second running instance write to the same file. MinimumLevel.Debug
            // means Verbose events are dropped despite the sink levels.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(LogEventLevel.Verbose, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(".\\log\\log_.log",
                    LogEventLevel.Verbose,
                    "[{Timestamp:HH:mm:ss.fff}][{Level:u3}][{SourceContext}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824L,
                    shared: true,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 14)
                .Enrich.FromLogContext()
                .MinimumLevel.Debug()
                .CreateLogger();

            logger = Log.ForContext<App>();
            logger.Information("SelteVik app started");

            // Installed before the loads below, so an unhandled failure in them reaches
            // LogUnhandledException.
            SetupExceptionHandling();

            DataService.Default.Initialize();
            MachineConfigService.Instance.LoadConfigurationFiles("machine.config");
            // Caps gripper finger strength at 30 when the configuration limits it, otherwise 100.
            MaterialBendInfo.MaxFingerStrength = MachineConfigService.Instance.ConfigData.Gripper.LimitGripperStrength ? 30 : 100;
            MaterialService.Default.LoadMaterial();

            // Runs before GetActiveScreenDpi creates its temporary window, so the measured scale
            // reflects the chosen DPI mode.
            if (MachineConfigService.Instance.ConfigData.AppConfig.IgnoreHighDpi)
            {
                SetDpiUnaware();
            }

            ClampingMotor.LoadFromFile();

            // The screen must be chosen first because GetActiveScreenDpi positions its probe
            // window on ActiveScreen.
            ActiveScreen = GetDefaultScreen();
            ActiveScreenDpi = GetActiveScreenDpi();

            // Makes bindings across the app format and parse numbers with the OS culture rather
            // than WPF's en-US default.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name)));
            // With this false, a TextBox keeps showing the typed text even if the bound source
            // changes the value during the update.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;

            Startup += App_OnStartup;
            Seltevik.App.Properties.Settings.Default.PropertyChanged += ApplicationSettingChanged;
            // The window that counts is whichever one is Application.Current.MainWindow;
            // InitMainWindow assigns the main window there.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            // Example: 1 mm gives about 0.03937, so ToInch(25.4) returns 1.
            inchFactor = Utility.GetLinearUnitsConversionFactor(linearUnitsType.Millimeters, linearUnitsType.Inches);

            // Each call removes matching files not written in the last 7 days (14 for the app's
            // own logs).
            DeleteTempFiles("C:\\Temp", "*.csv", 7);
            DeleteTempFiles("C:\\Temp", "*.profilx", 7);
            DeleteTempFiles("C:\\Temp", "*.log", 7);
            DeleteTempFiles(".\\log", "*.log", 14);

            WebService.Default.Initialize();
        }

        /// <summary>
        /// A file is deleted when its LastWriteTime is earlier than now minus olderDays; with
        /// olderDays 7, a file last written 8 days ago is removed. Any exception, such as a missing
        /// directory or a locked file, silently stops the loop and leaves the remaining files.
        /// </summary>
        public static void DeleteTempFiles(string dir, string pattern, int olderDays)
        {
            try
            {
                var directory = new DirectoryInfo(dir);
                foreach (var file in directory.GetFiles(pattern))
                {
                    if (file.LastWriteTime < DateTime.Now.AddDays(-olderDays))
                    {
                        file.Delete();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the primary screen when configured to or when only one screen exists. Otherwise, if
        /// another instance is already running, it picks the other display: by name it takes the
        /// first screen whose name differs, and by index it swaps 0 and 1, with any nonzero index
        /// becoming 0. It falls back to the primary screen when nothing matches; for example, index
        /// 2 with two screens is out of range.
        /// </summary>
        private static Screen GetDefaultScreen()
        {
            Screen screen = null;

            if (MachineConfigService.Instance.ConfigData.AppConfig.UsePrimaryDisplay || Screen.AllScreens.Length == 1)
            {
                screen = Screen.PrimaryScreen;
            }
            else
            {
                var alreadyRunning = IsApplicationAlreadyRunning();
                var displayName = MachineConfigService.Instance.ConfigData.AppConfig.ActiveDisplayName;

                if (!string.IsNullOrEmpty(displayName))
                {
                    if (alreadyRunning)
                    {
                        screen = Screen.AllScreens.FirstOrDefault(p => displayName != p.DeviceName);
                    }
                    else
                    {
                        screen = Screen.AllScreens.FirstOrDefault(p => displayName == p.DeviceName);
                    }
                }
                else
                {
                    var index = MachineConfigService.Instance.ConfigData.AppConfig.ActiveDisplayIndex;
                    if (alreadyRunning)
                    {
                        index = index != 0 ? 0 : 1;
                    }

                    if (index < Screen.AllScreens.Length)
                    {
                        screen = Screen.AllScreens[index];
                    }
                }

                if (screen == null)
                {
                    screen = Screen.PrimaryScreen;
                }
            }

            return screen;
        }

        private static bool IsApplicationAlreadyRunning()
        {
            // The count includes this process, so more than one means another instance with the
            // same process name is running.
            var processName = Process.GetCurrentProcess().ProcessName;
            var processes = Process.GetProcessesByName(processName);
            return processes.Length > 1;
        }

        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(int value);

        // PROCESS_DPI_UNAWARE: Windows scales the whole window instead of WPF
        public static void SetDpiUnaware()
        {
            SetProcessDpiAwareness(0);
            IsDpiUnaware = true;
        }

        private static double GetDpi()
        {
            var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            var dpiProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            var dpiX = (dpiXProperty?.GetValue(null, null) as int?) ?? 1;
            var dpi = (dpiProperty?.GetValue(null, null) as int?) ?? 1;

            return Math.Max(dpiX, dpi);
        }

        /// <summary>
        /// Class handlers apply to every TextBox in the app; they are registered before
        /// base.OnStartup raises Startup, so the login window's text boxes are covered too.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(TextBox_GotFocus));
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.LostKeyboardFocusEvent, new RoutedEventHandler(TextBox_LostFocus));
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The machine is switched off before the PLC connection is disposed, and the data
            // service is disposed last.
            WebService.Default.Dispose();
            OnlineService.Default?.Shutdown();
            PLC.PLC.Instance.Service.Machine.SwitchOn = false;
            PLC.PLC.Instance.Dispose();
            DataService.Default.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Read-only and unbound text boxes get no keyboard. The bound property is found by
        /// reflection on the DataItem's type using the binding path as a property name, so only a
        /// double property gives the numeric pad; a nested path such as "A.B" finds no property and
        /// gives the alphanumeric keyboard.
        /// </summary>
        private static void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || textBox.IsReadOnly)
            {
                return;
            }

            var binding = textBox.GetBindingExpression(TextBox.TextProperty);
            if (binding == null)
            {
                return;
            }

            var propertyType = binding.DataItem?.GetType().GetProperty(binding.ParentBinding.Path.Path)?.PropertyType;
            var keyboardType = propertyType == typeof(double)
                ? VirtualKeyboard.VirtualKeyboardType.NumPad
                : VirtualKeyboard.VirtualKeyboardType.AlphaNumeric;

            // Swallows any exception from message recipients so focus handling is not interrupted.
            try
            {
                Messenger.Default.Send(new ShowKeyboardMessage(true, keyboardType, textBox));
            }
            catch
            {
            }
        }

        /// <summary>
        /// When focus moves to another element, the main window's keyboard is closed, and the focus
        /// scope's logical focus is cleared so the text box does not regain focus. The hide message
        /// is sent in every case, including for read-only boxes.
        /// </summary>
        private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !textBox.IsReadOnly)
            {
                var focusArgs = e as KeyboardFocusChangedEventArgs;
                var mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    if (focusArgs != null && focusArgs.NewFocus != null)
                    {
                        mainWindow.CloseKeyboard();
                    }
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(textBox), null);
                }
            }

            Messenger.Default.Send(new ShowKeyboardMessage(false, false));
        }

        /// <summary>
        /// Creates a temporary window placed over the active screen's working area and reads the
        /// horizontal device transform M11 (1.0 at 96 DPI, 1.5 at 144). The window is disposed at
        /// once, and the result stays 1 if no composition target exists.
        /// </summary>
        private static double GetActiveScreenDpi()
        {
            var parameters = new HwndSourceParameters("TempWindow");
            parameters.SetPosition(ActiveScreen.WorkingArea.Left, ActiveScreen.WorkingArea.Top);
            parameters.SetSize(ActiveScreen.WorkingArea.Width, ActiveScreen.WorkingArea.Height);

            double dpi = 1d;
            using (var source = new HwndSource(parameters))
            {
                if (source.CompositionTarget != null)
                {
                    dpi = source.CompositionTarget.TransformToDevice.M11;
                }
            }

            return dpi;
        }

        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            if (MachineConfigService.Instance.ConfigData.AppConfig.RequireLogin)
            {
                LoginWindow = new LoginWindow
                {
                    Left = ActiveScreen.WorkingArea.Left / ActiveScreenDpi,
                    Top = ActiveScreen.WorkingArea.Top / ActiveScreenDpi,
                    Width = ActiveScreen.WorkingArea.Width / ActiveScreenDpi,
                    Height = ActiveScreen.WorkingArea.Height / ActiveScreenDpi
                };

                var viewModel = new LoginViewModel();
                viewModel.Finished += LoginFinishedAsync;
                LoginWindow.ViewModel = viewModel;
                LoginWindow.DataContext = viewModel;
                LoginWindow.Show();
            }
            else
            {
                await StartLoading();
            }
        }

        /// <summary>
        /// The login window is hidden, not closed, during loading. It was the first window created,
        /// so WPF made it Application.Current.MainWindow, and closing it then would end the app
        /// under OnMainWindowClose.
        /// </summary>
        private async void LoginFinishedAsync(object sender, EventArgs e)
        {
            LoginWindow.Hide();
            await StartLoading();
            LoginWindow.Close();
        }

        /// <summary>
        /// InitPlc and BackupPLC_bootdata run synchronously before the splash appears; the backup
        /// reads the PLC folder setting, so it follows InitPlc. The queue holds one PreLoadView per
        /// view type, then ConnectOnlineService, then InitMainWindow, so five view types give seven
        /// actions.
        /// </summary>
        private async Task StartLoading()
        {
            Splash = new StartupWindow
            {
                Left = ActiveScreen.WorkingArea.Left / ActiveScreenDpi,
                Top = ActiveScreen.WorkingArea.Top / ActiveScreenDpi,
                Width = ActiveScreen.WorkingArea.Width / ActiveScreenDpi,
                Height = ActiveScreen.WorkingArea.Height / ActiveScreenDpi
            };

            var viewModel = new StartupViewModel();
            viewModel.Finished += Splash_LoadingFinished;
            Splash.ViewModel = viewModel;
            Splash.DataContext = viewModel;

            InitPlc();

            var assembly = Assembly.GetExecutingAssembly();
            ViewTypes = PreLoadingHelper.GetTypesWithInterface<IView>(assembly).ToList();
            for (int i = 0; i < ViewTypes.Count; i++)
            {
                Splash.ViewModel.StartupActions.Add(PreLoadView);
            }

            CachedViews = new List<UserControl>();
            Splash.ViewModel.StartupActions.Add(ConnectOnlineService);
            Splash.ViewModel.StartupActions.Add(InitMainWindow);

            BackupPLC_bootdata();

            Splash.Show();
            Splash.Activate();

            await viewModel.ExecuteStartup();
        }

        /// <summary>
        /// Takes the first remaining type, creates it with its parameterless constructor and caches
        /// it; the argument is ignored, and a call with an empty list does nothing.
        /// </summary>
        private static void PreLoadView(object o)
        {
            if (ViewTypes.Count > 0)
            {
                var viewType = ViewTypes[0];
                ViewTypes.RemoveAt(0);
                var view = (UserControl)Activator.CreateInstance(viewType);
                CachedViews.Add(view);
            }
        }

        private static void PreLoadViews(object o)
        {
            var assembly = Assembly.GetExecutingAssembly();
            CachedViews = PreLoadingHelper.GetTypesWithInterface<IView>(assembly)
                .Select(view => (UserControl)Activator.CreateInstance(view))
                .ToList();
        }

        /// <summary>
        /// Matches the exact type only. A given view model replaces the DataContext of the single
        /// shared cached instance, so every caller gets the same view object. Returns null when the
        /// type is not cached.
        /// </summary>
        public static IView GetViewByType<T>(IViewModel viewModel = null)
        {
            var view = CachedViews.FirstOrDefault(v => v.GetType() == typeof(T));
            if (view != null && viewModel != null)
            {
                view.DataContext = viewModel;
            }
            return (IView)view;
        }

        /// <summary>
        /// Reuses the main view model's drafting view model with the new profile, or creates one
        /// when no main window or drafting view model exists yet. It then links that view model
        /// with the view's simulation and drafting models and with the static DraftingFunction
        /// before updating the view.
        /// </summary>
        public static IView InitDraftingView(Core.Profile profile)
        {
            var viewModel = ((MainViewModel)Application.Current.MainWindow?.DataContext)?.DraftingViewModel;
            if (viewModel == null)
            {
                viewModel = new DraftingViewModel(profile);
            }
            else
            {
                viewModel.SetProfile(profile);
            }

            var view = GetViewByType<DraftingView>(viewModel);
            var draftingView = (DraftingView)view;
            draftingView.ViewModel = viewModel;
            draftingView.ViewModel.SimulationModel = draftingView.Model1;
            draftingView.ViewModel.DraftingModel = draftingView.ViewportLayout;
            draftingView.ViewModel.DraftingModel.ViewModel = draftingView.ViewModel;
            Drafting.DraftingFunction.Model = draftingView.ViewportLayout;
            Drafting.DraftingFunction.ViewModel = draftingView.ViewModel;
            draftingView.Update();
            viewModel.OnEnterView();

            return view;
        }

        /// <summary>
        /// Process.Kill skips OnExit, so the machine is switched off and the PLC disposed here
        /// first. The hidden cmd waits about 2 s (choice /T 2 /D Y) before starting this
        /// executable. That gives the old process time to end; otherwise GetDefaultScreen in the
        /// new instance would see it running and choose the other display.
        /// </summary>
        public static void RestartApp()
        {
            PLC.PLC.Instance.Service.Machine.SwitchOn = false;
            PLC.PLC.Instance.Dispose();

            var startInfo = new ProcessStartInfo
            {
                Arguments = "/C choice /C Y /N /D Y /T 2 & START \"\" \"" + Process.GetCurrentProcess().MainModule.FileName + "\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            };
            Process.Start(startInfo);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// A failure is logged and loading continues without a created PLC.
        /// </summary>
        private void InitPlc()
        {
            try
            {
                PLC.PLC.Instance.Create(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode);
            }
            catch (Exception e)
            {
                logger.Error("Excpetion in InitPLC", e);
            }
        }

        /// <summary>
        /// Only creates and registers the window; Splash_LoadingFinished shows it.
        /// TextBox_LostFocus also reads it through Application.Current.MainWindow.
        /// </summary>
        private void InitMainWindow(object o)
        {
            MainViewModel = new MainViewModel();
            MainApplicationWindow = new MainWindow
            {
                DataContext = MainViewModel,
                Left = ActiveScreen.WorkingArea.Left / ActiveScreenDpi,
                Top = ActiveScreen.WorkingArea.Top / ActiveScreenDpi,
                Width = ActiveScreen.WorkingArea.Width / ActiveScreenDpi,
                Height = ActiveScreen.WorkingArea.Height / ActiveScreenDpi
            };
            Application.Current.MainWindow = MainApplicationWindow;
        }

        /// <summary>
        /// Errors are ignored, so startup continues without the online service.
        /// </summary>
        private void ConnectOnlineService(object o)
        {
            try
            {
                OnlineService.Default.SystemID = SystemID.GetID();
                OnlineService.Default.Initialize();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every settings property change is written to disk immediately.
        /// </summary>
        private static void ApplicationSettingChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            Seltevik.App.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// MainViewModel is registered for keyboard messages only here, so messages sent earlier
        /// from login or splash text boxes do not reach it; false excludes derived message types.
        /// </summary>
        private void Splash_LoadingFinished(object sender, EventArgs e)
        {
            Splash.Close();
            Messenger.Default.Register<ShowKeyboardMessage>(MainViewModel, MainViewModel.ShowKeyboard, false);
            MainApplicationWindow.Show();
        }

        public static ImageSource ImageFromResource(string name)
        {
            // A name such as "icon.png" resolves to Images/icon.png inside the Seltevik.Resources
            // assembly.
            var uri = new Uri("pack://application:,,,/Seltevik.Resources;component/Images/" + name, UriKind.RelativeOrAbsolute);
            return BitmapFrame.Create(uri);
        }

        public static string GetLocString(string key)
        {
            // Also sets the calling thread's culture to the localization culture, which affects
            // later formatting on that thread.
            Thread.CurrentThread.CurrentCulture = LocalizeDictionary.CurrentCulture;
            return (string)LocalizeDictionary.Instance.GetLocalizedObject("Seltevik.Localization", "Strings", key, Thread.CurrentThread.CurrentCulture);
        }

        public static double ToInch(double mm)
        {
            // Rounds to 3 decimals: 10 mm gives 0.394. ToMM rounds to 2 decimals: 1 inch gives
            // 25.4.
            return Math.Round(mm * inchFactor, 3);
        }

        public static double ToMM(double inch)
        {
            return Math.Round(inch / inchFactor, 2);
        }

        public static double ConvertAngle(double angle)
        {
            // Returns 180 minus the angle, negated for negative input: 30 gives 150, -30 gives
            // -150, 0 gives 180, and 90 stays 90.
            if (angle < 0d)
            {
                return -180d - angle;
            }
            return 180d - angle;
        }

        private void BackupPLC_bootdata()
        {
            // Uses Port_851.bootdata if present, otherwise the -old file, otherwise nothing. At
            // most one backup is made per day because the name is the year with two-digit month
            // and day, and an existing file with that name stops the copy.
            var backupFolder = PathSettings.BackupPath;
            var plcFolder = PLC.PLC.Instance.Service.Settings.PLcFolder;

            var bootDataFile = Path.Combine(plcFolder, "Port_851.bootdata");
            if (!File.Exists(bootDataFile))
            {
                bootDataFile = Path.Combine(plcFolder, "Port_851.bootdata-old");
            }
            if (!File.Exists(bootDataFile))
            {
                return;
            }

            var now = DateTime.Now;
            var backupFile = Path.Combine(backupFolder, string.Format("{0}_{1:00}_{2:00}.bootdata", now.Year, now.Month, now.Day));
            if (File.Exists(backupFile))
            {
                return;
            }

            try
            {
                File.Copy(bootDataFile, backupFile);
                CheckBackupFiles(backupFolder);
            }
            catch (Exception)
            {
                logger.Error("Exception in BackupPLC_bootdata");
            }
        }

        /// <summary>
        /// Names are zero-padded dates, so sorting full paths descending puts the newest first.
        /// Everything after the first 30 is deleted; 32 files lose the 2 oldest.
        /// </summary>
        private void CheckBackupFiles(string folder)
        {
            var files = Directory.GetFiles(folder, "*.bootdata").OrderByDescending(o => o).ToList();
            if (files.Count > 30)
            {
                for (int i = 30; i < files.Count; i++)
                {
                    File.Delete(files[i]);
                }
            }
        }

        /// <summary>
        /// Dispatcher and task exceptions are marked handled or observed, but all three handlers
        /// log the exception, show a message and restart the app.
        /// </summary>
        private void SetupExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");

            DispatcherUnhandledException += (s, e) =>
            {
                LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
                e.Handled = true;
            };

            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
                e.SetObserved();
            };
        }

        private void LogUnhandledException(Exception e, string source)
        {
            // The message box blocks until acknowledged, and RestartApp then ends this process.
            logger?.Error("Unhandled Application Error: {0}\n{1} ", e.Message, e.StackTrace.ToString());
            MessageBox.Show("Unhandled exception:\n" + e.Message + "\nApp will be restarted!");
            RestartApp();
        }
    }
}
