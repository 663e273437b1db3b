// Stand-in for the PLC device: a connection to it over which symbols are read, written and watched.
// A watch gets the symbol's current value when it is added or the connection opens, and each value written after.
using Newtonsoft.Json.Linq;

namespace PlcDevice;

public class DeviceConnection
{
    private readonly Dictionary<string, List<Action<JToken>>> _watches = new Dictionary<string, List<Action<JToken>>>();
    private readonly object _lo = new object();

    public bool IsConnected { get; private set; }

    public bool Connect(string netId)
    {
        IsConnected = true;
        Device.Default.Attach(this);
        foreach (var symbol in _watches.Keys.ToArray())
            NotifyCurrent(symbol);
        return true;
    }

    public void Disconnect()
    {
        IsConnected = false;
        Device.Default.Detach(this);
    }

    public JToken Read(string symbol)
    {
        return Device.Default.Read(symbol);
    }

    public void Write(string symbol, JToken value)
    {
        Device.Default.Write(symbol, value);
    }

    public void AddWatch(string symbol, Action<JToken> handler)
    {
        lock (_lo)
        {
            if (!_watches.TryGetValue(symbol, out var handlers))
                _watches[symbol] = handlers = new List<Action<JToken>>();
            handlers.Add(handler);
        }
        if (IsConnected)
        {
            var value = Device.Default.Read(symbol);
            if (value != null)
                handler(value);
        }
    }

    internal void Notify(string symbol, JToken value)
    {
        Action<JToken>[] handlers;
        lock (_lo)
        {
            if (!_watches.TryGetValue(symbol, out var list))
                return;
            handlers = list.ToArray();
        }
        foreach (var handler in handlers)
            handler(value.DeepClone());
    }

    private void NotifyCurrent(string symbol)
    {
        var value = Device.Default.Read(symbol);
        if (value != null)
            Notify(symbol, value);
    }
}
