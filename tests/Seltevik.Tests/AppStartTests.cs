using Microsoft.AspNetCore.Mvc;
using PlcDevice;
using Seltevik.App.ViewModels;
using Seltevik.App.WebAPI;
using Seltevik.Config;
using Seltevik.Online.Models;
using Seltevik.PLC.Data;

namespace Seltevik.Tests;

// The start, the dashboard and the web API on the PLC stand-in. The dashboard and control-bar view models hold
// WPF values (Visibility, DispatcherTimer) and App derives from Application, so neither loads here: the start is
// run through StartupViewModel's action list with the PLC actions App and MainViewModel queue (OnlineService.Default
// is shared with OnlineTests, so its system id is left to them).
[Collection("PLC")]
public class AppStartTests : IDisposable
{
    /// <summary>
    /// The Guid makes the folder unique per test instance.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "seltevik-appstart-" + Guid.NewGuid().ToString("N"));

    public AppStartTests()
    {
        Directory.CreateDirectory(folder);
        // Device.Default is shared across the collection. Clearing it first keeps one test's PLC
        // values out of the next.
        Device.Default.Clear();
        MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(folder, "machine.config"));
    }

    public void Dispose()
    {
        PLC.PLC.Instance.Dispose();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void StartupActionsCreateAndConnectThePlc()
    {
        var startup = new StartupViewModel();
        // The order matters: Create has to run before Initialize.
        startup.StartupActions.Add(_ => PLC.PLC.Instance.Create(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode));
        startup.StartupActions.Add(_ => PLC.PLC.Instance.Initialize());

        // Actions run synchronously in the order they were added, each with a null argument.
        foreach (var action in startup.StartupActions)
            action(null);

        Assert.True(PLC.PLC.Instance.Service.IsConnected);
    }

    [Fact]
    public void WebApiAnswersFromThePlcAndTheConfig()
    {
        PLC.PLC.Instance.Create("en");
        PLC.PLC.Instance.Initialize();
        // The serial comes from the config, while customer, version and CRC come from the PLC.
        MachineConfigService.Instance.ConfigData.General.SerialNumber = "SN-4711";
        Device.Default.Write("global.Machine.StateData", new MachineStateData { MachineState = MainMachineState.IDLE_MANUAL, Ready = true });
        Device.Default.Write("global.Machine.Config", new PlcMachineConfig { Customer = "Acme", Version = "1.53.2", ProjectCRC = 0xBEEF });
        Device.Default.Write("global.Statistic", new StatisticData { ProcessStart = 12 });
        var controller = new PublicControllerV1();

        var info = (MachineModel)Assert.IsType<OkObjectResult>(controller.GetPublicInfo()).Value;
        var state = Assert.IsType<OkObjectResult>(controller.GetMachineState()).Value;
        var statistic = (StatisticData)Assert.IsType<OkObjectResult>(controller.GetStatisticData()).Value;

        Assert.Equal("SN-4711", info.Serial);
        Assert.Equal("Acme", info.Customer);
        Assert.Equal("1.53.2", info.PlcVersion);
        // ProjectCRC is returned as upper-case hex with an 0x prefix.
        Assert.Equal("0xBEEF", info.SafetyCRC);
        // The machine state is returned as the enum name, not its number.
        Assert.Equal("IDLE_MANUAL", state);
        Assert.Equal(12, statistic.ProcessStart);
    }
}
