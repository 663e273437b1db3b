/*
 * Exercises MachineConfigService against a machine.config in a temporary folder of its own:
 * creating it with module defaults, saving and reloading changes, refusing values beyond their
 * limits, merging settings missing from the file, interpolating bend corrections and tracking the
 * selected tools. The service is a singleton, so every test begins by loading the file; the first
 * load of a missing file creates it, and a second load reads that file back. The last test checks
 * the mechanical design data of the bending linkage, which needs no file.
 */
using Newtonsoft.Json.Linq;
using Seltevik.Config;
using Seltevik.Config.Config;
using Seltevik.Config.DataItems;
using Seltevik.Core.Util;

namespace Seltevik.Tests;

public class ConfigTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("seltevik-config").FullName;

    private string ConfigFile => Path.Combine(_folder, "machine.config");

    private static MachineConfigService Service => MachineConfigService.Instance;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void ChangedSettingsComeBackAfterSaveAndLoad()
    {
        Service.LoadConfigurationFiles(ConfigFile);
        Service.ConfigData.Gripper.LimitGripperStrength = false;
        Service.ConfigData.AppConfig.LanguageCode = "en";
        // The three upper bending corrections are set as one array, and ToArray later gives them
        // back in the same order.
        Service.ConfigData.UpperBending.SetFromArray(new[] { -1.5, 0.5, 2.0 });
        // ConfigData is a dictionary of modules by name; this entry is cast to its concrete type
        // to reach the correction fields.
        var correction = (BendCorrectionData)Service.ConfigData.ConfigData["LowerBendCorrection3"];
        correction.Enable = true;
        correction.Correction_100 = -0.7;
        Service.SaveMachineConfigData();

        Service.LoadConfigurationFiles(ConfigFile);

        var data = Service.ConfigData;
        Assert.False(data.Gripper.LimitGripperStrength);
        Assert.Equal("en", data.AppConfig.LanguageCode);
        Assert.Equal(new[] { -1.5, 0.5, 2.0 }, data.UpperBending.ToArray());
        correction = Assert.IsType<BendCorrectionData>(data.ConfigData["LowerBendCorrection3"]);
        Assert.True(correction.Enable);
        Assert.Equal(-0.7, correction.Correction_100);
        Assert.IsType<AxisParamData>(data.ConfigData["AxisParamTable"]);
        Assert.IsType<GeneralBendingConfigData>(data.ConfigData["Bending"]);
        // The loaded configuration is expected to hold 31 modules.
        Assert.Equal(31, data.ConfigData.Count);
    }

    [Fact]
    public void MissingConfigIsCreatedWithTheModuleDefaults()
    {
        Service.LoadConfigurationFiles(ConfigFile);

        Assert.True(File.Exists(ConfigFile));
        // A configuration just created from defaults counts as unchanged.
        Assert.False(Service.ConfigData.ConfigChanged);
        var json = JObject.Parse(File.ReadAllText(ConfigFile));
        // In the file each setting sits under ConfigData, then the module name, then Settings,
        // then the setting name, with its value in Value.
        Assert.Equal(5, (int)json["ConfigData"]["Gripper"]["Settings"]["NumberOfGrippers"]["Value"]);
        Assert.Equal(400.0, (double)json["ConfigData"]["AxisParamUpperWedge"]["Settings"]["DefaultJerk"]["Value"]);

        // The second load reads the file the first one created, so the values below come from the
        // JSON on disk.
        Service.LoadConfigurationFiles(ConfigFile);
        var data = Service.ConfigData;
        Assert.Equal(200, data.AxisParamGripper.DefaultSpeedForward);
        Assert.Equal(-113, data.AxisParamUpperWedge.SWLimitPos);
        Assert.Equal(560, data.Bending.DefaultZeroPoint);
        Assert.Equal(39.5, data.Cutter.Distance);
        Assert.Equal("fennevio_6m_v2.config", data.General.MechData);
        Assert.Equal("WZ000001", Service.UpperToolName);
    }

    [Fact]
    public void BendCorrectionIsInterpolatedFromTheUpperAndLowerTables()
    {
        Service.LoadConfigurationFiles(ConfigFile);
        var upper = Service.ConfigData.UpperBending;
        var lower = Service.ConfigData.LowerBending;
        // With the default table all corrections are 0.
        Assert.Equal(0, upper.GetCorrection(90));

        upper.SetFromArray(new[] { -2.0, 1.0, 4.0 });
        lower.SetFromArray(new[] { 3.0, 3.0, -3.0 });

        // With the table -2, 1, 4, an angle of 75 gives -0.5, 100 gives 2.0 and 40 gives -4.0, a
        // value below the table's smallest entry, so angles outside the table are not clamped to
        // its end values.
        Assert.Equal(-0.5, upper.GetCorrection(75));
        Assert.Equal(2.0, upper.GetCorrection(100));
        Assert.Equal(-4.0, upper.GetCorrection(40));
        Assert.Equal(3.0, lower.GetCorrection(70));
        // Between 3 and -3 the lower table gives exactly 0.1 at 104.6 by the test's comparison.
        Assert.Equal(0.1, lower.GetCorrection(104.6));
    }

    [Fact]
    public void ValueOutsideTheLimitsIsRefused()
    {
        Service.LoadConfigurationFiles(ConfigFile);
        Service.LoadConfigurationFiles(ConfigFile);
        var data = Service.ConfigData;

        // Setting a value beyond its limit throws InvalidValueException carrying the setting name,
        // and the value stays as it was, as the two assertions after the throws show.
        var ex = Assert.Throws<InvalidValueException>(() => data.Gripper.NumberOfGrippers = 11);
        Assert.Equal("NumberOfGrippers", ex.SettingName);
        ex = Assert.Throws<InvalidValueException>(() => data.UpperBending.Correction_90 = 10.5);
        Assert.Equal("Correction_90", ex.SettingName);
        Assert.Equal(5, data.Gripper.NumberOfGrippers);
        Assert.Equal(0, data.UpperBending.Correction_90);
    }

    [Fact]
    public void SavingWritesOnlyChangesAndLoadingAddsSettingsMissingInTheFile()
    {
        Service.LoadConfigurationFiles(ConfigFile);
        var json = JObject.Parse(File.ReadAllText(ConfigFile));
        ((JObject)json["ConfigData"]["Gripper"]["Settings"]).Remove("ForceTipBack");
        ((JObject)json["ConfigData"]).Remove("Cutter");
        File.WriteAllText(ConfigFile, json.ToString());

        // Loading fills in both the removed setting and the removed module with defaults and
        // writes them back to the file.
        Service.LoadConfigurationFiles(ConfigFile);
        Assert.False(Service.ConfigData.Gripper.ForceTipBack);
        Assert.Equal(3000, Service.ConfigData.Cutter.MaxLength);
        json = JObject.Parse(File.ReadAllText(ConfigFile));
        Assert.NotNull(json["ConfigData"]["Gripper"]["Settings"]["ForceTipBack"]);
        Assert.NotNull(json["ConfigData"]["Cutter"]);

        // With nothing changed, saving leaves the file untouched, even though it now holds only
        // "{}".
        File.WriteAllText(ConfigFile, "{}");
        Service.SaveMachineConfigData();
        Assert.Equal("{}", File.ReadAllText(ConfigFile));

        Service.ConfigData.Clamping.RadiusClampingBeam_2mm = true;
        // Any setter marks the configuration changed; saving then writes the setting and clears
        // the flag.
        Assert.True(Service.ConfigData.ConfigChanged);
        Service.SaveMachineConfigData();
        Assert.Contains("RadiusClampingBeam_2mm", File.ReadAllText(ConfigFile));
        Assert.False(Service.ConfigData.ConfigChanged);
    }

    [Fact]
    public void ToolDataFollowsTheToolSettings()
    {
        Service.LoadConfigurationFiles(ConfigFile);
        var general = Service.ConfigData.General.Settings;
        ((StringSettingsValue)general["UpperCurrentTool"]).Value = "WZ000002";

        // Changing the current tool setting changes the tool name, while the reference tool stays
        // at the first tool.
        Assert.Equal("WZ000002", Service.UpperToolName);
        Assert.Equal("WZ000001", Service.UpperToolNameRef);
        Assert.Same(Service.ToolList["WZ000002"], Service.UpperTool);
        // The X offset is the reference tool's upper X offset minus that of the current tool.
        Assert.Equal(Service.ToolList["WZ000001"].Data.XOffsetUpper - Service.UpperTool.Data.XOffsetUpper, Service.UpperToolOffsetX);
        using var dxf = Service.GetUpperToolDxfStream(Service.UpperToolName);
        // The DXF stream of the upper tool must be seekable and contain an EOF marker.
        Assert.True(dxf.CanSeek);
        Assert.Contains("EOF", new StreamReader(dxf).ReadToEnd());
        using var dxfLower = Service.GetLowerToolDxfStream(Service.LowerToolName);
        Assert.NotNull(dxfLower);
    }

    [Fact]
    public void DesignDataTurnsTheUpperPartAboutF3()
    {
        var closed = MechDesignData.GetDesignData();
        // The design data is computed once closed and once with an opening angle of 0.01, which
        // appears below as the turn between the two upper bending beam directions.
        var open = MechDesignData.GetDesignData(0.01);

        Assert.Equal(150, MathUtil.Rad2Deg(closed.MoveDir_LowerWedge.Angle), 3);
        Assert.Equal(125, MathUtil.Rad2Deg(closed.MoveDir_LowerBendingbeam.Angle), 3);
        Assert.Equal(1, closed.MoveDir_UpperWedge.Length, 9);
        // The upper clamp keeps its distance from F3 while moving down, so the upper part turns
        // about F3.
        Assert.Equal(closed.F3.DistanceTo(closed.UpperClampPosition), open.F3.DistanceTo(open.UpperClampPosition), 6);
        Assert.True(open.UpperClampPosition.Y < closed.UpperClampPosition.Y);
        Assert.Equal(0.01, VectorUtil.AngleDir(closed.MoveDir_UpperBendingbeam, open.MoveDir_UpperBendingbeam), 9);
        // The lower beam's home X is the same in both, so the opening moves only the upper part.
        Assert.Equal(closed.LowerBendingbeam_Home.X, open.LowerBendingbeam_Home.X);
        // linkage in closed position: H3 lies on CircleF3 and l4 from the toggle joint on CircleF2
        Assert.Equal(closed.CircleF3.Radius, closed.F3.DistanceTo(closed.H3), 6);
        Assert.Contains(closed.CircleF2.IntersectWith(new Circle(closed.H3, closed.l4)), p => p.DistanceTo(new PointD(3824.62, 281.40)) < 0.01);
    }
}
