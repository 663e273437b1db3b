// Machine operation through the PLC stand-in. ExecuteProfileService.Run reads ProfileService.Default, and the automatic
// screen, manual mode, gripper, material, cut and emboss go through App (App : Application) or a view: they are built and read.
using PlcDevice;
using Seltevik.App.Core;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Functions;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using static Seltevik.Tests.TestSetup;

namespace Seltevik.Tests;

/// <summary>
/// Tests in the xUnit collection "PLC" never run in parallel with each other, which matters here
/// because every test drives the shared PLC.PLC.Instance and Device.Default and disposes the PLC at
/// the end.
/// </summary>
[Collection("PLC")]
public class AppOperationTests : IDisposable
{
    /// <summary>
    /// A second connection to the device, used only to observe the global.Command variable, so the
    /// tests can see which commands the app sends without going through the app's own PLC service.
    /// </summary>
    private readonly DeviceConnection _watch = new DeviceConnection();
    private readonly List<CommandID> _sent = new List<CommandID>();

    public AppOperationTests()
    {
        LoadConfigOnce();
        StartPlc();
        _watch.Connect("");
        // Each change of global.Command with bCommandAdded set appends the new command's ID. The
        // tests read _sent under the same lock because the callback writes the list while the test
        // thread checks it.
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
        PLC.PLC.Instance.Dispose();
    }

    /// <summary>
    /// The first loaded material with a positive thickness; First throws if the material list has
    /// none, which fails the test early.
    /// </summary>
    private static Material TestMaterial()
    {
        MaterialService.Default.LoadMaterial();
        return MaterialService.Default.MaterialsCollection.First(m => m.Thickness > 0);
    }

    [Fact]
    public void ManualBendByAngleWithOverbendAndCorrection()
    {
        var material = TestMaterial();
        var bend = new ManualBendViewModel { CurrentMaterial = material };

        bend.AngleUp = 60;

        var lower = Device.Default.Read<ManualBendData>("global.Bending.LowerManualBend");
        Assert.True(lower.Enable);
        // The expected target angle for a lower bend of 60 is 60 plus the material's overbend at
        // 60 plus the lower bending table's correction at 60, and CorrectionUp shows just that
        // added amount.
        double correction = material.MaterialBendInfo.GetOverbend(60) + MachineConfigService.Instance.ConfigData.LowerBending.GetCorrection(60);
        Assert.Equal(60 + correction, lower.TargetAngle, 6);
        Assert.Equal(correction, bend.CorrectionUp, 6);

        bend.AngleDown = 30;
        Assert.True(Device.Default.Read<ManualBendData>("global.Bending.UpperManualBend").Enable);
        // Setting the down angle enables the upper manual bend and resets the up angle to 0, so
        // only one bending direction is active at a time.
        Assert.Equal(0, bend.AngleUp);
    }

    [Fact]
    public void ManualPinchSmartBendAndHoming()
    {
        // Both beams are reported at home with master position 300 before the view model is
        // created, giving the homing a defined starting state.
        Device.Default.Write("global.Bending.UpperStateData", new BendingBeamStateData { InHomePosition = true, MasterPosition = 300 });
        Device.Default.Write("global.Bending.LowerStateData", new BendingBeamStateData { InHomePosition = true, MasterPosition = 300 });
        var bend = new ManualBendViewModel { CurrentMaterial = TestMaterial() };

        bend.EnablePinch = true;
        bend.EnableSmartBend = true;
        bend.HomeBendingBeam();

        // The first four commands seen on the PLC must be three path changes followed by one
        // synchronous move, in that order.
        Assert.True(WaitFor(() => { lock (_sent) return _sent.Count >= 4; }, 5000));
        lock (_sent)
            Assert.Equal(new[] { CommandID.bending_change_path, CommandID.bending_change_path, CommandID.bending_change_path, CommandID.bending_move_sync }, _sent.Take(4));
        Assert.Equal(150, Device.Default.Read<ManualBendData>("global.Bending.UpperManualBend").TargetAngle);
    }

    [Fact]
    public void BendProgramDownloadedInOrder()
    {
        var material = TestMaterial();
        double radius = material.MaterialBendInfo.ToolRadius;
        var factory = new CommandFactory(material, 200, false, true, false);
        factory.CamInBottom(radius);
        factory.Commands.Add(new CommandComment("1 Move"));
        factory.TakeSheet2(100, true, 100);
        factory.Commands.Add(new CommandComment("2 Bend"));
        factory.Bend(90, 2, new ProfileExecutingStep { ToolRadius = radius, IsUp = true, IsLast = true });
        factory.FinalizeCommands(false, false);

        PLC.PLC.Instance.Service.CommandController.DownloadProgram(factory.Commands);

        var program = Device.Default.Read<ProcessProgram>("global.Process.CurrentProgram");
        // Only the first count entries form the downloaded program; entries past count are not
        // compared.
        var sent = program.Commands.Take(program.count).ToList();
        Assert.Equal(new[]
        {
            CommandID.hmi_table, CommandID.bending_select_table, CommandID.bending_camin,
            CommandID.gripper_open, CommandID.gripper_take, CommandID.clamping_close, CommandID.gripper_finger, CommandID.clamping_close,
            CommandID.bending_move_sync,
            CommandID.gripper_set_offset, CommandID.clamping_proc_end, CommandID.bending_move_bend, CommandID.hmi_user_action, CommandID.eop
        }, sent.Select(c => c.ID));
        // Index 8 is bending_move_sync in the list above, and its first real parameter is expected
        // to be 150 plus the bend angle 90 plus the 2 passed to Bend, 242 in all.
        Assert.Equal(150 + 90 + 2, sent[8].rParam[0]);
        // Index 12 is the hmi_user_action command.
        Assert.Equal(3, sent[12].iParam[0]);
    }
}
