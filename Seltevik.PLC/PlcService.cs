/*
 * Owns the PLC connection and the controllers of all machine modules. The constructor creates a
 * new shared connection and then every controller; their PlcObjects bind to that connection and
 * register their watches. Connect opens the connection, starts a fresh CommandController and moves
 * State from Connecting through Connected to Running. Disconnect stops the command controller,
 * closes the connection and sets State to Stopped.
 */
using PlcDevice;
using Seltevik.Core;
using Seltevik.PLC.Beckhoff;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.PLC.DataService;
using Seltevik.PLC.Properties;
using Serilog;

namespace Seltevik.PLC;

/// <summary>
/// Connection to the PLC with the controllers of the machine modules
/// </summary>
public class PlcService : StateModelBase<PlcState>
{
    private readonly ILogger logger = Log.ForContext<PlcService>();

    public event EventHandler Connected;
    public event EventHandler Disconnected;
    public event EventHandler DataConnected;

    // connection the PlcObjects of this service read, write and watch through
    internal static DeviceConnection Connection { get; private set; }

    private readonly PlcObject<uint> _watchdog;

    public PlcService() : base("PlcService")
    {
        // This must come before the controllers: each PlcObject takes PlcService.Connection in its
        // constructor, so controllers made earlier would bind to an older connection or to null.
        Connection = new DeviceConnection();

        Machine = new MachineController();
        Safety = new SafetyController();
        Clamping = new ClampingController();
        Gripper = new GripperController();
        Bending = new BendingController();
        Table = new TableController();
        Tuning = new TuningController();
        SetupMode = new SetupModeController();
        Cutting = new BeckhoffCuttingController();
        Diagnostic = new DiagnosticController();
        AlarmController = new AlarmController();
        _watchdog = new PlcObject<uint>("global.HMI.Watchdog");
        State = PlcState.Init;
    }

    public Settings Settings => Settings.Default;

    public bool IsConnected => Connection.IsConnected;

    public bool IsReadOnly => Settings.ReadOnly;

    public string PLC_VERSION => GlobalConfig.PLC_VERSION;

    public MachineController Machine { get; }
    public SafetyController Safety { get; }
    public ClampingController Clamping { get; }
    public GripperController Gripper { get; }
    public BendingController Bending { get; }
    public ITableController Table { get; }
    public ITuningController Tuning { get; }
    public ISetupModeController SetupMode { get; }
    public BeckhoffCuttingController Cutting { get; }
    public DiagnosticController Diagnostic { get; }
    public AlarmController AlarmController { get; }
    public CommandController CommandController { get; private set; }

    public PlcBackup Backup => new PlcBackup();

    /// <summary>
    /// Connects to the PLC and starts the command controller
    /// </summary>
    public void Connect()
    {
        State = PlcState.Connecting;
        // On failure State goes to Disconnected, no event is raised and no CommandController is
        // created, so after a first failed attempt CommandController stays null.
        if (!Connection.Connect(Settings.AmsNetId))
        {
            logger.Error("No connection to PLC {0}", Settings.AmsNetId);
            State = PlcState.Disconnected;
            return;
        }
        logger.Information("Connected to PLC {0}", Settings.AmsNetId);
        State = PlcState.Connected;
        Connected?.Invoke(this, EventArgs.Empty);

        // The command controller is created only once the connection is up; each successful
        // Connect replaces it with a new one.
        CommandController = new CommandController();
        CommandController.Start();
        State = PlcState.Running;
        DataConnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Stops the command controller and closes the connection
    /// </summary>
    public void Disconnect()
    {
        // The null check covers a Connect that failed or never ran.
        CommandController?.Stop();
        Connection.Disconnect();
        logger.Information("Disconnected from PLC");
        State = PlcState.Stopped;
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells the PLC that the HMI is alive
    /// </summary>
    public void Watchdog()
    {
        // Each call raises the held counter by one and writes it; the value is never read back
        // from the PLC.
        _watchdog.Data++;
        _watchdog.Write();
    }
}
