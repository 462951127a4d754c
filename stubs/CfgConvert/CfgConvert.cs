/*
 * Stand-in for the game's config converter CfgConvert.exe, which can't be had on these machines.
 * CfgConvert.exe -txt -dst "dest" "src" (or -txt "src" to convert in place) turns a binarized
 * config (raP) into config text. A raP file starts with "\0raP", three 32-bit integers (0, 8, the
 * offset of the enum table) and the root class body. A class body is its base class name (NUL
 * ended), a compressed entry count (7 bits a byte, low bits first) and the entries, each starting
 * with its kind: 0 class (name, offset of its body), 1 value (type 0 string, 1 float, 2 int, then
 * name and value), 2 array (name, array), 3 extern class, 4 delete class (name), 5 array added to
 * (flag, name, array). An array is a compressed count of elements, each a type (0 string,
 * 1 float, 2 int, 3 array) and its value.
 * Exit code 0 when done, 1 on wrong arguments, 2 on a file that isn't raP.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

internal static class CfgConvert
{
    private static int Main(string[] args)
    {
        var files = args.Where(arg => arg != "" && !arg.StartsWith("-")).ToArray();
        if (!args.Contains("-txt") || files.Length == 0 || files.Length > 2)
        {
            Console.Error.WriteLine("Usage: CfgConvert -txt [-dst \"dest\"] \"src\"");
            return 1;
        }
        var source = files[files.Length - 1].Replace('\\', Path.DirectorySeparatorChar);
        var destination = files[0].Replace('\\', Path.DirectorySeparatorChar);

        string text;
        try
        {
            using (var br = new BinaryReader(File.OpenRead(source), Encoding.ASCII))
            {
                if (br.ReadInt32() != 0x50617200) throw new InvalidDataException("no raP signature");
                br.ReadBytes(12);
                var output = new StringBuilder();
                WriteClassBody(br, output, 0);
                text = output.ToString();
            }
        }
        catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException)
        {
            Console.Error.WriteLine("{0} is not a valid raP file: {1}", source, e.Message);
            return 2;
        }
        File.WriteAllText(destination, text);
        Console.WriteLine("Converted {0} to {1}", source, destination);
        return 0;
    }

    private static void WriteClassBody(BinaryReader br, StringBuilder output, int depth)
    {
        ReadString(br);
        var indent = new string('\t', depth);
        for (var count = ReadCompressedInt(br); count > 0; count--)
        {
            var kind = br.ReadByte();
            switch (kind)
            {
                case 0:
                    var name = ReadString(br);
                    var offset = br.ReadInt32();
                    var back = br.BaseStream.Position;
                    br.BaseStream.Position = offset;
                    var baseName = ReadString(br);
                    output.AppendFormat("{0}class {1}{2}\r\n{0}{{\r\n", indent, name, baseName == "" ? "" : ": " + baseName);
                    br.BaseStream.Position = offset;
                    WriteClassBody(br, output, depth + 1);
                    output.AppendFormat("{0}}};\r\n", indent);
                    br.BaseStream.Position = back;
                    break;
                case 1:
                    var type = br.ReadByte();
                    output.AppendFormat("{0}{1} = {2};\r\n", indent, ReadString(br), ReadValue(br, type));
                    break;
                case 2:
                    output.AppendFormat("{0}{1}[] = {2};\r\n", indent, ReadString(br), ReadValue(br, 3));
                    break;
                case 3:
                    output.AppendFormat("{0}class {1};\r\n", indent, ReadString(br));
                    break;
                case 4:
                    output.AppendFormat("{0}delete {1};\r\n", indent, ReadString(br));
                    break;
                case 5:
                    br.ReadInt32();
                    output.AppendFormat("{0}{1}[] += {2};\r\n", indent, ReadString(br), ReadValue(br, 3));
                    break;
                default:
                    throw new InvalidDataException("unknown entry kind " + kind);
            }
        }
    }

    private static string ReadValue(BinaryReader br, byte type)
    {
        switch (type)
        {
            case 0:
                return "\"" + ReadString(br).Replace("\"", "\"\"") + "\"";
            case 1:
                return br.ReadSingle().ToString("R", CultureInfo.InvariantCulture);
            case 2:
                return br.ReadInt32().ToString(CultureInfo.InvariantCulture);
            case 3:
                var count = ReadCompressedInt(br);
                var items = new string[count];
                for (var i = 0; i < count; i++) items[i] = ReadValue(br, br.ReadByte());
                return "{" + string.Join(",", items) + "}";
            default:
                throw new InvalidDataException("unknown value type " + type);
        }
    }

    private static int ReadCompressedInt(BinaryReader br)
    {
        int value = 0, shift = 0;
        byte b;
        do
        {
            b = br.ReadByte();
            value |= (b & 0x7F) << shift;
            shift += 7;
        } while ((b & 0x80) != 0);
        return value;
    }

    private static string ReadString(BinaryReader br)
    {
        var text = new StringBuilder();
        for (var b = br.ReadByte(); b != 0; b = br.ReadByte()) text.Append((char)b);
        return text.ToString();
    }
}
