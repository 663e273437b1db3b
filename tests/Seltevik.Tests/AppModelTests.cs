/*
 * Checks the application model against the shared singletons it runs on: profiles built from
 * sequence lines, their export, bends, hems, checksum and conical variants; the material library;
 * the SQLite machine data store; and temporary admin access. The static constructor loads the
 * machine configuration and the materials once, before any test, because profiles read their
 * material data and units from those services. Tests that change the shared configuration put the
 * old value back in a finally block, so later tests see it unchanged.
 */
using Microsoft.Data.Sqlite;
using Seltevik.App.Core.DataCollection;
using Seltevik.App.Services;
using Seltevik.Config;
using Seltevik.Core.Material;
using System.Globalization;
using Seltevik.App.Core;
using Seltevik.Core.Data.profex;
using static Seltevik.Tests.TestSetup;

namespace Seltevik.Tests;

public class AppModelTests
{
    static AppModelTests()
    {
        LoadConfigOnce();
        MaterialService.Default.LoadMaterial();
    }

    /// <summary>
    /// Looked up on every access, and throws if no loaded material has the raw material "Stahl".
    /// </summary>
    private static Material Steel => MaterialService.Default.MaterialsCollection.First(m => m.RawMaterial == "Stahl");

    /// <summary>
    /// Builds three edges of 50, 100 and 50 with the angles 0, 90 and -90, which the export and
    /// edge-id tests expect in that order.
    /// </summary>
    private static Profile NewProfile()
    {
        var profile = new Profile("Box") { Material = Steel.ID.ToString() };
        profile.AddSequenceLine(50, 0, 0);
        profile.AddSequenceLine(100, 90, 90);
        profile.AddSequenceLine(50, -90, 0);
        return profile;
    }

    [Fact]
    public void ExportedProfexTextHoldsTheEdgesWithTheMaterialRadius()
    {
        var profile = NewProfile();
        var file = Path.GetTempFileName();

        File.WriteAllText(file, profile.Export().ToString());

        var lines = File.ReadAllLines(file);
        File.Delete(file);
        // The header line carries plain values and not the type name of the object.
        Assert.DoesNotContain(typeof(Profex).FullName, lines[0]);
        // Invariant culture keeps the decimal point in T=0.6 whatever the machine's culture is.
        Assert.Equal(string.Format(CultureInfo.InvariantCulture, "M={0};T=0.6;L=6000", Steel.ID), lines[0]);
        var edges = lines.Skip(1).Select(ProfexEdge.FromString).ToList();
        Assert.Equal(new[] { 0.0, 90.0, -90.0 }, edges.Select(e => e.Angle));
        Assert.Equal(new[] { 50.0, 100.0, 50.0 }, edges.Select(e => e.Length));
        Assert.Equal(new[] { "a", "b", "c" }, profile.Export().Edges.Select(e => e.Name));
        // Edge b follows the 90° bend, so it carries the steel's bend radius of 2.6.
        Assert.Equal(2.6, edges[1].Radius);
    }

    [Fact]
    public void ProfileTakesBendRadiusAndOverbendFromItsMaterial()
    {
        var steel = MaterialService.Default.GetMaterialById(Steel.ID);
        var profile = new Profile("Box") { Material = steel.ID.ToString() };

        Assert.Same(steel, profile.MaterialData);
        Assert.Equal(2.6, profile.MaterialData.GetBendRadius(-90));
        Assert.Equal(5.0, profile.MaterialData.GetOverbend(82), 6);
        Assert.Equal(0.6, profile.MaterialData.Thickness);
        var box = new Profile("Box") { Material = steel.ID.ToString(), ProfileWidth = 200 };
        double kilograms = box.Mass;
        var config = MachineConfigService.Instance.ConfigData.AppConfig;
        config.IsInch = true;
        try
        {
            // In inch mode Mass is given in pounds, so the kilogram value divided by 0.453592 must
            // come back.
            Assert.Equal(kilograms / 0.453592, box.Mass, 1);
        }
        finally
        {
            // The config is a shared singleton, and leaving IsInch set would change the mass in
            // other tests.
            config.IsInch = false;
        }
    }

