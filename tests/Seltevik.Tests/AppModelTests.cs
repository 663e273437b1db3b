using Microsoft.Data.Sqlite;
using Seltevik.App.Core.DataCollection;
using Seltevik.App.Services;
using Seltevik.Config;
using Seltevik.Core.Material;

namespace Seltevik.Tests;

public class AppModelTests
{
    static AppModelTests()
    {
        if (MachineConfigService.Instance.ConfigData == null)
            MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(Directory.CreateTempSubdirectory("seltevik-appmodel-config").FullName, "machine.config"));
        MaterialService.Default.LoadMaterial();
    }

    private static Material Steel => MaterialService.Default.MaterialsCollection.First(m => m.RawMaterial == "Stahl");

    [Fact]
    public void MaterialLibraryLoadsTheMaterialFilesAndFindsThemById()
    {
        var files = Directory.GetFiles(PathSettings.MaterialPath, "*.material");
        var steel = Steel;

        Assert.Contains(files, f => Path.GetFileName(f) == steel.FileName);
        Assert.Same(steel, MaterialService.Default.GetMaterialById(steel.ID));
        Assert.Same(steel, MaterialService.Default.GetMaterialById(steel.ID.ToString()));
        Assert.Null(MaterialService.Default.GetMaterialById("Steel"));
        Assert.Equal(2.6, steel.GetBendRadius(90));
        Assert.Equal(10, steel.GetOverbend(164));
        Assert.Equal("Alublech", MaterialService.Default.FindMaterialByRawMaterialAndThickness("aluminium", 1.0).Name);
    }

    [Fact]
    public void MachineDataIsStoredInItsSqliteFile()
    {
        var data = DataService.Default;
        var state = DateTime.Now.Ticks;
        var profileName = Guid.NewGuid().ToString();

        data.Initialize();
        data.SetValue(VariableName.MachineState, state);
        data.SetProductionData(new ProductionData { ProfileName = profileName, Seconds = 42, MaterialName = "Stahlblech", Width = 250, Length = 2000 });

        var dbFile = $"{PathSettings.DataPath}\\seltevik.db";
        Assert.True(File.Exists(dbFile));
        using var connection = new SqliteConnection($"Data Source={dbFile}");
        connection.Open();
        Assert.Equal(3L, Scalar(connection, "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name IN ('__VersionHistory','ValueTable','Production')"));
        Assert.Equal(state, Scalar(connection, "SELECT value FROM ValueTable WHERE name='MachineState' ORDER BY ts DESC LIMIT 1"));
        Assert.Equal(42L, Scalar(connection, $"SELECT seconds FROM Production WHERE profile='{profileName}'"));
    }

    [Fact]
    public void MachineStateIsWrittenOnlyWhenItChanges()
    {
        var data = DataService.Default;
        var state = DateTime.Now.Ticks + 1;
        data.Initialize();
        using var connection = new SqliteConnection($"Data Source={PathSettings.DataPath}\\seltevik.db");
        connection.Open();

        data.SetValue(VariableName.MachineState, state);
        Thread.Sleep(5);
        data.SetValue(VariableName.MachineState, state);

        Assert.Equal(1L, Scalar(connection, $"SELECT COUNT(*) FROM ValueTable WHERE value={state}"));
    }

    [Fact]
    public void AdminAccessRefusesAWrongCode()
    {
        var access = AccessService.Default;

        access.GetTemporaryAccess(1234, 999999);

        Assert.Equal(UserRole.Operator, access.Role);
        Assert.False(access.AdminEnabled);
    }

    private static long Scalar(SqliteConnection connection, string sql)
    {
        using var command = new SqliteCommand(sql, connection);
        return (long)command.ExecuteScalar();
    }
}
