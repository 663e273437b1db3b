using Serilog;

namespace Seltevik.PLC;

/// <summary>
/// Access of the program to the machine's PLC
/// </summary>
public class PLC
{
    private readonly ILogger logger = Log.ForContext<PLC>();

    /// <summary>
    /// Create must run before Initialize or Dispose; Service stays null until then.
    /// </summary>
    public static PLC Instance { get; } = new PLC();

    public PlcService Service { get; private set; }

    private PLC()
    {
    }

    /// <summary>
    /// Creates the service and its controllers; a service created before is closed
    /// </summary>
    public void Create(string lang)
    {
        // A connected previous service is disconnected before it is replaced.
        if (Service != null && Service.IsConnected)
            Service.Disconnect();
        logger.Information("Create PLC service ({0})", lang);
        Service = new PlcService();
    }

    public void Initialize()
    {
        Service.Connect();
    }

    public void Dispose()
    {
        Service.Disconnect();
    }
}
