/*
 * Makes sure the command-line Steam client exists in the configured folder, downloading and
 * unpacking it when needed. Install runs synchronously: it downloads the zip, extracts it with the
 * bundled 7-Zip, checks for the executable, then runs it once and waits. The paths come from
 * Config when the class is first used.
 */
namespace LibCommon.Helpers
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using log4net;
    using LibCommon.Extension_methods;

    using Path = System.IO.Path;

    public static class SteamCmd
    {
        private static readonly ILog _log = LogManager.GetLogger("");
        private static string _installDir = Config.AppSteamCmd;
        private static string _tempZip = Config.AppSteamCmd + @"\steamcmd.zip";

        public static bool Install()
        {
            // An existing executable short-circuits everything, so repeated calls return at once.
            if (File.Exists(_installDir + "\\steamcmd.exe"))
            {
                return true;
            }

            Console.WriteLine(@"SteamCmd is missing, downloading...");

            using WebClient client = new WebClient();
            // DownloadFile blocks until done and throws on network or write errors, so the
            // existence check below only covers the file not appearing.
            client.DownloadFile(new Uri(@"https://steamcdn-a.akamaihd.net/client/installer/steamcmd.zip"), _tempZip);

            if (!File.Exists(_tempZip))
            {
                return false;
            }

            _log.Info(@"Extracting data");

            // The 7-Zip arguments mean: x extracts with paths, -aoa overwrites existing files
            // without asking, and -o sends output to the install folder. The relative zip name
            // resolves against WorkingDirectory.
            using Process extractZip = new Process
                                 {
                                     StartInfo =
                                     {
                                         UseShellExecute = false,
                                         WorkingDirectory = _installDir,
                                         FileName = Path.Combine(
                                             Config.App7Z,
                                             @"7za.exe"),
                                         Arguments = $"x steamcmd.zip -aoa -o\"{_installDir}\""
                                     }
                                 };

            extractZip.Start();
            extractZip.WaitForExit();

            // A non-zero 7-Zip exit code is thrown as an exception rather than returned as false.
            if (extractZip.ExitCode != 0)
            {
                throw new Exception($"7zip exited with error code {extractZip.ExitCode}");
            }

            if (!File.Exists(_installDir + "\\SteamCmd.exe"))
            {
                Console.WriteLine(@"Missing {0}\SteamCmd.exe", _installDir);
                return false;
            }

            Console.WriteLine(@"Installing SteamCmd");

            // Runs the client once with an anonymous login followed by quit, started from the
            // install folder, and waits for it to end before reporting success.
            using Process p = new Process { StartInfo = { UseShellExecute = false, WorkingDirectory = _installDir, FileName = Path.Combine(_installDir, "SteamCmd.exe"), Arguments = @"+login anonymous +quit" } };
            p.Start();
            p.WaitForExit();

            Console.WriteLine(@"SteamCmd installed");

            return true;
        }
    }
}