    [Fact]
    public void EdgeIdsNameTheBendsBetweenThem()
    {
        var profile = NewProfile();
        profile.CheckSequenceNumber();
        // Only the bend between b and c gets a bow, so a lookup for any other pair must find
        // nothing.
        profile.BendSetup.BendPos = new[] { new Bow("(b,c)", 150, -90, 1, 0, 2.6, 0, 0) };

        Assert.Equal(new[] { "a", "b", "c" }, profile.Sequence.Select(s => s.ID));
        // A bend's id names the edge before it and the step's own edge, so step c holds "(b,c)".
        Assert.Equal("(b,c)", profile.Sequence[2].AngleID);
        Assert.Same(profile.Sequence[2], profile.GetStepByAngleId("(b,c)"));
        Assert.Equal(new[] { "b", "c" }, Profile.ExtractEdgeId("(b,c)"));
        // The lookup matches the pair in either order.
        Assert.Same(profile.BendSetup.BendPos[0], profile.BendSetup.GetBow("(c,b)"));
        Assert.Null(profile.BendSetup.GetBow("(a,b)"));
    }

    [Fact]
    public void HemOverOneHundredFiftyDegreesGetsAnOpeningAndItsRealAngle()
    {
        var profile = NewProfile();

        // A 180° line is a hem over 150°, so it is stored with an opening, and its angle becomes
        // 180 minus the rounded hem angle for that opening.
        var hem = profile.AddSequenceLine(20, 180, 0);
        var open = profile.AddSequenceLine(30, 90, 0);

        Assert.Equal(ArcType.HemOpen, hem.GetArcType());
        Assert.Equal(profile.CalcHemOpening(20, 180), hem.Opening);
        Assert.Equal(180 - Math.Round(profile.CalcHemAngle(20, hem.Opening, false), 1), hem.Angle, 6);
        // Round trip: the opening worked out for -165 at length 40 gives back a hem angle of 15,
        // that is 180 minus 165.
        Assert.Equal(180 - 165.0, profile.CalcHemAngle(40, profile.CalcHemOpening(40, -165)), 6);
        Assert.Equal(ArcType.Normal, open.GetArcType());
        hem.IsClose = true;
        hem.Opening = 0;
        // A closed hem with no opening counts as HemClosed and has a distance of 0.
        Assert.Equal((ArcType.HemClosed, 0.0), (hem.GetArcType(), hem.GetHemDistance()));
    }

    [Fact]
    public void ChecksumFollowsTheEdges()
    {
        var profile = NewProfile();
        // Stores the checksum. CalculateChecksum only computes a value and leaves the stored one
        // alone.
        profile.UpdateChecksum();
        var checksum = profile.Checksum;

        profile.Sequence[1].Length = 101;
        Assert.NotEqual(checksum, profile.CalculateChecksum());

        profile.Sequence[1].Length = 100;
        // Setting the length back gives the same value, so the checksum depends on the current
        // edges and not on their history.
        Assert.Equal(checksum, profile.CalculateChecksum());
    }

    [Fact]
    public void ConicalProfileSplitsIntoPiecesAndBack()
    {
        var profile = NewProfile();
        profile.ProfileLength = 2000;
        profile.Sequence[1].Conicity = 20;
        profile.NumberOfPieces = 2;

        // With 2000 mm split into 2 pieces and a conicity of 20, each piece is 1000 long and
        // tapers by 10; piece 2 starts 10 wider, so its edge b is 110.
        profile.CreateMultiPartFromConical();
        profile.ActivateVariant(2);

        Assert.True(profile.IsConical());
        Assert.Equal(new[] { "Original", "1", "2" }, profile.Variants.Select(v => v.Name));
        Assert.Equal((110.0, 10.0, 1000.0), (profile.Sequence[1].Length, profile.Sequence[1].Conicity, profile.ProfileLength));
        Assert.True(profile.IsVariant);

        // a copy changes on its own
        var copy = (Profile)profile.Clone();
        copy.RemoveAllVariants();
        // The clone has its own variant list and edges, so removing its variants leaves this
        // profile with three variants and 110.
        Assert.Equal((3, 110.0), (profile.Variants.Count, profile.Sequence[1].Length));

        profile.RemoveAllVariants();
        // Removing the variants puts back the values the profile had before the split.
        Assert.Equal((100.0, 20.0, 2000.0), (profile.Sequence[1].Length, profile.Sequence[1].Conicity, profile.ProfileLength));
        Assert.Empty(profile.Variants);
    }

