#if PROFILE_MODEL_BUILT
using Seltevik.App.Core;
using Seltevik.App.ProfileServices;
using Seltevik.App.Services;
using Seltevik.Config;
using Seltevik.Core.Material;
#endif

namespace Seltevik.Tests;

// Drafting, import, PDF and simulation run through the Eyeshot stand-in (WPF controls) and are checked by building;
// what the profile editor leaves to ProfileService is tested here.
public class DraftingTests
{
#if PROFILE_MODEL_BUILT // the profile model waits for App.xaml.cs (App.ToInch/ToMM/GetLocString): define it, or drop this line and its #endif, once both are in the build
    static DraftingTests()
    {
        if (MachineConfigService.Instance.ConfigData == null)
            MachineConfigService.Instance.LoadConfigurationFiles(Path.Combine(Directory.CreateTempSubdirectory("seltevik-drafting-config").FullName, "machine.config"));
        MaterialService.Default.LoadMaterial();
    }

    private static Profile NewProfile(string name)
    {
        var steel = MaterialService.Default.MaterialsCollection.First(m => m.RawMaterial == "Stahl");
        var profile = new Profile(name) { Material = steel.ID.ToString() };
        profile.AddSequenceLine(50, 0, 0);
        profile.AddSequenceLine(100, 90, 90);
        profile.AddSequenceLine(50, -90, 0);
        return profile;
    }

    [Fact]
    public void LeavingTheEditorSavesTheProfileAndItLoadsBack()
    {
        var dir = Directory.CreateTempSubdirectory("seltevik-drafting").FullName;
        ProfileService.Default.CurrentProfileReference = null;
        var profile = NewProfile("Gutter");

        ProfileService.Default.Save(profile, dir);
        var loaded = ProfileService.Default.Load(new FolderItem
        {
            Type = FileType.File,
            Description = "Gutter",
            FullName = Path.Combine(dir, "Gutter.profile"),
            Path = new SerializableDirectoryInfo(new DirectoryInfo(dir))
        });

        Assert.True(File.Exists(Path.Combine(dir, "Gutter.profex")));
        Assert.Equal(profile.Sequence.Select(s => (s.Length, s.Angle)), loaded.Sequence.Select(s => (s.Length, s.Angle)));
    }

    [Fact]
    public void DroppingAProfileOnAFolderMovesItsFile()
    {
        var dir = Directory.CreateTempSubdirectory("seltevik-drafting").FullName;
        var folder = Directory.CreateDirectory(Path.Combine(dir, "Roof")).FullName;
        var source = Path.Combine(dir, "Ridge.profile");
        File.WriteAllText(source, "{}");

        ProfileService.Default.Move(source, Path.Combine(folder, "Ridge.profile"));

        Assert.False(File.Exists(source));
        Assert.True(File.Exists(Path.Combine(folder, "Ridge.profile")));
    }
#endif
}
