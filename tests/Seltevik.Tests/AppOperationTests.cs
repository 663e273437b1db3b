// Waits for the App build: Profile, ProfileService and BaseViewModel come in with App.xaml.cs (PENDING-APP);
// remove the #if once they are built. Manual material, cut and emboss go through App.ToInch (App : Application) and are not tested here.
#if PENDING_APP
using GalaSoft.MvvmLight.Messaging;
using PlcDevice;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Functions;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;

namespace Seltevik.Tests;

[Collection("PLC")]
public class AppOperationTests : IDisposable
{
    private readonly DeviceConnection _watch = new DeviceConnection();
    private readonly List<CommandID> _sent = new List<CommandID>();

    public AppOperationTests()
    {
        if (MachineConfigService.Instance.ConfigData == null)
            MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(Directory.CreateTempSubdirectory("seltevik-operation").FullName, "machine.config"));
        Device.Default.Clear();
        PLC.PLC.Instance.Create("de");
        PLC.PLC.Instance.Initialize();
        _watch.Connect("");
        _watch.AddWatch("global.Command", value =>
        {
            if ((bool)value["bCommandAdded"])
                lock (_sent)
                    _sent.Add((CommandID)(int)value["NewCommand"]["ID"]);
        });
    }

    public void Dispose()
    {
        _watch.Disconnect();
        Messenger.Default.Unregister(this);
        PLC.PLC.Instance.Dispose();
    }

    private static Material TestMaterial()
    {
        MaterialService.Default.LoadMaterial();
        return MaterialService.Default.MaterialsCollection.First(m => m.Thickness > 0);
    }

    private static void Step(Profile profile, CommandStepType type, double value, double length = 0, double correction = 0)
    {
        var steps = profile.BendSetup.CommandSteps;
        steps.Add(new CommandStep(type, "a", value, length, correction) { Number = steps.Count + 1 });
    }

    // a profile of two bends and a hem, as the drafting creates its steps
    private static Profile RunProfile()
    {
        var profile = new Profile("run") { Material = TestMaterial().ID.ToString(), ProfileWidth = 300, ProfileLength = 1000 };
        profile.BendSetup.IsUseGripper = true;
        Step(profile, CommandStepType.Move, 250);
        Step(profile, CommandStepType.Bend, 90, 250, 2);
        Step(profile, CommandStepType.Move, 120);
        Step(profile, CommandStepType.Bend, -45, 120, 1);
        Step(profile, CommandStepType.Move, 40);
        Step(profile, CommandStepType.Bend, 150, 40);
        Step(profile, CommandStepType.Press, 2, 15);
        return profile;
    }

    private static bool WaitFor(Func<bool> condition) => SpinWait.SpinUntil(condition, 5000);

    private static void PlcReports(ProcessStatusData data) => Device.Default.Write("global.Process.StateData", data);

    [Fact]
    public void RunDownloadsTheProfileProgramAndStopEndsIt()
    {
        var profile = RunProfile();
        ProfileService.Default.CurrentProfile = profile;
        var finished = new List<bool>();
        Messenger.Default.Register<ProcessFinishedMessage>(this, m => finished.Add(m.Success));
        var service = ExecuteProfileService.Default;

        service.Run(true, false, 0);

        Assert.True(service.IsStartup);
        Assert.Same(profile, service.Profile);
        var program = Device.Default.Read<ProcessProgram>("global.Process.CurrentProgram");
        var expected = service.CommandList.Where(c => c.ID != CommandID.comment && c.Enabled).Select(c => c.ID);
        Assert.Equal(expected, program.Commands.Take(program.count).Select(c => c.ID));
        Assert.Equal(7, service.CommandList.Count(c => c.ID == CommandID.comment));
        Assert.Equal(3, service.CommandList.Count(c => c.IsBendStep));
        Assert.Contains(CommandID.clamping_press, program.Commands.Take(program.count).Select(c => c.ID));
        Assert.Equal(CommandID.eop, program.Commands[program.count - 1].ID);

        PlcReports(new ProcessStatusData { IsRunning = true, IsAutomatic = true, pc = 3 });
        Assert.True(service.IsRunning);
        Assert.False(service.IsStartup);

        PLC.PLC.Instance.Service.Machine.StopProcess();
        Assert.True(Device.Default.Read<bool>("global.Process.Stop"));
        PlcReports(new ProcessStatusData { IsStopped = true });

        Assert.False(service.IsRunning);
        Assert.Equal(new[] { false }, finished);
    }

    [Fact]
    public void RunFromAStepSkipsTheStepsBefore()
    {
        var profile = RunProfile();
        ProfileService.Default.CurrentProfile = profile;
        var service = ExecuteProfileService.Default;

        service.Run(false, true, 2);

        Assert.Equal(5, service.CommandList.Count(c => c.ID == CommandID.comment));
        Assert.Equal(2, service.CommandList.Count(c => c.IsBendStep));
        Assert.Equal(service.CommandList.Count(c => c.ID != CommandID.comment), Device.Default.Read<ProcessProgram>("global.Process.CurrentProgram").count);

        // a second start while the first waits for the machine is ignored
        var commands = service.CommandList;
        service.Run(false, true, 0);
        Assert.Same(commands, service.CommandList);

        PlcReports(new ProcessStatusData { IsStopped = true });
        Assert.False(service.IsStartup);
    }

    [Fact]
    public void ManualBendByAngleWithOverbendAndCorrection()
    {
        var material = TestMaterial();
        var bend = new ManualBendViewModel { CurrentMaterial = material };

        bend.AngleUp = 60;

        var lower = Device.Default.Read<ManualBendData>("global.Bending.LowerManualBend");
        Assert.True(lower.Enable);
        double correction = material.MaterialBendInfo.GetOverbend(60) + MachineConfigService.Instance.ConfigData.LowerBending.GetCorrection(60);
        Assert.Equal(60 + correction, lower.TargetAngle, 6);
        Assert.Equal(correction, bend.CorrectionUp, 6);

        bend.AngleDown = 30;
        Assert.True(Device.Default.Read<ManualBendData>("global.Bending.UpperManualBend").Enable);
        Assert.Equal(0, bend.AngleUp);
    }

    [Fact]
    public void ManualPinchSmartBendAndHoming()
    {
        Device.Default.Write("global.Bending.UpperStateData", new BendingBeamStateData { InHomePosition = true, MasterPosition = 300 });
        Device.Default.Write("global.Bending.LowerStateData", new BendingBeamStateData { InHomePosition = true, MasterPosition = 300 });
        var bend = new ManualBendViewModel { CurrentMaterial = TestMaterial() };

        bend.EnablePinch = true;
        bend.EnableSmartBend = true;
        bend.HomeBendingBeam();

        Assert.True(WaitFor(() => { lock (_sent) return _sent.Count >= 4; }));
        lock (_sent)
            Assert.Equal(new[] { CommandID.bending_change_path, CommandID.bending_change_path, CommandID.bending_change_path, CommandID.bending_move_sync }, _sent.Take(4));
        Assert.Equal(150, Device.Default.Read<ManualBendData>("global.Bending.UpperManualBend").TargetAngle);
    }
}
#endif
