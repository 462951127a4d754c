/*
 * Stand-in for the game's archive unpacker BankRev.exe, which can't be had on these machines.
 * BankRev.exe -f "dest" -prefix "file.pbo" unpacks the uncompressed entries of the PBO under
 * dest\<prefix>\ and writes the property file dest\<file>.txt (prefix=, product=, version=).
 * A PBO starts with an entry of empty name and method "Vers", then NUL-separated key/value
 * properties ending with an empty key, then entries (name, method, original size, reserved,
 * time, data size) ending with an empty one, then the entries' data in the same order.
 * Exit code 0 when done, 1 on wrong arguments, 2 on a file that isn't a PBO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal static class BankRev
{
    private const int Vers = 0x56657273;

    private static int Main(string[] args)
    {
        var dest = "";
        var file = "";
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "-f" && i + 1 < args.Length) dest = args[++i];
            else if (!args[i].StartsWith("-")) file = args[i];
        }
        if (dest == "" || file == "")
        {
            Console.Error.WriteLine("Usage: BankRev -f \"dest\" -prefix \"file.pbo\"");
            return 1;
        }
        dest = LocalPath(dest);
        file = LocalPath(file);

        try
        {
            using (var br = new BinaryReader(File.OpenRead(file), Encoding.ASCII))
            {
                if (ReadString(br) != "" || br.ReadInt32() != Vers) throw new InvalidDataException("no header entry");
                br.ReadBytes(16);

                var properties = new Dictionary<string, string>();
                for (var key = ReadString(br); key != ""; key = ReadString(br))
                    properties[key.ToLowerInvariant()] = ReadString(br);

                var entries = new List<Tuple<string, int, int>>();
                for (var name = ReadString(br); ; name = ReadString(br))
                {
                    var method = br.ReadInt32();
                    br.ReadBytes(12);
                    var size = br.ReadInt32();
                    if (name == "") break;
                    entries.Add(Tuple.Create(name, method, size));
                }

                string prefix;
                properties.TryGetValue("prefix", out prefix);
                var root = Path.Combine(dest, LocalPath(prefix ?? "").TrimStart(Path.DirectorySeparatorChar));
                foreach (var entry in entries)
                {
                    var data = br.ReadBytes(entry.Item3);
                    if (data.Length != entry.Item3) throw new InvalidDataException("truncated data of " + entry.Item1);
                    if (entry.Item2 != 0)
                    {
                        Console.WriteLine("Skipped compressed entry {0}", entry.Item1);
                        continue;
                    }
                    var path = Path.Combine(root, LocalPath(entry.Item1).TrimStart(Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, data);
                }

                string product, version;
                properties.TryGetValue("product", out product);
                properties.TryGetValue("version", out version);
                File.WriteAllLines(Path.Combine(dest, Path.GetFileNameWithoutExtension(file) + ".txt"),
                    new[] { "prefix=" + prefix, "product=" + product, "version=" + version });
                Console.WriteLine("Unpacked {0} entries of {1}", entries.Count, file);
            }
        }
        catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException)
        {
            Console.Error.WriteLine("{0} is not a valid PBO: {1}", file, e.Message);
            return 2;
        }
        return 0;
    }

    private static string LocalPath(string path)
    {
        return path.Replace('\\', Path.DirectorySeparatorChar);
    }

    private static string ReadString(BinaryReader br)
    {
        var text = new StringBuilder();
        for (var b = br.ReadByte(); b != 0; b = br.ReadByte()) text.Append((char)b);
        return text.ToString();
    }
}
