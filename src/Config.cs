/*
 * The settings of the appSettings section of WorkDrive.exe.config. A setting that is missing reads
 * as Undefined; a relative path is taken from the folder of the program.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;

public static class Config
{
    public const string Undefined = "";

    public static string PopulateSource { get; } = GetPath("PopulateSource");

    public static string PopulateTarget { get; } = GetPath("PopulateTarget");

    public static string ToolsPath { get; } = GetPath("ToolsPath");

    public static bool PopulateSkipDataDubbings { get; } = GetFlag("PopulateSkipDataDubbings");

    public static bool PopulateSkipDataTerrainLayers { get; } = GetFlag("PopulateSkipDataTerrainLayers");

    public static string WorkDirPath { get; set; } = GetPath("WorkDirPath");

    public static char WorkDriveLetter { get; set; } = GetValue("WorkDriveLetter").FirstOrDefault();

    /// <summary>
    /// Pairs of { target, source }, written as target|source;target|source.
    /// </summary>
    public static string[][] SymbolicLinksList { get; } = ParseLinks(GetValue("SymbolicLinksList"));

    public static string BuldozerTarget { get; } = GetPath("BuldozerTarget");

    public static string AppSteamCmd { get; } = GetPath("AppSteamCmd");

    public static string App7Z { get; } = GetPath("App7Z");

    internal static string[][] ParseLinks(string list)
    {
        return list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(link => link.Split('|').Select(path => path.Trim()).ToArray())
            .ToArray();
    }

    private static string GetValue(string key)
    {
        return ConfigurationManager.AppSettings[key] ?? Undefined;
    }

    private static string GetPath(string key)
    {
        var value = GetValue(key);
        return value == Undefined ? value : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value);
    }

    private static bool GetFlag(string key)
    {
        bool flag;
        return bool.TryParse(GetValue(key), out flag) && flag;
    }
}
