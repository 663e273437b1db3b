// Stand-in for the PLC device (the machine's controller): an in-memory symbol store that notifies the
// watchers of a symbol on write, takes the command added to global.Command and reports it finished on
// MAIN.st<Module>Command, and runs the program downloaded to global.Process.CurrentProgram: it reports it
// running on global.Process.StateData, steps the program counter and progress through its commands and reports
// it finished. An hmi_table or hmi_user_action command is written to global.HMICommand with Execute set, and the
// run waits at it until the operator program answers (Execute false); global.Process.Stop ends the run.
// It grants no licence: activation is refused and IsLicenced stays false.
using Newtonsoft.Json.Linq;

namespace PlcDevice;

public class Device
{
    public static Device Default { get; } = new Device();

    private readonly Dictionary<string, JToken> _symbols = new Dictionary<string, JToken>();
    private readonly List<DeviceConnection> _connections = new List<DeviceConnection>();
    private readonly object _lo = new object();
    private int _commandCount;
    private int _run;
    private volatile bool _stop;

    /// <summary>
    /// False: commands are taken but never reported finished.
    /// </summary>
    public bool Responding { get; set; } = true;

    // time the device takes to execute a command
    private const int ExecutionTime = 20;

    // time from the download of a program to its start (the operator's start at the machine)
    private const int StartTime = 500;

    public JToken Read(string symbol)
    {
        lock (_lo)
            return _symbols.TryGetValue(symbol, out var value) ? value.DeepClone() : null;
    }

    public T Read<T>(string symbol)
    {
        var value = Read(symbol);
        return value == null ? default : value.ToObject<T>();
    }

    public void Write(string symbol, object value)
    {
        Write(symbol, JToken.FromObject(value));
    }

    public void Write(string symbol, JToken value)
    {
        DeviceConnection[] connections;
        lock (_lo)
        {
            _symbols[symbol] = value.DeepClone();
            connections = _connections.ToArray();
        }
        foreach (var connection in connections)
            connection.Notify(symbol, value);

        if (symbol == "global.Command")
            TakeCommand((JObject)value);
        else if (symbol == "global.Machine.License")
            RefuseLicence((JObject)value);
        else if (symbol == "global.Process.CurrentProgram")
            RunProgram((JObject)value.DeepClone());
        else if (symbol == "global.Process.Stop" && (bool)value)
            _stop = true;
    }

    /// <summary>
    /// Forgets all symbols and restores the defaults.
    /// </summary>
    public void Clear()
    {
        lock (_lo)
        {
            _symbols.Clear();
            _commandCount = 0;
            _run++;
        }
        Responding = true;
    }

    internal void Attach(DeviceConnection connection)
    {
        lock (_lo)
            _connections.Add(connection);
    }

    internal void Detach(DeviceConnection connection)
    {
        lock (_lo)
            _connections.Remove(connection);
    }

    private void TakeCommand(JObject data)
    {
        if (!(bool)data["bAddCommand"] || (bool)data["bCommandAdded"])
            return;

        var command = (JObject)data["NewCommand"].DeepClone();
        data["bCommandAdded"] = true;
        data["iCommandCount"] = Interlocked.Increment(ref _commandCount);
        Write("global.Command", data);

        if (Responding)
            Task.Delay(ExecutionTime).ContinueWith(t => FinishCommand(command));
    }

    private void FinishCommand(JObject command)
    {
        command["Busy"] = false;
        command["Error"] = false;
        Interlocked.Decrement(ref _commandCount);
        Write("MAIN.st" + ModuleOf((int)command["ID"]) + "Command", command);
    }

    private static string ModuleOf(int id)
    {
        if (id >= 100 && id < 200) return "Clamping";
        if (id >= 200 && id < 300) return "Gripper";
        if (id >= 300 && id < 400) return "Bending";
        if (id >= 500 && id < 550) return "Table";
        if (id >= 550 && id < 600) return "Fence";
        if (id >= 700 && id < 800) return "Cutter";
        return "Process";
    }

    // runs the downloaded program: a stop ends it reported stopped, a new download or Clear ends it unreported
    private void RunProgram(JObject program)
    {
        int count = (int)program["count"];
        int run = Interlocked.Increment(ref _run);
        _stop = false;
        Task.Run(async () =>
        {
            await Task.Delay(StartTime);
            for (int pc = 1; pc <= count && run == _run; pc++)
            {
                bool stop = _stop;
                int progress = 100 * (pc - 1) / count;
                WriteProcessState(!stop, false, stop, pc, progress);
                if (stop)
                    return;
                var command = (JObject)program["Commands"][pc - 1];
                if ((int)command["ID"] is 601 or 602) // hmi_table, hmi_user_action: waits for the operator program's answer
                {
                    command["Execute"] = true;
                    Write("global.HMICommand", command);
                    while (run == _run && (bool)Read("global.HMICommand")["Execute"])
                    {
                        if (_stop)
                        {
                            WriteProcessState(false, false, true, pc, progress);
                            return;
                        }
                        await Task.Delay(ExecutionTime);
                    }
                }
                await Task.Delay(ExecutionTime);
            }
            if (run == _run)
                WriteProcessState(false, true, false, count, 100);
        });
    }

    private void WriteProcessState(bool running, bool finished, bool stopped, int pc, int progress)
    {
        var state = Read("global.Process.StateData") as JObject ?? new JObject();
        state["IsRunning"] = running;
        state["IsFinished"] = finished;
        state["IsStopped"] = stopped;
        state["pc"] = pc;
        state["Progress"] = progress;
        Write("global.Process.StateData", state);
    }

    private void RefuseLicence(JObject licence)
    {
        if (!(bool)licence["IsLicenced"] && !(bool)licence["ActivateDemo"] && !(bool)licence["ActivateProductive"])
            return;

        licence["IsLicenced"] = false;
        licence["ActivateDemo"] = false;
        licence["ActivateProductive"] = false;
        Write("global.Machine.License", licence);
    }
}
