using PlcDevice;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.ViewModels.Settings;
using Seltevik.Config;
using Seltevik.PLC.Data;
using static Seltevik.Tests.TestSetup;

namespace Seltevik.Tests;

// The settings pages as the settings screen hosts them, on the PLC stand-in and a machine.config in a temp folder.
// Their dialogs, views and the screen change need WPF: the tests stop where the view models hand over to them.
[Collection("PLC")]
public class AppSettingsTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory adds a random suffix to the prefix, so each test instance writes to a
    /// folder of its own.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("seltevik-settings").FullName;

    private string ConfigFile => Path.Combine(_folder, "machine.config");

    private static MachineConfigService Config => MachineConfigService.Instance;

    public AppSettingsTests()
    {
        StartPlc();
        // The file does not exist yet at this point; loading it creates machine.config with the
        // module defaults, as ConfigTests checks.
        Config.LoadConfigurationFiles(ConfigFile);
    }

    public void Dispose()
    {
        PLC.PLC.Instance.Dispose();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void WrongAdminCodeIsRefused()
    {
        // A code of 0 is given for the challenge, and the role is expected to remain Operator
        // afterwards.
        var challenge = AccessService.Default.GetAdminChallange();

        AccessService.Default.GetTemporaryAccess(challenge, 0);

        Assert.Equal(UserRole.Operator, AccessService.Default.Role);
    }

    [Fact]
    public void SettingsEditedOnThePagesAreInMachineConfigAfterSaving()
    {
        // Each page is a fresh view model whose setter writes straight into Config.ConfigData;
        // none of them is kept.
        new BendingSettingsViewModel().PinchDistanceUpper = 7.5;
        new ClampingSettingsViewModel().HemOffsetPinch = 1.25;
        new CutterSettingsViewModel().MaxLength = 1234;
        new GripperSettingsViewModel().PositionGripper3 = 456;
        new AxisParamViewModel(Config.ConfigData.AxisParamTable).DefaultJerk = 321;
        new LoginSettingsViewModel().RequireLogin = true;
        new MachineConfigViewModel().Customer = "Customer A";

        // what navigating back from the settings screen does
        Config.SaveMachineConfigData();
        // Reading the file back makes the assertions below check the values that came from the
        // saved file.
        Config.LoadConfigurationFiles(ConfigFile);

        var data = Config.ConfigData;
        Assert.Equal(7.5, data.UpperBending.PinchDistance);
        Assert.Equal(1.25, data.Clamping.HemOffsetPinch);
        Assert.Equal(1234, data.Cutter.MaxLength);
        Assert.Equal(456, data.Gripper.PositionGripper3);
        Assert.Equal(321, data.AxisParamTable.DefaultJerk);
        Assert.True(data.AppConfig.RequireLogin);
        Assert.Equal("Customer A", data.General.Customer);
    }

    [Fact]
    public void LanguageChosenInTheDialogIsTheLanguageOfTheConfiguration()
    {
        var dialog = new SelectLanguageDialogViewModel();

        // the dialog then closes its window (WPF)
        Assert.ThrowsAny<Exception>(() => dialog.US_Command.Execute(null));

        // The command named US sets the configuration's language code to "en" before the window
        // step fails.
        Assert.Equal("en", Config.ConfigData.AppConfig.LanguageCode);
    }

    [Fact]
    public void GripperAndCutterConfigurationIsDownloadedToThePlc()
    {
        // The initializer sets the values on the view model first; only DownloadCommand sends them
        // to global.Gripper.Config.
        var gripper = new GripperSettingsViewModel { NumberOfGrippers = 6, PositionGripper2 = 321 };
        gripper.DownloadCommand.Execute(null);
        var cutter = new CutterSettingsViewModel { MaxLength = 2500, EnableCutter = true };
        cutter.DownloadCommand.Execute(null);

        var gripperConfig = Device.Default.Read<GripperConfig>("global.Gripper.Config");
        Assert.Equal(6, gripperConfig.NumberOfGrippers);
        // Position is zero-based, so gripper 2 is element 1.
        Assert.Equal(321, gripperConfig.Position[1]);
        var cutterConfig = Device.Default.Read<CutterConfig>("global.Cutter.Config");
        Assert.Equal(2500, cutterConfig.MaxLength);
        Assert.True(cutterConfig.EnableCutter);
    }

    [Fact]
    public void MachineIdentityIsWrittenToThePlc()
    {
        var machineConfig = new MachineConfigViewModel { SerialNumber = "SN 4711", Customer = "Customer A" };

        machineConfig.WriteToPlcCommand.Execute(null);

        var plc = Device.Default.Read<PlcMachineConfig>("global.Machine.Config");
        Assert.Equal("SN 4711", plc.Serial);
        Assert.Equal("Customer A", plc.Customer);
        // After writing, the view model also reflects the serial number as the PLC holds it.
        Assert.Equal("SN 4711", machineConfig.PlcSerialNumber);
    }

    [Fact]
    public void EachAxisIsReferencedThroughMachineSetupControl()
    {
        var setup = new MachineSetupViewModel { GripperReferencePosition = 25, CuttingReferencePosition = 3.456 };

        setup.GripperReferenceCommand.Execute(null);
        setup.ClampingReferenceCommand.Execute(null);
        setup.TableReferenceCommand.Execute(null);
        setup.FenceReferenceCommand.Execute(null);
        setup.CuttingReferenceCommand.Execute(null);
        setup.UpperReferenceCommand.Execute(null);
        setup.LowerReferenceCommand.Execute(null);

        var control = Device.Default.Read<MachineSetupControl>("global.Machine.SetupData");
        Assert.True(control.GripperDoReference && control.ClampingDoReference && control.TableDoReference && control.FenceDoReference
            && control.CutterDoReference && control.UpperBendingDoInitialReference && control.LowerBendingDoInitialReference);
        Assert.Equal(25, control.GripperRefPosition);
        // The cutting reference 3.456 arrives as 3.46, so the value is rounded to two decimals on
        // the way to the PLC.
        Assert.Equal(3.46, control.CutterRefPosition);
        // No clamping position was set on the view model, yet the PLC receives a positive one from
        // the configuration.
        Assert.True(control.ClampingRefPosition > 0);
    }

    [Fact]
    public void TransportModeReachesThePlc()
    {
        new MachineSetupViewModel().TransportModeCommand.Execute(null);

        Assert.True(Device.Default.Read<bool>("global.Clamping.TransportMode"));
    }

    [Fact]
    public void FirmwareUpdateStartedInTheDialogReachesThePlc()
    {
        var fwUpdate = new FwUpdateDialogViewModel();

        fwUpdate.StartCommand.Execute(null);

        Assert.True(Device.Default.Read<bool>("global.Diagnostic.StartFwUpdate"));
        // Once the update is started the start button is disabled, so it cannot be triggered a
        // second time.
        Assert.False(fwUpdate.StartEnabled);
    }

    [Fact]
    public void StatisticsShowThePlcCounters()
    {
        Device.Default.Write("global.Statistic", new StatisticData
        {
            OperatingHours = 12.5, PowerOnHours = 20, ProcessStart = 3, ProcessAutoStart = 4, AutoBendUp = 10, ManualBendUp = 1,
            AutoBendDown = 20, ManualBendDown = 2, TotalClamps = 50, AutoCut = 5, ManualCut = 6
        });

        var statistic = new StatisticViewModel();

        Assert.Equal(12.5, statistic.OperatingHours);
        Assert.Equal(20, statistic.TotalHours);
        // Profiles started add the two start counters, 3 + 4 = 7.
        Assert.Equal(7, statistic.ProfilesStarted);
        // Bends up add automatic and manual ones, 10 + 1 = 11.
        Assert.Equal(11, statistic.TotalBendUp);
        // All bends add up and down counters, 10 + 1 + 20 + 2 = 33.
        Assert.Equal(33, statistic.TotalBends);
        Assert.Equal(50, statistic.TotalClamps);
        // Cuttings add automatic and manual ones, 5 + 6 = 11.
        Assert.Equal(11, statistic.TotalCuttings);
    }

    [Fact]
    public void LicenceActivationStaysRefusedAndDemoDaysAreLimited()
    {
        var setup = new MachineSetupViewModel { Days = 400 };

        setup.ActivateDemoLicenseCommand.Execute(null);
        // A demo licence of 400 days is cut back to 90.
        Assert.Equal(90, setup.Days);
        setup.Days = 12805;
        setup.ActivateDemoLicenseCommand.Execute(null);

        // The second value is refused: Days becomes -1, the productive activation flag is expected
        // to go false, the machine stays unlicensed and the text still reports the test licence.
        Assert.Equal(-1, setup.Days);
        Assert.True(WaitFor(() => !Device.Default.Read<LicenseData>("global.Machine.License").ActivateProductive));
        Assert.False(PLC.PLC.Instance.Service.Machine.IsLicenced);
        Assert.Equal("Lizenz - Testlizenz aktiv", setup.LicenseText);
    }
}
