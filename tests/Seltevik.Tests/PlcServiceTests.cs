/*
 * These tests run the PlcService of PLC.Instance against Device.Default, whose values are read and
 * written by path, such as "global.Command". The constructor calls StartPlc, which clears the
 * device and creates and initializes the PLC. Dispose disposes the instance, so every test begins
 * with a newly connected service. Writing device paths drives the service's events and properties,
 * and calls on the service show up as device values. Some results are checked right after the
 * write, others are polled with WaitFor.
 */
using PlcDevice;
using Seltevik.Core;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Controller;
using static Seltevik.Tests.TestSetup;

namespace Seltevik.Tests;

// PLC.Instance is one for the process: tests that use it run one after the other, each on a new service
[CollectionDefinition("PLC")]
public class PlcCollection
{
}

[Collection("PLC")]
public class PlcServiceTests : IDisposable
{
    /// <summary>
    /// The expression body reads Instance.Service on each access, so after a restart it returns
    /// whatever service the instance holds then.
    /// </summary>
    private static PlcService Service => PLC.PLC.Instance.Service;

    public PlcServiceTests()
    {
        StartPlc();
    }

    public void Dispose()
    {
        PLC.PLC.Instance.Dispose();
    }

    [Fact]
    public void StartAndStop()
    {
        Assert.True(Service.IsConnected);
        Assert.True(Service.CommandController.IsRunning);

        // The class's Dispose runs again after this test, so disposing twice in a row must not
        // throw.
        PLC.PLC.Instance.Dispose();

        Assert.False(Service.IsConnected);
        Assert.False(Service.CommandController.IsRunning);
    }

    [Fact]
    public void SendCommandReachesGlobalCommand()
    {
        Service.CommandController.SendCommand(new CommandTableMove(400));

        CommandData data = null;
        // The assignment inside the lambda keeps the last value read. The ?. check covers a read
        // that returns null before the command has been written.
        Assert.True(WaitFor(() => (data = Device.Default.Read<CommandData>("global.Command"))?.NewCommand.ID == CommandID.table_move));
        Assert.Equal(400, data.NewCommand.rParam[0]);
    }

    [Fact]
    public void ExecuteCommandWaitsForTheDevice()
    {
        // The 5000 ms call must return true once the device has handled the command.
        Assert.True(Service.CommandController.ExecuteCommand(new CommandClampingMove(125, 70), 5000));

        Device.Default.Responding = false;
        // With Responding off, no answer comes back, and ExecuteCommand returns false after its
        // 500 ms wait.
        Assert.False(Service.CommandController.ExecuteCommand(new CommandClampingMove(125, 70), 500));
    }

    [Fact]
    public void DownloadProgramWritesEnabledCommands()
    {
        var disabled = new CommandTableMove(200) { Enabled = false };
        // Of the four entries only the table and clamping moves may be written. The comment and
        // the disabled move are skipped, which gives count 2.
        var commands = new List<Command> { new CommandComment("start"), new CommandTableMove(400), disabled, new CommandClampingMove(125, 70) };

        Service.CommandController.DownloadProgram(commands);

        var program = Device.Default.Read<ProcessProgram>("global.Process.CurrentProgram");
        Assert.Equal(2, program.count);
        Assert.Equal(CommandID.table_move, program.Commands[0].ID);
        Assert.Equal(CommandID.clamping_move, program.Commands[1].ID);
        // GetProgramSteps applies the same rule and also counts 2.
        Assert.Equal(2, Service.CommandController.GetProgramSteps(commands));
    }

    [Fact]
    public void DownloadedProgramWaitsForTheUserActionRunsToItsEndAndAStopEndsIt()
    {
        var states = new List<ProcessStatusData>();
        // The events can arrive on another thread, so every access to these lists is locked.
        Service.CommandController.ProcessingStateChanged += (s, e) => { lock (states) states.Add(e.StateData); };
        var actions = new List<short>();
        Service.CommandController.UserAction += (s, e) => { lock (actions) actions.Add(e.PlcCommand.iParam[0]); };
        var commands = new List<Command> { new CommandTableMove(400), new CommandHMIUserAction(3) };

        Service.CommandController.DownloadProgram(commands);

        // The program runs until the user-action command, which raises UserAction carrying its
        // first iParam, 3.
        Assert.True(WaitFor(() => { lock (actions) return actions.Contains(3); }));
        // The short pause checks that the program stays waiting at the user action: still running,
        // with no finished state yet.
        Thread.Sleep(200);
        lock (states)
            Assert.True(states.Last().IsRunning && !states.Any(d => d.IsFinished));
        // CommandFinished(false) answers the waiting user action, which lets the program run to
        // its end.
        Service.CommandController.CommandFinished(false);
        Assert.True(WaitFor(() => { lock (states) return states.Any(d => d.IsFinished); }));
        lock (states)
        {
            // The running states report pc 1 and then 2, one per command in the two-step program,
            // and the final state reports Progress 100.
            Assert.Equal(new short[] { 1, 2 }, states.Where(d => d.IsRunning).Select(d => d.pc));
            Assert.Equal(100, states.Last().Progress);
            // The states are cleared so that the assertions after the stop only see the second
            // run.
            states.Clear();
        }

        Service.CommandController.DownloadProgram(commands);
        // Stopping right after the download must end the program before any step runs, so no
        // running or finished state may appear.
        Service.Machine.StopProcess();

        Assert.True(WaitFor(() => { lock (states) return states.Any(d => d.IsStopped); }));
        lock (states)
            Assert.DoesNotContain(states, d => d.IsRunning || d.IsFinished);
    }

