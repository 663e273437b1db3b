using Newtonsoft.Json;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.Simulation.Controller;
using Seltevik.Simulation.Util;

namespace Seltevik.Tests;

// the machine config and the value bus are singletons: not beside other tests that load the config
[CollectionDefinition("Simulation", DisableParallelization = true)]
public class SimulationCollection
{
}

[Collection("Simulation")]
public class SimulationTests
{
    private class Consumer : IComponentConsumer
    {
        public List<ValueObject> Values { get; } = new();
        public bool Throw { get; set; }

        public void ValueChanged(ValueObject value)
        {
            Values.Add(value);
            if (Throw) throw new InvalidOperationException("consumer failed");
        }
    }

    [Fact]
    public void UpdateValueReachesEveryRegisteredConsumer()
    {
        var a = new Consumer();
        var b = new Consumer();
        SimulationController.Instance.RegisterConsumer(ActiveComponents.CutterPosition, a);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.CutterPosition, b);

        SimulationController.Instance.UpdateValue(ActiveComponents.CutterPosition, 12.5);

        foreach (var c in new[] { a, b })
        {
            var v = Assert.IsType<DoubleValue>(Assert.Single(c.Values));
            Assert.Equal(ActiveComponents.CutterPosition, v.Componente);
            Assert.Equal(12.5, v.Value);
        }
        SimulationController.Instance.UnregisterCosnumer(a);
        SimulationController.Instance.UnregisterCosnumer(b);
    }

    [Fact]
    public void ValueBusKeepsComponentsApartAndSurvivesFailingConsumers()
    {
        var failing = new Consumer { Throw = true };
        var gripper = new Consumer();
        var other = new Consumer();
        SimulationController.Instance.RegisterConsumer(ActiveComponents.OpenGripper, failing);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.OpenGripper, gripper);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.TorsionMotor, other);

        // a bool value keeps its old value, and a failing consumer does not stop the next one
        SimulationController.Instance.UpdateValue(ActiveComponents.OpenGripper, true);
        var v = Assert.IsType<BooleanValue>(Assert.Single(gripper.Values));
        Assert.True(v.Value);
        Assert.False(v.OldValue);
        Assert.Empty(other.Values);

        // after unregistering nothing more arrives
        SimulationController.Instance.UnregisterCosnumer(gripper);
        SimulationController.Instance.UpdateValue(ActiveComponents.OpenGripper, false);
        Assert.Single(gripper.Values);
        Assert.Equal(2, failing.Values.Count);

        SimulationController.Instance.UnregisterCosnumer(failing);
        SimulationController.Instance.UnregisterCosnumer(other);
    }

    [Fact]
    public void ClampingTableIsSavedAndLoadedAndConversionsAreInverse()
    {
        string file = Path.Combine(PathSettings.MachineConfigPath, "clamping_motor.config");
        try
        {
            ClampingMotor.SaveToFile();
            var table = JsonConvert.DeserializeObject<double[][]>(File.ReadAllText(file));
            Assert.Equal(new[] { 89.0, 15.0 }, new[] { table[0][0], table[1][0] });
            ClampingMotor.LoadFromFile();

            foreach (double distance in new[] { 20.0, 60.0, 150.0 })
            {
                double angle = ClampingMotor.DistanceToAngle(distance, true);
                Assert.InRange(angle, 89, 180);
                Assert.Equal(distance, ClampingMotor.AngleToDistance(angle, true), 6);
                Assert.Equal(distance, ClampingMotor.AngleToDistance(ClampingMotor.DistanceToAngle(distance, false)), 6);
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ClampingGeometryRules()
    {
        string file = Path.Combine(PathSettings.MachineConfigPath, "clamping_motor.config");
        double before = ClampingMotor.DistanceToAngle(60, true);
        try
        {
            // a broken file is logged and the table stays
            File.WriteAllText(file, "no table");
            ClampingMotor.LoadFromFile();
            Assert.Equal(before, ClampingMotor.DistanceToAngle(60, true));
        }
        finally
        {
            File.Delete(file);
        }
        Assert.Equal(0, ClampingMotor.DistanceToAngle(-1, true));
        Assert.Equal(0, ClampingMotor.DistanceToOpeningAngle(-1));
    }

    [Fact]
    public void ToolPathsRunFromTheStartToTheTargetAngle()
    {
        // BendingBeam writes each path to C:\Temp\*.csv; off Windows that is a file name in the current folder
        string folder = Directory.CreateTempSubdirectory("seltevik-sim").FullName;
        string current = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(folder, "machine.config"));
            var beam = new BendingBeam(new Material("steel 1mm") { Thickness = 1.0 });

            foreach (var path in new[] { beam.CreateToolPath_Lower(false, true, 8), beam.CreateToolPath_Upper(false, true, 8) })
            {
                Assert.Equal(-39, path[0].TargetPosition);
                Assert.Equal(316, path[^1].TargetPosition);
                for (int i = 1; i < path.Length; i++)
                    Assert.True(path[i].TargetPosition > path[i - 1].TargetPosition);
            }
        }
        finally
        {
            Environment.CurrentDirectory = current;
            Directory.Delete(folder, true);
        }
    }
}
