/*
 * These tests cover the simulation side. SimulationController.Instance works as a value bus:
 * consumers registered for an ActiveComponents entry receive a typed ValueObject on each
 * UpdateValue. ClampingMotor converts between distance and angle and saves and loads its table in
 * the machine config folder. BendingBeam builds tool paths from a loaded machine config, and Sheet
 * bends a two-edge profile. Because these objects are shared, each test unregisters its consumers
 * and deletes or restores any file or folder it changes.
 */
using devDept.Eyeshot.Entities;
using Newtonsoft.Json;
using Seltevik.Config;
using Seltevik.Core.Data.profex;
using Seltevik.Core.Material;
using Seltevik.Simulation.Controller;
using Seltevik.Simulation.Sheet.v2;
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
    /// <summary>
    /// Consumer records each value before it optionally throws, so even a failing consumer shows
    /// how often it was called.
    /// </summary>
    internal class Consumer : IComponentConsumer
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

        // One update of 12.5 must reach both consumers registered for the same component exactly
        // once, as a DoubleValue.
        SimulationController.Instance.UpdateValue(ActiveComponents.CutterPosition, 12.5);

        foreach (var c in new[] { a, b })
        {
            var v = Assert.IsType<DoubleValue>(Assert.Single(c.Values));
            Assert.Equal(ActiveComponents.CutterPosition, v.Componente);
            Assert.Equal(12.5, v.Value);
        }
        // Both consumers are unregistered so that later tests on the shared controller do not feed
        // them.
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
        // The failing consumer was registered first, yet the gripper consumer still receives the
        // value.
        var v = Assert.IsType<BooleanValue>(Assert.Single(gripper.Values));
        Assert.True(v.Value);
        // The BooleanValue carries the previous value false beside the new value true.
        Assert.False(v.OldValue);
        // The consumer on TorsionMotor receives nothing from an OpenGripper update.
        Assert.Empty(other.Values);

        // after unregistering nothing more arrives
        SimulationController.Instance.UnregisterCosnumer(gripper);
        SimulationController.Instance.UpdateValue(ActiveComponents.OpenGripper, false);
        Assert.Single(gripper.Values);
        // The failing consumer stays registered and has seen both updates, so its exception
        // removed neither it nor the delivery.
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
            // SaveToFile writes the table as a JSON double[][]. The first column holds 89 and 15,
            // the same values as the angle and distance limits checked below.
            Assert.Equal(new[] { 89.0, 15.0 }, new[] { table[0][0], table[1][0] });
            ClampingMotor.LoadFromFile();

            // up to 15 mm through the lever geometry, above through the table
            foreach (double distance in new[] { 5.0, 12.0, 60.0, 150.0 })
            {
                double angle = ClampingMotor.DistanceToAngle(distance, true);
                // Distances above 15 mm must map to angles from 89 to 180, and distances up to 15
                // mm to angles from 0 to 89.
                Assert.InRange(angle, distance > 15 ? 89 : 0, distance > 15 ? 180 : 89);
                // Converting back must return the distance to within 0.05 mm.
                Assert.InRange(ClampingMotor.AngleToDistance(angle, true) - distance, -0.05, 0.05);
                // The same round trip is checked for the false mode, with AngleToDistance called
                // with its default argument.
                Assert.InRange(ClampingMotor.AngleToDistance(ClampingMotor.DistanceToAngle(distance, false)) - distance, -0.05, 0.05);
            }
        }
        finally
        {
            // The file is deleted even when an assertion fails, so later tests do not load this
            // table.
            File.Delete(file);
        }
    }

    [Fact]
    public void ClampingGeometryRules()
    {
        string file = Path.Combine(PathSettings.MachineConfigPath, "clamping_motor.config");
        // The angle for 60 mm is taken before the broken file is written, so it can be compared
        // after the failed load.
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
        // A negative distance gives 0 from both DistanceToAngle and DistanceToOpeningAngle.
        Assert.Equal(0, ClampingMotor.DistanceToAngle(-1, true));
        Assert.Equal(0, ClampingMotor.DistanceToOpeningAngle(-1));
    }

    [Fact]
    public void ToolPathsRunFromTheStartToTheTargetAngle()
    {
        // BendingBeam writes each path to C:\Temp\*.csv; off Windows that is a file name in the current folder
        string folder = Directory.CreateTempSubdirectory("seltevik-sim").FullName;
        string current = Environment.CurrentDirectory;
        // Moving the current directory into the temp folder makes the relative CSV names land
        // there. The finally block restores the directory and deletes the folder.
        Environment.CurrentDirectory = folder;
        try
        {
            // The config is loaded from a path inside the new temp folder, where no machine.config
            // exists yet.
            MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(folder, "machine.config"));
            var beam = new BendingBeam(new Material("steel 1mm") { Thickness = 1.0 });

            foreach (var path in new[] { beam.CreateToolPath_Lower(false, true, 8), beam.CreateToolPath_Upper(false, true, 8) })
            {
                // Both the lower and upper paths start at -39, end at 316, and rise strictly from
                // each point to the next.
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

    private static Sheet AngleSheet()
    {
        var profile = new Profex { Thickness = 1.0 };
        // The profile is a 100-unit edge at 0° followed by a 50-unit edge at 90°, with thickness
        // 1.
        profile.Edges.Add(new ProfexEdge(0, 100));
        profile.Edges.Add(new ProfexEdge(90, 50));
        return new Sheet(profile, new BendingConfig());
    }

    /// <summary>
    /// Direction returns the line's angle in radians: 0 points along +x, and π/2 points along +y.
    /// </summary>
    private static double Direction(Line l) => Math.Atan2(l.EndPoint.Y - l.StartPoint.Y, l.EndPoint.X - l.StartPoint.X);

    [Fact]
    public void BendingASheetTurnsTheSectionsAfterTheBend()
    {
        var sheet = AngleSheet();
        sheet.MoveTo(49); // the bend zone of the edge now lies across the bend line x = 0

        sheet.Bend(90);

        var bend = Assert.IsType<SheetBending>(sheet.Sections[1]);
        Assert.True(bend.IsBent);
        Assert.Equal(1.5 + 0.5, bend.Radius, 6); // edge radius plus half the thickness
        var leg = (Line)sheet.Sections[0].Entities[0];
        // After a 90° bend the first leg points along +y, and its end meets the end of the bend's
        // first entity, so the sections stay joined.
        Assert.Equal(Math.PI / 2, Direction(leg), 6);
        Assert.Equal(0, leg.EndPoint.DistanceTo(((ICurve)bend.Entities[0]).EndPoint), 6);
        Assert.Equal(90, ((Arc)bend.Entities[1]).AngleInDegrees, 6); // the outer arc runs back over the same quarter
        var rest = (Line)sheet.Sections[2].Entities[0];
        // The section after the bend keeps its direction along x and still ends at x = 49, where
        // MoveTo placed it.
        Assert.Equal(0, Direction(rest));
        Assert.Equal(49, rest.EndPoint.X, 6);
    }

    [Fact]
    public void SheetBendsOnlyAtTheBendLineAndBendsAgain()
    {
        var sheet = AngleSheet();
        sheet.Bend(90); // no bend zone across the bend line: nothing happens
        Assert.Equal(0, ((SheetBending)sheet.Sections[1]).CurrentAngleInDegree);

        sheet.MoveTo(49);
        foreach (double angle in new[] { 9.0, 18.0, 45.0 })
            sheet.Bend(angle); // the view bends in steps
        // The calls pass 9, 18 and 45, which would sum to 72° if Bend added its argument each
        // time. The leg's direction of π/4 (45°) shows that each call sets the bend angle rather
        // than adding to it.
        Assert.Equal(Math.PI / 4, Direction((Line)sheet.Sections[0].Entities[0]), 6);
    }
}
