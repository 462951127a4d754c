/*
 * Sandbox copies the files of the build directory into a fresh temp Root and saves a copy of
 * WorkDrive.exe.config whose appSettings values are replaced from the given dictionary. Run then
 * starts that copy under mono in Root, with drive mappings sent to Root/dosdevices, and returns
 * its exit code and output. WritePbo and RaPConfig build test inputs byte by byte; both use
 * WriteString for zero-terminated ASCII, and RaPConfig uses Patch to fill in class-body offsets
 * once they are known. Dispose removes the dosdevices entries and then all of Root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// A lowercase temp folder holding a copy of the built program with its own settings, and
/// writers of the game's archive (PBO) and binarized config (raP) formats.
/// </summary>
internal sealed class Sandbox : IDisposable
{
    /// <summary>
    /// The build directory is one level above the test assembly's base directory.
    /// </summary>
    internal static readonly string BuildDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));

    internal readonly string Root = Path.Combine(Path.GetTempPath(), "wd" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The caller's dictionary is changed: ToolsPath is added when absent. Only keys that already
    /// appear as add elements are applied; other keys are ignored.
    /// </summary>
    internal Sandbox(Dictionary<string, string> settings)
    {
        Directory.CreateDirectory(Path.Combine(Root, "dosdevices"));
        // Only top-level files are copied, so the tools folder is not; ToolsPath therefore
        // defaults to the build's own tools folder.
        foreach (var file in Directory.GetFiles(BuildDirectory))
            File.Copy(file, Path.Combine(Root, Path.GetFileName(file)));
        if (!settings.ContainsKey("ToolsPath"))
            settings["ToolsPath"] = Path.Combine(BuildDirectory, "tools");
        var config = XDocument.Load(Path.Combine(BuildDirectory, "WorkDrive.exe.config"));
        foreach (var add in config.Descendants("appSettings").Elements("add"))
            if (settings.ContainsKey((string)add.Attribute("key")))
                add.SetAttributeValue("value", settings[(string)add.Attribute("key")]);
        config.Save(Path.Combine(Root, "WorkDrive.exe.config"));
    }

    internal string Path_(string relative) => Path.Combine(Root, relative);

    internal int Run(out string output, params string[] args)
    {
        // Arguments are joined with single spaces and no quoting, so an argument holding a space
        // reaches the program as two.
        var info = new ProcessStartInfo("mono", "WorkDrive.exe " + string.Join(" ", args))
        {
            WorkingDirectory = Root,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // MONO_IOMAP=all has mono map path case and backslashes onto the file system.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["WORKDRIVE_DOSDEVICES"] = Path_("dosdevices");
        using (var process = Process.Start(info))
        {
            // Both streams are read asynchronously before waiting, so a full pipe buffer cannot
            // stall the child.
            var error = process.StandardError.ReadToEndAsync();
            var standard = process.StandardOutput.ReadToEndAsync();
            // After 60 seconds the process is killed; the second WaitForExit waits for it to end
            // so ExitCode can be read. Output is standard output followed by standard error.
            if (!process.WaitForExit(60000))
                process.Kill();
            process.WaitForExit();
            output = standard.Result + error.Result;
            return process.ExitCode;
        }
    }

    /// <summary>
    /// The header is a zero byte, a four-byte int, 16 zero bytes, then prefix, product and version
    /// name/value pairs closed by an empty string.
    /// </summary>
    internal static void WritePbo(string path, string prefix, string version, Dictionary<string, byte[]> entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var writer = new BinaryWriter(File.Create(path), Encoding.ASCII))
        {
            writer.Write((byte)0);
            writer.Write(0x56657273);
            writer.Write(new byte[16]);
            foreach (var text in new[] { "prefix", prefix, "product", "dayz", "version", version, "" })
                WriteString(writer, text);
            // Each entry is its name and five ints: 0, length, 0, 0, length; "a.txt" with 3 bytes
            // gives 0,3,0,0,3. An empty-named, zero-length entry closes the list, and the data
            // follow in the same order.
            foreach (var entry in entries.Concat(new[] { new KeyValuePair<string, byte[]>("", new byte[0]) }))
            {
                WriteString(writer, entry.Key);
                writer.Write(new[] { 0, entry.Value.Length, 0, 0, entry.Value.Length }.SelectMany(BitConverter.GetBytes).ToArray());
            }
            foreach (var entry in entries)
                writer.Write(entry.Value);
        }
    }

    /// <summary>
    /// class CfgPatches { class test { units[] = {"a",{1}}; requiredVersion = 0.5; }; class Base; delete Old; };
    /// </summary>
    internal static byte[] RaPConfig()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream, Encoding.ASCII);
        writer.Write(new byte[] { 0, (byte)'r', (byte)'a', (byte)'P', 0, 0, 0, 0, 8, 0, 0, 0, 0, 0, 0, 0 });
        WriteString(writer, "");
        writer.Write((byte)1);
        writer.Write((byte)0);
        WriteString(writer, "CfgPatches");
        // Each class body starts with an int placeholder that Patch later overwrites with the
        // stream position reached at that call.
        var patches = (int)stream.Position;
        writer.Write(0);
        Patch(stream, patches);
        WriteString(writer, "");
        writer.Write((byte)3);
        writer.Write((byte)0);
        WriteString(writer, "test");
        var test = (int)stream.Position;
        writer.Write(0);
        writer.Write((byte)3);
        WriteString(writer, "Base");
        writer.Write((byte)4);
        WriteString(writer, "Old");
        Patch(stream, test);
        WriteString(writer, "");
        writer.Write((byte)2);
        writer.Write((byte)2);
        WriteString(writer, "units");
        writer.Write(new byte[] { 2, 0, (byte)'a', 0, 3, 1, 2, 1, 0, 0, 0 });
        writer.Write((byte)1);
        writer.Write((byte)1);
        WriteString(writer, "requiredVersion");
        writer.Write(0.5f);
        return stream.ToArray();
    }

    /// <summary>
    /// Patch writes the current end position as an int at the given offset, then moves back to the
    /// end so writing goes on there.
    /// </summary>
    private static void Patch(MemoryStream stream, int at)
    {
        var end = stream.Position;
        stream.Position = at;
        stream.Write(BitConverter.GetBytes((int)end), 0, 4);
        stream.Position = end;
    }

    private static void WriteString(BinaryWriter writer, string text)
    {
        writer.Write(Encoding.ASCII.GetBytes(text + "\0"));
    }

    public void Dispose()
    {
        // Entries the program left in dosdevices are deleted one by one as files before the
        // recursive delete of Root.
        foreach (var link in Directory.GetFileSystemEntries(Path_("dosdevices")))
            File.Delete(link);
        Directory.Delete(Root, true);
    }
}
