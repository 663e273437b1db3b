using PlcDevice;
using Seltevik.Config;

namespace Seltevik.Tests;

// set-up shared by the test classes
internal static class TestSetup
{
    // the machine config from a temp folder, unless a test has loaded one already
    public static void LoadConfigOnce()
    {
        // Null means nothing has been loaded. Loading again would replace a config another test
        // already set.
        if (MachineConfigService.Instance.ConfigData == null)
            MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(Directory.CreateTempSubdirectory("seltevik-tests-config").FullName, "machine.config"));
    }

    // an empty PLC stand-in and a new PLC service connected to it
    public static void StartPlc()
    {
        Device.Default.Clear();
        PLC.PLC.Instance.Create("de");
        PLC.PLC.Instance.Initialize();
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
    {
        // Gives false on timeout rather than throwing, so callers assert the result.
        return SpinWait.SpinUntil(condition, milliseconds);
    }
}
