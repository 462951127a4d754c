/*
 * Runs the built program as its own Mono process for each test, through a fresh Sandbox, and
 * checks the exit code, the console text and the files it leaves behind. GameSandbox builds a
 * small game folder of archives made by Sandbox.WritePbo, which the extraction, purge and refresh
 * tests all start from. Tests that run several jobs in one sandbox depend on their order, because
 * each run sees the files the runs before it left. Each sandbox is disposed at the end of its
 * using block.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.OneCode.Utilities;
using Xunit;

/// <summary>
/// Each job run from the program's start, as WorkDrive.exe under Mono in its own sandbox.
/// </summary>
public class JobTests
{
    /// <summary>
    /// The caller owns the returned sandbox and disposes it. PopulateSkipDataDubbings is why
    /// dubbing_radio.pbo is not unpacked by /extractGameData. Passing withDta false leaves out
    /// dta/core.pbo, the case the invalid-folder test expects to end with exit code 2.
    /// </summary>
    private static Sandbox GameSandbox(bool withDta = true)
    {
        var sandbox = new Sandbox(new Dictionary<string, string> { { "PopulateSkipDataDubbings", "true" } });
        var game = sandbox.Path_("game");
        // The three archives share this one entry, and each archive's prefix decides where it
        // lands: prefix "dz\\characters\\heads" puts it at
        // work/dz/characters/heads/data/readme.txt.
        var files = new Dictionary<string, byte[]> { { "data\\readme.txt", Encoding.ASCII.GetBytes("hello") } };
        Sandbox.WritePbo(Path.Combine(game, "Addons", "characters_heads.pbo"), "dz\\characters\\heads", "1.0", files);
        // data.pbo holds only a binarized config.bin, which extraction is expected to turn into
        // config.cpp and not keep.
        Sandbox.WritePbo(Path.Combine(game, "Addons", "data.pbo"), "dz\\data", "1.0", new Dictionary<string, byte[]> { { "config.bin", Sandbox.RaPConfig() } });
        Sandbox.WritePbo(Path.Combine(game, "Addons", "dubbing_radio.pbo"), "dz\\dubbing_radio", "1.0", files);
        if (withDta)
            Sandbox.WritePbo(Path.Combine(game, "dta", "core.pbo"), "scripts", "1.0", files);
        // Mono's file names are case-sensitive, and the program names these folders in both cases.
        NativeMethods.CreateSymbolicLink(Path.Combine(game, "addons"), Path.Combine(game, "Addons"), 1u);
        Directory.CreateDirectory(sandbox.Path_("work/dz"));
        // The property files are checked through work/DZ and the unpacked folders through work/dz,
        // so both spellings must reach the same folder.
        NativeMethods.CreateSymbolicLink(sandbox.Path_("work/DZ"), sandbox.Path_("work/dz"), 1u);
        return sandbox;
    }

    [Fact]
    public void StartWithoutOrWithBadSwitchEndsWithUsage()
    {
        using (var sandbox = new Sandbox(new Dictionary<string, string>()))
        {
            // A run with no arguments prints usage and exits with 0, while an unknown switch exits
            // with 1.
            Assert.Equal(0, sandbox.Run(out var output));
            Assert.Contains("Usage", output);
            Assert.Equal(1, sandbox.Run(out output, "/bogus"));
            Assert.Contains("Unknown switch: /bogus", output);
        }
    }

    [Fact]
    public void MountAndUnmountTheWorkDrive()
    {
        using (var sandbox = new Sandbox(new Dictionary<string, string>()))
        {
            // The marker shows that the mapping leads to the work folder and not merely that a
            // mapping exists.
            Directory.CreateDirectory(sandbox.Path_("work/marker"));
            var mapping = sandbox.Path_("dosdevices/P:");
            Assert.Equal(0, sandbox.Run(out var output, "/mount"));
            Assert.True(Directory.Exists(mapping + "/marker"));
            // Mounting when already mounted still exits with 0 and keeps the same mapping.
            Assert.Equal(0, sandbox.Run(out output, "/mount"));
            Assert.True(Directory.Exists(mapping + "/marker"));
            Assert.Equal(0, sandbox.Run(out output, "/unmount"));
            Assert.False(Directory.Exists(mapping));
            // Only the message of a second unmount is checked, not its exit code.
            sandbox.Run(out output, "/unmount");
            Assert.Contains("was not mounted", output);
        }
    }

    [Fact]
    public void RefreshLinksCreatesTheLinksWhoseSourceExists()
    {
        var root = Path.Combine(Path.GetTempPath(), "wd" + System.Guid.NewGuid().ToString("N"));
        // Entries are split on ';' and each is "target|source". The third source is never created,
        // so that link alone fails and the run exits with 1.
        var links = $"{root}/a|{root}/src_a;{root}/b|{root}/src_b;{root}/c|{root}/missing";
        using (var sandbox = new Sandbox(new Dictionary<string, string> { { "SymbolicLinksList", links } }))
        {
            Directory.CreateDirectory(root + "/src_a/x");
            Directory.CreateDirectory(root + "/src_b");
            Assert.Equal(1, sandbox.Run(out var output, "/refreshLinks"));
            Assert.True(Directory.Exists(root + "/a/x"));
            Assert.True(Directory.Exists(root + "/b"));
            Assert.False(Directory.Exists(root + "/c"));
            Assert.Contains("1 link returned in error", output);
            // The two links are deleted on their own before the root is deleted recursively.
            Directory.Delete(root + "/a");
            Directory.Delete(root + "/b");
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void ExtractGameDataUnpacksConvertsAndSkipsDubbings()
    {
        using (var sandbox = GameSandbox())
        {
            Assert.Equal(0, sandbox.Run(out var output, "/extractGameData", "/noWarnings"));
            Assert.Equal("hello", File.ReadAllText(sandbox.Path_("work/dz/characters/heads/data/readme.txt")));
            Assert.Contains("requiredVersion = 0.5;", File.ReadAllText(sandbox.Path_("work/dz/data/config.cpp")));
            Assert.False(File.Exists(sandbox.Path_("work/dz/data/config.bin")));
            // Each archive gets a property file named after it, holding the version from its
            // header.
            Assert.Contains("version=1.0", File.ReadAllText(sandbox.Path_("work/DZ/data.txt")));
            Assert.True(File.Exists(sandbox.Path_("work/dz/data/rap.txt")));
            Assert.True(File.Exists(sandbox.Path_("work/scripts/data/readme.txt")));
            Assert.False(Directory.Exists(sandbox.Path_("work/dz/dubbing_radio")));

            // A second run over unchanged archives reports them as up to date instead of
            // extracting them again.
            Assert.Equal(0, sandbox.Run(out output, "/extractGameData", "/noWarnings"));
            Assert.Contains("characters_heads - Data seems to be up to date", output);
        }
    }

    [Fact]
    public void ExtractEnfusionDataTakesDtaAlone()
    {
        using (var sandbox = GameSandbox())
        {
            // /extractEnfData unpacks only the dta archive: the scripts output exists and dz/data
            // does not.
            Assert.Equal(0, sandbox.Run(out var output, "/extractEnfData", "/noWarnings"));
            Assert.True(File.Exists(sandbox.Path_("work/scripts/data/readme.txt")));
            Assert.False(Directory.Exists(sandbox.Path_("work/dz/data")));
        }
    }

    [Fact]
    public void ExtractArchiveTakesThatFileAlone()
    {
        using (var sandbox = GameSandbox())
        {
            // A named archive is unpacked even when it is a dubbing archive that /extractGameData
            // would skip.
            Assert.Equal(0, sandbox.Run(out var output, "/extractArchive", sandbox.Path_("game/Addons/dubbing_radio.pbo")));
            Assert.True(File.Exists(sandbox.Path_("work/dz/dubbing_radio/data/readme.txt")));
            Assert.False(Directory.Exists(sandbox.Path_("work/dz/data")));
        }
        // A tool that writes more to its error stream than a pipe holds.
        var tools = Path.Combine(Path.GetTempPath(), "wd" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tools + "/bin/PboUtils");
        File.WriteAllText(tools + "/bin/PboUtils/BankRev.exe", "#!/bin/sh\nyes 'BankRev warning' | head -n 10000 >&2\n");
        // The script must be executable for the program to start it.
        System.Diagnostics.Process.Start("chmod", "+x " + tools + "/bin/PboUtils/BankRev.exe").WaitForExit();
        using (var sandbox = new Sandbox(new Dictionary<string, string> { { "ToolsPath", tools } }))
        {
            // An archive with no entries is enough, since only the tool's output is checked.
            Sandbox.WritePbo(sandbox.Path_("game/Addons/data.pbo"), "dz\\data", "1.0", new Dictionary<string, byte[]>());
            Assert.Equal(0, sandbox.Run(out var output, "/extractArchive", sandbox.Path_("game/Addons/data.pbo")));
            Assert.Contains("ERROR BankRev warning", output);
        }
        Directory.Delete(tools, true);
    }

    [Fact]
    public void PurgeDeletesTheExtractedFoldersAndRefreshExtractsAgain()
    {
        using (var sandbox = GameSandbox())
        {
            sandbox.Run(out var output, "/extractGameData", "/noWarnings");
            // Purging removes both the unpacked folders and the property files, so the refresh
            // that follows has to extract from scratch.
            Assert.Equal(0, sandbox.Run(out output, "/purgeGameData", "/noWarnings"));
            Assert.False(Directory.Exists(sandbox.Path_("work/dz/data")));
            Assert.False(File.Exists(sandbox.Path_("work/DZ/data.txt")));

            Assert.Equal(0, sandbox.Run(out output, "/refreshGameData"));
            Assert.True(File.Exists(sandbox.Path_("work/dz/data/config.cpp")));
        }
    }

    [Fact]
    public void ExtractFromAnInvalidGameFolderEndsWithAnError()
    {
        using (var sandbox = GameSandbox(withDta: false))
        {
            // Without the dta archive the game folder is judged invalid, and the run exits with 2.
            Assert.Equal(2, sandbox.Run(out var output, "/extractGameData", "/noWarnings"));
            Assert.Contains("The game directory is invalid", output);
        }
    }
}