    [Fact]
    public void MaterialLibraryLoadsTheMaterialFilesAndFindsThemById()
    {
        var files = Directory.GetFiles(PathSettings.MaterialPath, "*.material");
        var steel = Steel;

        Assert.Contains(files, f => Path.GetFileName(f) == steel.FileName);
        Assert.Same(steel, MaterialService.Default.GetMaterialById(steel.ID));
        Assert.Same(steel, MaterialService.Default.GetMaterialById(steel.ID.ToString()));
        // A profile with no material set takes the first material in the library.
        Assert.Same(MaterialService.Default.MaterialsCollection.First(), new Profile("Box").MaterialData);
        var config = MachineConfigService.Instance.ConfigData.AppConfig;
        var fallback = MaterialService.Default.MaterialsCollection.Last();
        var previous = config.DefaultMaterial;
        config.DefaultMaterial = fallback.ID.ToString();
        try
        {
            // An unknown material id falls back to the configured default material and rewrites
            // Material to that id.
            var profile = new Profile("Wrong") { Material = "no-such-material" };
            Assert.Equal(fallback.ID, profile.MaterialData.ID);
            Assert.Equal(fallback.ID.ToString(), profile.Material);
        }
        finally
        {
            config.DefaultMaterial = previous;
        }
        Assert.Equal(2.6, steel.GetBendRadius(90));
        Assert.Equal(10, steel.GetOverbend(164));
        Assert.Equal("Alublech", MaterialService.Default.FindMaterialByRawMaterialAndThickness("aluminium", 1.0).Name);

        var unreadable = Path.GetTempFileName();
        File.WriteAllText(unreadable, "{ not a material");
        // A file that cannot be parsed gives null and is left on disk.
        Assert.Null(MaterialService.Default.Load(new FileInfo(unreadable)));
        Assert.True(File.Exists(unreadable));
        File.Delete(unreadable);
    }

    [Fact]
    public void MachineDataIsStoredInItsSqliteFile()
    {
        var data = DataService.Default;
        // Ticks give a value no earlier run has written, so the newest row can only match this
        // run.
        var state = DateTime.Now.Ticks;
        // A fresh Guid as the profile name finds this run's Production row among older ones.
        var profileName = Guid.NewGuid().ToString();

        data.Initialize();
        data.SetValue(VariableName.MachineState, state);
        data.SetProductionData(new ProductionData { ProfileName = profileName, Seconds = 42, MaterialName = "Stahlblech", Width = 250, Length = 2000 });

        var dbFile = $"{PathSettings.DataPath}\\seltevik.db";
        Assert.True(File.Exists(dbFile));
        using var connection = new SqliteConnection($"Data Source={dbFile}");
        connection.Open();
        // SQLite gives integers back as Int64, hence 3L and the long cast in Scalar.
        Assert.Equal(3L, Scalar(connection, "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name IN ('__VersionHistory','ValueTable','Production')"));
        Assert.Equal(state, Scalar(connection, "SELECT value FROM ValueTable WHERE name='MachineState' ORDER BY ts DESC LIMIT 1"));
        Assert.Equal(42L, Scalar(connection, $"SELECT seconds FROM Production WHERE profile='{profileName}'"));
    }

    [Fact]
    public void MachineStateIsWrittenOnlyWhenItChanges()
    {
        var data = DataService.Default;
        // Adding one makes the value differ from the one the storage test writes in the same tick.
        var state = DateTime.Now.Ticks + 1;
        data.Initialize();
        using var connection = new SqliteConnection($"Data Source={PathSettings.DataPath}\\seltevik.db");
        connection.Open();

        data.SetValue(VariableName.MachineState, state);
        // The pause gives a second write a later timestamp, so a duplicate row would show up in
        // the count.
        Thread.Sleep(5);
        data.SetValue(VariableName.MachineState, state);

        // Two writes of an unchanged value leave one row.
        Assert.Equal(1L, Scalar(connection, $"SELECT COUNT(*) FROM ValueTable WHERE value={state}"));
    }

    [Fact]
    public void AdminAccessRefusesAWrongCode()
    {
        var access = AccessService.Default;

        // A wrong code leaves the user in the Operator role with admin access off.
        access.GetTemporaryAccess(1234, 999999);

        Assert.Equal(UserRole.Operator, access.Role);
        Assert.False(access.AdminEnabled);

        // a code worked out from the challenge alone, with no secret
        access.GetTemporaryAccess(1234, 127120);

        Assert.False(access.AdminEnabled);
    }

    /// <summary>
    /// ExecuteScalar returns null when no row matches, and the unboxing cast then throws, which
    /// fails the test.
    /// </summary>
    private static long Scalar(SqliteConnection connection, string sql)
    {
        using var command = new SqliteCommand(sql, connection);
        return (long)command.ExecuteScalar();
    }
}