    [Fact]
    public void DevicePositionsReachTheMachineView()
    {
        // The simulation tests' Consumer collects whatever values the machine view receives.
        var view = new SimulationTests.Consumer();
        SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition1, view);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.TorsionMotor, view);

        Device.Default.Write("global.Gripper.StateData", new GripperStateData { CurrentPosition = new double[] { 250, 0, 0 } });
        Device.Default.Write("global.Clamping.StateData", new ClampingStateData { ActualPosition = 90 });
        // The consumer is unregistered before the assertions. The values must therefore have been
        // delivered during the two Write calls.
        SimulationController.Instance.UnregisterCosnumer(view);

        // the view takes the gripper in mm, the clamping as torsion motor angle: twice the clamping angle in radians
        Assert.Equal(new[] { 250, Math.PI }, view.Values.Cast<DoubleValue>().Select(v => v.Value));
    }

    [Fact]
    public void DeviceStatesReachTheirEvents()
    {
        MachineStateChangedEventArgs machineArgs = null;
        int alarmEvents = 0;
        Service.Machine.MachineStateChanged += (s, e) => machineArgs = e;
        Service.AlarmController.AlarmStateChanged += (s, e) => alarmEvents++;

        Device.Default.Write("global.Machine.StateData", new MachineStateData { MachineState = MainMachineState.IDLE, Ready = true });
        Device.Default.Write("global.Alarm.Active", new List<AlarmID> { AlarmID.alarm_gripper_error });

        // No wait is used here, so the state event and the alarm event must be raised during Write
        // itself.
        Assert.Equal(MainMachineState.IDLE, machineArgs.StateData.MachineState);
        Assert.True(Service.Machine.Ready);
        // One write of a one-element alarm list gives exactly one AlarmStateChanged event and one
        // alarm in the set.
        Assert.Equal(1, alarmEvents);
        Assert.Equal(AlarmID.alarm_gripper_error, Assert.Single(Service.AlarmController.AlarmSet).ID);
        Assert.Equal(1, Service.AlarmController.AlarmCount);
    }

    [Fact]
    public void LicenceStaysInForce()
    {
        Assert.False(Service.Machine.IsLicenced);

        Service.Machine.ActivateDemoLicense(90);
        Service.Machine.ActivateProductiveLicense();

        // Neither activation call changes IsLicenced against this device.
        Assert.False(Service.Machine.IsLicenced);
    }

    [Fact]
    public void ServiceReportsItsStateAndKeepsSubscribersOverARestart()
    {
        var states = new List<PlcState>();
        int connected = 0, dataConnected = 0;
        // The handlers are attached before the restart. Receiving the events afterwards shows that
        // subscribers stay attached to the service across Dispose and Initialize.
        Service.ProcessStateChanged += (s, e) => states.Add(e.State);
        Service.Connected += (s, e) => connected++;
        Service.DataConnected += (s, e) => dataConnected++;

        PLC.PLC.Instance.Dispose();
        PLC.PLC.Instance.Initialize();

        // Stopped comes from the Dispose, and Connecting, Connected and Running follow from
        // Initialize. Connected and DataConnected each fire once.
        Assert.Equal(new[] { PlcState.Stopped, PlcState.Connecting, PlcState.Connected, PlcState.Running }, states);
        Assert.Equal(1, connected);
        Assert.Equal(1, dataConnected);
        // The restarted service still executes a command against the device.
        Assert.True(Service.CommandController.ExecuteCommand(new CommandGripperOpen(), 5000));
    }

    [Fact]
    public void HmiSettingsAndAlarmsReachThePlc()
    {
        Service.Machine.SwitchOn = true;
        Service.Machine.GlobalOverride = 50;
        // The upper cheek's enable flag and target angle of 90 are written to
        // global.Bending.UpperManualBend.
        Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, true, 90);
        Service.AlarmController.SetAlarm(AlarmID.alarm_hmi_plc_version_missmatch);
        // Setting the same alarm twice leaves a single entry in AlarmSet.
        Service.AlarmController.SetAlarm(AlarmID.alarm_hmi_plc_version_missmatch);

        Assert.True(Device.Default.Read<bool>("global.Machine.SwitchOn"));
        Assert.Equal(50, Device.Default.Read<double>("global.Machine.GlobalOverride"));
        var manualBend = Device.Default.Read<ManualBendData>("global.Bending.UpperManualBend");
        Assert.True(manualBend.Enable);
        Assert.Equal(90, manualBend.TargetAngle);
        Assert.Single(Service.AlarmController.AlarmSet);
    }

    [Fact]
    public void SwitchToManualNeedsAReadyMachine()
    {
        // Before the device reports IDLE and Ready, the switch is refused and ManualMode stays
        // false.
        Assert.False(Service.Machine.SwitchToManual());
        Assert.False(Service.Machine.ManualMode);

        Device.Default.Write("global.Machine.StateData", new MachineStateData { MachineState = MainMachineState.IDLE, Ready = true });

        // Once the state is written, the switch succeeds and sets global.Machine.ManualMode on the
        // device.
        Assert.True(Service.Machine.SwitchToManual());
        Assert.True(Device.Default.Read<bool>("global.Machine.ManualMode"));
    }
}
