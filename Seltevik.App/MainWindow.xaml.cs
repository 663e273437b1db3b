/*
 * Hosts the main WPF window and turns raw Win32 touch input into WPF touch events.
 * OnSourceInitialized hooks WndProc and registers the window for WM_TOUCH. WndProc passes those
 * messages to HandleTouch, which keeps one TouchDeviceEmulator per touch contact id in _devices
 * and reports down, move and up through it. When the PLC service raises DataConnected, the window
 * checks the PLC version, identifies the machine to the online service and sends PLC and HMI
 * backups. UpdateLanguage picks a UI culture from the machine config and applies it to the
 * localization dictionary, the thread defaults and the on-screen keyboard.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.App.ViewModels;
using Seltevik.App.Views;
using Seltevik.Config;
using Seltevik.Online;
using Seltevik.PLC;

using devDept.Eyeshot.Control.MultiTouch.Interop;

using GalaSoft.MvvmLight.Messaging;

using Serilog;

namespace Seltevik.App
{
    /// <summary>
    /// Interaction logic for the MainWindow class.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Const

        /// <summary>
        /// Win32 message that arrives once the window is registered with RegisterTouchWindow; the
        /// TOUCHEVENTF_* values below are bit flags tested against TOUCHINPUT.dwFlags.
        /// </summary>
        public const int WM_TOUCH = 0x0240;

        public const int TOUCHEVENTF_MOVE = 0x0001;
        public const int TOUCHEVENTF_DOWN = 0x0002;
        public const int TOUCHEVENTF_UP = 0x0004;
        public const int TOUCHEVENTF_INRANGE = 0x0008;
        public const int TOUCHEVENTF_PRIMARY = 0x0010;
        public const int TOUCHEVENTF_NOCOALESCE = 0x0020;
        public const int TOUCHEVENTF_PEN = 0x0040;
        public const int TOUCHEVENTF_PALM = 0x0080;

        #endregion

        #region Import

        [DllImport("user32")]
        public static extern bool RegisterTouchWindow(IntPtr hWnd, TouchWindowFlag flags);

        [DllImport("user32")]
        public static extern bool GetTouchInputInfo(IntPtr hTouchInput, int cInputs, [In, Out] TOUCHINPUT[] pInputs, int cbSize);

        [DllImport("user32")]
        public static extern void CloseTouchInputHandle(IntPtr lParam);

        #endregion

        #region Variables

        private ILogger _logger;

        /// <summary>
        /// Culture parsed from the configured language code; it stays null, or keeps its previous
        /// value, when CultureInfo rejects the code, and UpdateLanguage then falls back to the
        /// thread culture.
        /// </summary>
        private CultureInfo SettingsCultureInfo;

        /// <summary>
        /// Emulated touch devices keyed by Win32 touch contact id; an entry is created on the first
        /// message for an id and removed when its up event is reported.
        /// </summary>
        private readonly Dictionary<int, TouchDeviceEmulator> _devices = new();

        #endregion
        
        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            _logger = Log.ForContext<MainWindow>();
            
            try
            {
                // An invalid language code throws ArgumentException, which is swallowed so startup
                // goes on with the fallback culture; UpdateLanguage parses the code again later.
                SettingsCultureInfo = new CultureInfo(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode);
            }
            catch (ArgumentException)
            {
            }

            // WPF allows AllowsTransparency only together with WindowStyle.None, and both must be
            // set before the window is shown, so the two properties are switched as a pair.
            if(MachineConfigService.Instance.ConfigData.AppConfig.StartBorderlessMaximized)
            {
                AllowsTransparency = true;
                WindowStyle = WindowStyle.None;
            }
            else
            {
                AllowsTransparency = false;
                WindowStyle = WindowStyle.SingleBorderWindow;
            }

            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;

            // The handler runs the version check and the backups whenever the PLC service raises
            // DataConnected.
            PLC.PLC.Instance.Service.DataConnected += Service_DataConnected;
            
            CadService.Default.Initialize();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook needs the HWND to exist, which is why it is added in OnSourceInitialized
            // and not in the constructor.
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            hwndSource.AddHook(WndProc);

            var source = (HwndSource)PresentationSource.FromDependencyObject(this);
            if(source == null)
                throw new Exception("Unable to find the parent element host.");

            // Registering the HWND makes Windows deliver WM_TOUCH messages to it instead of
            // gesture messages.
            RegisterTouchWindow(source.Handle, TouchWindowFlag.WantPalm);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == WM_TOUCH)
            {
                // Other messages leave handled untouched so WPF processes them normally; for
                // WM_TOUCH, handled reflects whether the input could be read.
                handled = HandleTouch(wParam, lParam);
                return new IntPtr(1);
            }
            return IntPtr.Zero;
        }

        private bool HandleTouch(IntPtr wParam, IntPtr lParam)
        {
            bool handled = false;
            // The low word of wParam carries the number of contacts in this message; e.g. wParam
            // 0x00000003 means three TOUCHINPUT entries to read.
            int inputCount = wParam.ToInt32() & 0xFFFF;
            var inputs = new TOUCHINPUT[inputCount];

            if(GetTouchInputInfo(lParam, inputCount, inputs, Marshal.SizeOf(inputs[0])))
            {
                Debug.WriteLine("Touch points {0}", inputCount);

                for(int i = 0; i < inputCount; i++)
                {
                    var input = inputs[i];
                    // TOUCHINPUT coordinates are in hundredths of a physical screen pixel, so they
                    // are scaled by 0.01 before PointFromScreen turns them into window
                    // coordinates; x 150000 becomes screen pixel 1500.
                    var position = PointFromScreen(new Point(input.x * 0.01, input.y * 0.01));

                    if(!_devices.TryGetValue(input.dwID, out var device))
                    {
                        device = new TouchDeviceEmulator(input.dwID);
                        _devices.Add(input.dwID, device);
                    }

                    device.Position = position;

                    // Down is checked first, so an entry with both DOWN and MOVE set is treated as
                    // a down; up and move are honoured only for a device that is already active.
                    if((input.dwFlags & TOUCHEVENTF_DOWN) > 0)
                    {
                        device.SetActiveSource(PresentationSource.FromVisual(this));
                        device.Activate();
                        device.ReportDown();
                    }
                    else if(device.IsActive && (input.dwFlags & TOUCHEVENTF_UP) > 0)
                    {
                        device.ReportUp();
                        device.Deactivate();
                        // Removing the entry lets a later contact with the same id start with a
                        // new device.
                        _devices.Remove(input.dwID);
                    }
                    else if(device.IsActive && (input.dwFlags & TOUCHEVENTF_MOVE) > 0)
                    {
                        device.ReportMove();
                    }
                }

                // The touch input handle is closed only after its data has been read, and only
                // when GetTouchInputInfo succeeded.
                CloseTouchInputHandle(lParam);
                handled = true;
            }

            return handled;
        }

        private void Service_DataConnected(object sender, EventArgs e)
        {
            // Version check and identification run first, then the PLC backup is created and sent,
            // and last the HMI configuration backup tagged with the PLC's serial number.
            CheckVersion();

            // The backup object is disposed as soon as its data has been created and handed to the
            // online service.
            using(var backup = PLC.PLC.Instance.Service.Backup)
            {
                var plcData = backup.CreateBackup();
                OnlineService.Default.SendRequiredMessage(plcData);
            }

            OnlineService.Default.SendRequiredMessage(new HmiBackupData(MachineConfigService.Instance.ConfigData) { Serial = PLC.PLC.Instance.Service.Machine.MachineConfig.Serial });
        }
        
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking boundary feedback as handled stops WPF from shifting the whole window when a
            // touch manipulation runs past its limits.
            e.Handled = true;
        }


        /// <summary>
        /// Runs from the Closing event, which base.OnClosing raises after MainWindowClosingMessage
        /// has been sent; the drafting view is disposed if one exists, then the view model is told.
        /// DataContext is cast directly and must be a MainViewModel.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            (App.GetViewByType<DraftingView>() as DraftingView)?.Dispose();
            ((MainViewModel)this.DataContext).OnClosing();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _logger.Information("MainWindow loaded.");
            // Turning UseSystemLanguage off makes UpdateLanguage prefer the configured language
            // over the thread culture.
            this.WindowState = WindowState.Maximized;
            this.UseSystemLanguage = false;
            this.UpdateLanguage();            
        }

        private void CheckVersion()
        {
            bool versionIsCompatible = false;

            var plcVersion = PLC.PLC.Instance.Service.PLC_VERSION;
            var lastPlcVersion = PLC.PLC.Instance.Service.Machine.MachineConfig.Version;

            try
            {
                // Only the first two dot-separated parts are compared, and a difference logs an
                // error and raises the version alarm; e.g. 2.3.1 against 2.3.7 raises nothing,
                // 2.4.0 against 2.3.7 raises it. A null string or one with fewer than two parts
                // throws, is caught and also raises the alarm.
                var plcV = plcVersion.Split('.');
                var lastPlcV = lastPlcVersion.Split('.');
                if(plcV[0] != lastPlcV[0] || plcV[1] != lastPlcV[1])
                    versionIsCompatible = true;
            }
            catch(Exception)
            {
                versionIsCompatible = true;
            }

            if(versionIsCompatible)
            {
                _logger.Error("PLC version missmatch. PLC Version = {0} - requested version = {1}", lastPlcVersion, plcVersion);
                PLC.PLC.Instance.Service.AlarmController.SetAlarm(PLC.Data.AlarmID.alarm_hmi_plc_version_missmatch);
            }

            var identMsg = new Online.Models.MachineModel();
            identMsg.Serial = PLC.PLC.Instance.Service.Machine.MachineConfig.Serial;
            // Each identity field prefers the value reported by the PLC and falls back to the
            // local machine config when that value is null or empty.
            if(identMsg.Serial == null || identMsg.Serial == "")
                identMsg.Serial = MachineConfigService.Instance.ConfigData.General.SerialNumber;

            identMsg.Customer = PLC.PLC.Instance.Service.Machine.MachineConfig.Customer;
            if(identMsg.Customer == null || identMsg.Customer == "")
                identMsg.Customer = MachineConfigService.Instance.ConfigData.General.Customer;

            identMsg.Variant = PLC.PLC.Instance.Service.Machine.MachineConfig.Variant;
            if(identMsg.Variant == null || identMsg.Variant == "")
                identMsg.Variant = MachineConfigService.Instance.ConfigData.General.MachineVariant;

            identMsg.PlcVersion = PLC.PLC.Instance.Service.Machine.MachineConfig.Version;
            identMsg.PlcBuildDate = PLC.PLC.Instance.Service.Machine.MachineConfig.BuildDate;
            // ProjectCRC is written as uppercase hex with at least four digits, e.g. 48879 becomes
            // 0xBEEF.
            identMsg.SafetyCRC = String.Format("0x{0:X4}", PLC.PLC.Instance.Service.Machine.MachineConfig.ProjectCRC);
            identMsg.HmiVersion = PLC.PLC.Instance.Service.PLC_VERSION;
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            identMsg.SoftwareVersion = version.ToString();
            // 864000000000 ticks is one day and 20000000 ticks two seconds, so Build counts days
            // and Revision two-second steps after the base date; e.g. Build 2 and Revision 30 give
            // two days and one minute past it.
            var buildNr = new DateTime(2000, 1, 1).Add(new TimeSpan(864000000000 * version.Build + 20000000 * version.Revision));
            identMsg.SoftwareVersion += " (" + buildNr.ToString() + ")";
            identMsg.LastLogon = DateTime.Now;
            // Identify runs on every data connection, with LastLogon set to the local time of the
            // call.
            OnlineService.Default.Identify(identMsg);
        }

        public CultureInfo CultureInfo { get; set; }

        public void UpdateLanguage()
        {
            try
            {
                SettingsCultureInfo = new CultureInfo(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode);
            }
            catch (ArgumentException)
            {
            }
                // The configured culture is used only when system language is off and parsing
                // succeeded; otherwise the current thread culture is the starting point.
                var culture = (!this.UseSystemLanguage && SettingsCultureInfo != null) ? SettingsCultureInfo : System.Threading.Thread.CurrentThread.CurrentCulture;

                var dic = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance;
                var available = dic.DefaultProvider.AvailableCultures;

                // The starting culture is matched against the provider's available cultures, first
                // by exact LCID, then by two-letter language, then InvariantCulture; e.g. de-AT
                // with only de-DE available resolves to de-DE.
                this.CultureInfo = available.FirstOrDefault(c => c.LCID == culture.LCID) ??
                    available.FirstOrDefault(c => c.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName) ??
                    CultureInfo.InvariantCulture;

                dic.Culture = this.CultureInfo;
                // Both the process-wide defaults and the current thread's cultures are set, so new
                // threads and the UI thread format and localize alike; the keyboard layout is
                // refreshed last to match.
                CultureInfo.DefaultThreadCurrentCulture = this.CultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = this.CultureInfo;
                System.Threading.Thread.CurrentThread.CurrentCulture = this.CultureInfo;
                System.Threading.Thread.CurrentThread.CurrentUICulture = this.CultureInfo;
                keyboard.UpdateLang();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            try
            {
                // Exceptions from message recipients or the base call are logged and not rethrown.
                Messenger.Default.Send<MainWindowRenderedMessage>(new MainWindowRenderedMessage());

                base.OnContentRendered(e);
            }
            catch(Exception ec)
            {
                _logger.Error(ec.ToString());
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The message goes out before base.OnClosing raises the Closing event, so recipients
            // get it before MainWindow_Closing disposes the drafting view.
            Messenger.Default.Send<MainWindowClosingMessage>(new MainWindowClosingMessage());
            base.OnClosing(e);
        }

        private bool UseSystemLanguage { get; set; }

        public void CloseKeyboard()
        {
            // Nothing happens while the keyboard border is hidden; otherwise the keyboard is
            // closed and keyboard focus cleared.
            if(kbBorder.Visibility == Visibility.Visible)
            {
                this.keyboard.CloseKeyboard();
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Gives HandleTouch access to TouchDevice's protected members: each new method forwards to
        /// the base, and Position is set before every report so GetTouchPoint returns the latest
        /// location.
        /// </summary>
        private class TouchDeviceEmulator : TouchDevice
        {
            public Point Position;

            public TouchDeviceEmulator(int deviceId) : base(deviceId)
            {
            }

            public override TouchPoint GetTouchPoint(IInputElement relativeTo)
            {
                // Position is in window coordinates and is mapped through the root visual into the
                // given element's space; every point gets a 1x1 bounds rect and reports
                // TouchAction.Move, whether the contact went down, moved or went up.
                var point = Position;
                if(relativeTo != null)
                    point = this.ActiveSource.RootVisual.TransformToDescendant((Visual)relativeTo).Transform(Position);

                var rect = new Rect(point, new Size(1d, 1d));
                return new TouchPoint(this, point, rect, TouchAction.Move);
            }

            public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
            {
                // No intermediate points are kept; each WM_TOUCH entry is reported as a single
                // point.
                return new TouchPointCollection();
            }

            public new void SetActiveSource(PresentationSource activeSource)
            {
                base.SetActiveSource(activeSource);
            }

            public new void Activate()
            {
                base.Activate();
            }

            public new void ReportUp()
            {
                base.ReportUp();
            }

            public new void ReportDown()
            {
                base.ReportDown();
            }

            public new void ReportMove()
            {
                base.ReportMove();
            }

            public new void Deactivate()
            {
                base.Deactivate();
            }
        }
    }
}
