using Newtonsoft.Json.Linq;
using PlcDevice;

namespace Seltevik.PLC;

/// <summary>
/// A PLC symbol of type T. Data holds the last value read or notified; Write() writes it to the PLC.
/// With notify set, each change of the symbol in the PLC updates Data and raises ValueChanged.
/// </summary>
public class PlcObject<T> where T : new()
{
    public event EventHandler<PlcObjectChangedEventArgs<T>> ValueChanged;

    private readonly string _symbol;
    private readonly DeviceConnection _connection;

    public T Data { get; set; } = new T();

    public PlcObject(string symbol, bool notify = false)
    {
        _symbol = symbol;
        // Captured once here, so the object must be created after PlcService has set its
        // Connection.
        _connection = PlcService.Connection;
        if (notify)
            _connection.AddWatch(symbol, OnNotification);
    }

    public void Read()
    {
        var value = _connection.Read(_symbol);
        // A null read leaves Data unchanged.
        if (value != null)
            Data = value.ToObject<T>();
    }

    public void Write()
    {
        _connection.Write(_symbol, JToken.FromObject(Data));
    }

    private void OnNotification(JToken value)
    {
        var data = value.ToObject<T>();
        // Data is set before ValueChanged is raised, so handlers see the new value there as well.
        Data = data;
        ValueChanged?.Invoke(this, new PlcObjectChangedEventArgs<T>(data));
    }
}
