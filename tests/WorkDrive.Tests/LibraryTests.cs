/*
 * Tests call the program's own classes in-process: switch parsing, the link list, symbolic links,
 * drive mapping, elevation checks, archive headers, property files, mod folders, small helpers,
 * the registry Run key, SteamCmd and embedded images. Tests that touch disk make their own folder
 * with TempFolder, build inputs with Sandbox.WritePbo and delete the folder at the end. Switch
 * parsing writes static fields on Config, ExtractData and Program, and the same test reads them
 * straight back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using LibCommon.Extension_methods;
using LibCommon.Helpers;
using Microsoft.OneCode.Utilities;
using Microsoft.Win32;
using WorkDrive;
using WorkDrive.Modules;
using Xunit;

/// <summary>
/// The parts the jobs rest on, called in-process as the program joins them.
/// </summary>
public class LibraryTests
{
    /// <summary>
    /// Each call makes a new folder under the system temp path, named "wd" plus a dash-free GUID,
    /// so tests never share a folder, and returns its full path.
    /// </summary>
    private static string TempFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wd" + Guid.NewGuid().ToString("N"))).FullName;
    }

    [Fact]
    public void SwitchParsingTakesValuesAndRefusesUnknownOrIncompleteSwitches()
    {
        // A valid call returns true and, as a side effect, stores the letter and path given after
        // /mount and the archive path given after /extractArchive in static fields.
        Assert.True(Program.ParseSwitches(new[] { "/mount", "Q", "/tmp/work", "/extractArchive", "/tmp/a.pbo", "/NOWARNINGS" }));
        Assert.Equal('Q', Config.WorkDriveLetter);
        Assert.Equal("/tmp/work", Config.WorkDirPath);
        Assert.Equal("/tmp/a.pbo", ExtractData.SingleArchive);
        Assert.True(Program.PDriveMount && Program.NoWarnings);
        // /mount needs both a letter and a path, and /extractArchive needs a path, so a switch cut
        // short returns false, as does any switch the parser does not know.
        Assert.False(Program.ParseSwitches(new[] { "/mount", "Q" }));
        Assert.False(Program.ParseSwitches(new[] { "/extractArchive" }));
        Assert.False(Program.ParseSwitches(new[] { "/unknown" }));
    }

    [Fact]
    public void SymbolicLinksListGivesTargetSourcePairs()
    {
        // Entries are split on ';' and each entry on '|' into target and source, with spaces
        // around each part trimmed; the empty entry after the trailing ';' yields no pair.
        var links = Config.ParseLinks(" P:\\a | C:\\src_a ;P:\\b|C:\\src_b;");
        Assert.Equal(new[] { new[] { "P:\\a", "C:\\src_a" }, new[] { "P:\\b", "C:\\src_b" } }, links);
    }

    [Fact]
    public void UnlinkRemovesLinksAndLeavesPlainFolders()
    {
        var root = TempFolder();
        Directory.CreateDirectory(root + "/src");
        Directory.CreateDirectory(root + "/plain");
        var links = Config.ParseLinks($"{root}/link|{root}/src;{root}/plain|{root}/src");
        Assert.True(SymbolicLink.Create(links[0]));
        // A second Create for a link that already exists returns false.
        Assert.False(SymbolicLink.Create(links[0]));
        Assert.True(SymbolicLink.Delete(links[0][0]));
        Assert.False(Directory.Exists(links[0][0]));
        // The second pair's target is an ordinary folder, so Delete returns false and the folder
        // stays.
        Assert.False(SymbolicLink.Delete(links[1][0]));
        Assert.True(Directory.Exists(links[1][0]));
        Directory.Delete(root, true);
    }

    [Fact]
    public void MappingAndElevationGoThroughTheNativeCalls()
    {
        var root = TempFolder();
        // WORKDRIVE_DOSDEVICES points drive mappings at a folder inside this test's temp tree;
        // asking for Q before it is mapped throws Win32Exception.
        Environment.SetEnvironmentVariable("WORKDRIVE_DOSDEVICES", root + "/dosdevices");
        Directory.CreateDirectory(root + "/dosdevices");
        Assert.Throws<System.ComponentModel.Win32Exception>(() => Subst.GetDriveMapping('Q'));
        Subst.MapDrive('Q', root);
        Assert.Equal(root, Subst.GetDriveMapping('Q'));
        Subst.UnmapDrive('Q');
        // Both elevation checks are expected to be true only when the tests run as root.
        Assert.Equal(Environment.UserName == "root", LibCommon.Helpers.Windows.IsProcessElevated());
        Assert.Equal(Environment.UserName == "root", LibCommon.Helpers.Windows.IsRunAsAdmin());
        Directory.Delete(root, true);
    }

    [Fact]
    public void PboHeaderPropertiesTypeAndFileList()
    {
        var root = TempFolder();
        var files = new Dictionary<string, byte[]> { { "a.txt", new byte[3] }, { "b\\c.txt", new byte[5] } };
        // Sandbox.WritePbo always writes "dayz" as the product; the second archive has an .ebo
        // extension under addons.
        Sandbox.WritePbo(root + "/dta/core.pbo", "scripts", "1.2", files);
        Sandbox.WritePbo(root + "/addons/map_chernarus_data_layers.ebo", "dz\\map", "2", files);
        using (var pbo = new PBO(root + "/dta/core.pbo", true))
        {
            // Prefix, product and version come from the header pairs that WritePbo wrote.
            Assert.Equal(new[] { "scripts", "dayz", "1.2" }, new[] { pbo.Prefix, pbo.Product, pbo.Version });
            // core.pbo lies in a dta folder and is expected to be EnfusionCore, while the Theory
            // below expects an addons/core.pbo to be Any.
            Assert.Equal(PBO.Type.EnfusionCore, pbo.AddonType);
            Assert.False(pbo.Encrypted);
            Assert.Equal(new[] { "a.txt", "b\\c.txt" }, pbo.FileList);
        }
        using (var pbo = new PBO(root + "/addons/map_chernarus_data_layers.ebo", true))
        {
            Assert.Equal(PBO.Type.MapDataLayers, pbo.AddonType);
            // The .ebo archive is expected to be reported as encrypted with an empty file list,
            // although WritePbo wrote the same two entries into it.
            Assert.True(pbo.Encrypted);
            Assert.Empty(pbo.FileList);
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void PropertyFileKeepsKnownKeysWithOneEqualsSign()
    {
        var file = Path.Combine(TempFolder(), "a.txt");
        PBO.WritePropertyFile(file, "dz\\data", "dayz", "1.0");
        // "version=2=3" has two equals signs and is expected to be ignored, so version stays 1.0;
        // "PRODUCT=game" is expected to replace "dayz", so keys match regardless of case and a
        // later line wins.
        File.AppendAllText(file, "version=2=3\nPRODUCT=game\n");
        Assert.Equal(new[] { "dz\\data", "game", "1.0", "" }, PBO.ParsePropertyFile(file));
        // A missing file gives four empty strings.
        Assert.Equal(new[] { "", "", "", "" }, PBO.ParsePropertyFile(file + ".missing"));
    }

    /// <summary>
    /// The names overlap: "map_altis_data_layers" also fits the MapData and Map patterns, so the
    /// expected types hold only if the most specific pattern is tried first; a name that fits none
    /// gives Any.
    /// </summary>
    [Theory]
    [InlineData("map_altis_data_layers", PBO.Type.MapDataLayers)]
    [InlineData("map_altis_data", PBO.Type.MapData)]
    [InlineData("map_altis", PBO.Type.Map)]
    [InlineData("weapons_pistols", PBO.Type.Assets)]
    [InlineData("dubbing_radio", PBO.Type.Dubbing)]
    [InlineData("core", PBO.Type.Any)]
    public void AddonTypeTakesTheFirstMatchingPattern(string name, PBO.Type type)
    {
        var root = TempFolder();
        Sandbox.WritePbo($"{root}/addons/{name}.pbo", "x", "1", new Dictionary<string, byte[]>());
        using (var pbo = new PBO($"{root}/addons/{name}.pbo"))
            Assert.Equal(type, pbo.AddonType);
        Directory.Delete(root, true);
    }

    [Fact]
    public void ModDirListsArchivesOfItsAddonsOrDtaFolder()
    {
        var root = TempFolder();
        Sandbox.WritePbo(root + "/mod/addons/a.pbo", "a", "1", new Dictionary<string, byte[]>());
        Sandbox.WritePbo(root + "/mod/dta/b.pbo", "b", "1", new Dictionary<string, byte[]>());
        File.WriteAllText(root + "/mod/addons/a.bisign", "");
        // The .bisign file beside a.pbo is expected to stay out of Content, which lists only the
        // archive.
        var mod = new ModDir(root + "/mod", true);
        Assert.True(mod.IsValid);
        Assert.Equal(root + "/mod/addons", mod.AddonPath);
        Assert.Equal(new[] { root + "/mod/addons/a.pbo" }, mod.Content);
        // Built from the dta subfolder, ModDir is expected to report the parent folder as Path and
        // the parent's folder name as ModName.
        var dta = new ModDir(root + "/mod/dta");
        Assert.Equal(root + "/mod", dta.Path);
        Assert.Equal("mod", dta.ModName);
        Assert.Single(dta.Content);
        // A folder with neither addons nor dta is invalid and lists nothing.
        var plain = new ModDir(Directory.CreateDirectory(root + "/plain").FullName, true);
        Assert.False(plain.IsValid);
        Assert.Empty(plain.Content);
        Directory.Delete(root, true);
    }

    /// <summary>
    /// NoInlining keeps this method as a frame of its own for the stack-based parameter lookup;
    /// both helper classes are expected to give the parameter name followed by its type name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string[] ParametersOf(string path = null)
    {
        return new[] { LibCommon.Helpers.MethodHelpers.GetCurrentParameters(1), global::MethodHelpers.GetCurrentParameters(1) };
    }

    [Fact]
    public void HelpersAnswerForMissingPathsNullDefaultsEnumNamesAndFailedCopies()
    {
        Assert.False("/missing/folder".ToDirectoryInfo().Exists);
        Assert.False("/missing/file.txt".ToFileInfo().Exists);
        Assert.Equal(new[] { "pathSystem.String", "pathSystem.String" }, ParametersOf());
        // The Game enum is expected to have exactly one name, Arma3.
        Assert.Equal(new[] { "Arma3" }, EnumHelpers.GetNames<GameHelpers.Game>());
        var root = TempFolder();
        File.WriteAllText(root + "/a.txt", "new");
        File.WriteAllText(root + "/b.txt", "old");
        // The FileShare.None handle keeps b.txt locked, so the copy is expected to return false
        // rather than throw.
        using (new FileStream(root + "/b.txt", FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.False(FileSystem.FileSys.FileCopy(root + "/a.txt", root + "/b.txt"));
        Directory.Delete(root, true);
    }

    [Fact]
    public void StartUpItemsLiveInTheRunKey()
    {
        // The Run key is created first so AddStartUpItem has a key to write to; Dispose only
        // closes the handle.
        Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Dispose();
        LibCommon.Helpers.Windows.AddStartUpItem("WorkDriveTest", "/tmp/WorkDrive.exe", "/mount");
        Assert.True(LibCommon.Helpers.Windows.IsStartUpItem("WorkDriveTest"));
        LibCommon.Helpers.Windows.RemovetartUpItem("WorkDriveTest");
        Assert.False(LibCommon.Helpers.Windows.IsStartUpItem("WorkDriveTest"));
    }

    [Fact]
    public void SteamCmdInstallEndsAtOnceWhenInstalled()
    {
        // An empty steamcmd.exe in Config.AppSteamCmd is expected to make Install return true at
        // once.
        Directory.CreateDirectory(Config.AppSteamCmd);
        File.WriteAllText(Path.Combine(Config.AppSteamCmd, "steamcmd.exe"), "");
        Assert.True(SteamCmd.Install());
    }

    [Fact]
    public void ResourcesGiveTheirImages()
    {
        // Each image accessor is called and must return a non-null bitmap.
        Assert.NotNull(LibCommon.Resources.ico_default());
        foreach (var image in new Func<System.Drawing.Bitmap>[] { LibCommon.Resources.img_btn_folder, LibCommon.Resources.img_btn_help, LibCommon.Resources.img_btn_info,
            LibCommon.Resources.img_taskCanceled, LibCommon.Resources.img_taskFailed, LibCommon.Resources.img_taskPlanned, LibCommon.Resources.img_taskSucceeded })
            Assert.NotNull(image());
    }
}
