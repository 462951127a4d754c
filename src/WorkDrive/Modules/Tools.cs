/*
 * Runs external command-line tools from the tools folder and returns their exit codes. Each nested
 * class builds an argument array and passes it, with a working directory under Config.ToolsPath,
 * to the private ToolProcess launcher. The launcher starts the process and can forward its stdout
 * and stderr lines to the logger. It then blocks until the process exits. CfgConvert.BinToText
 * treats exit code 0 as success before it deletes its source file.
 */
using System;
using System.Diagnostics;
using System.IO;
using LibCommon;
using LibCommon.Extension_methods;

namespace WorkDrive.Modules {
    internal class Tools {

        /// <summary>
        /// Launch a process, using ToolProcess function considering a working dir is the same as for the process
        /// </summary>
        private static int ToolProcess(string fileName, string[] args, bool elevation = false, bool createNoWindow = false)
        {
            // A missing file returns -1 without launching anything. Otherwise the path is split
            // into name and folder, so the tool runs with its own folder as working directory.
            if (!File.Exists(fileName)) return -1;
            var fi = new FileInfo(fileName);
            return ToolProcess(fi.Name, fi.DirectoryName, args, elevation, createNoWindow, false);
        }
        private static int ToolProcess(string fileName, string workingDir, string[] args, bool elevation = false, bool createNoWindow = false, bool redirectStdOut = false, int maxExecTime = 0, bool displayOutput = true)
        {
            // A missing folder or executable only logs a warning, and the launch is still
            // attempted.
            if (!Directory.Exists(workingDir)) Logger.Log.Warn("Non existing working directory");

            if (!File.Exists(workingDir + "\\" + fileName)) Logger.Log.WarnFormat("Non existing exe: {0}", fileName);

            // Redirection needs UseShellExecute false, and without the shell the working directory
            // is not used to locate the executable. That is why FileName becomes the full path in
            // that case. The args are joined with single spaces, so an empty element leaves an
            // extra space in the command line.
            var info = new ProcessStartInfo
            {
                Verb = (elevation) ? "runas" : "",
                FileName = (redirectStdOut)?( workingDir + "\\" + fileName):fileName,
                WorkingDirectory = workingDir,
                Arguments = String.Join(" ", args),
                RedirectStandardOutput = redirectStdOut,
                RedirectStandardError = redirectStdOut,
                UseShellExecute = !redirectStdOut,
                CreateNoWindow = redirectStdOut
            };
            using var toolProc = new Process { StartInfo = info , EnableRaisingEvents = true};
            if (redirectStdOut)
            {
                // These handlers receive one line per event, and a null line marks end of stream,
                // which IsNullOrEmpty filters out.
                toolProc.OutputDataReceived += (sender, e) =>
                {
                    if(displayOutput && !e.Data.IsNullOrEmpty()) Logger.Log.InfoFormat("{0}", e.Data);
                };

                toolProc.ErrorDataReceived += (sender, e) =>
                {
                    if (!e.Data.IsNullOrEmpty()) Logger.Log.ErrorFormat("{0}", e.Data);
                };
            }


            // format trace string
            var traceRun = string.Format("FileName: {0}\n\tWorkingDirectory: {1}\n\tArguments: {2}\n\tVerb: {3}\n\tRedirectStandardOutput: {4}\n\tUseShellExecute: {5}",
                info.FileName, info.WorkingDirectory, info.Arguments, info.Verb, info.RedirectStandardOutput, info.UseShellExecute);
            Logger.Log.DebugFormat(traceRun);

            try
            {
                toolProc.Start();
                if (redirectStdOut)
                {
                    // The asynchronous reads can only begin after Start has succeeded.
                    toolProc.BeginOutputReadLine();
                    toolProc.BeginErrorReadLine();
                }
            }
            catch (Exception e)
            {
                Error.Fatal(traceRun, e);
            }

            // maxExecTime is in milliseconds and only controls a warning. With ApplyDefault's
            // 3000, a tool still running after 3 s logs "longer than usual", and the wait below
            // then continues with no limit.
            if (maxExecTime != 0)
            {
                if (!toolProc.WaitForExit(maxExecTime))
                {
                    if (!toolProc.HasExited)
                    {
                        if (displayOutput) Logger.Log.WarnFormat("{0} is longer than usual...", fileName);
                    }
                }
            }
            // The parameterless wait also lets the redirected output drain before the readers are
            // cancelled.
            toolProc.WaitForExit();
            if (redirectStdOut)
            {
                toolProc.CancelOutputRead();
                toolProc.CancelErrorRead();
            }


            // ProcessTool result
            if(displayOutput) Logger.Log.DebugFormat("Exit code for {0}: {1}",fileName, toolProc.ExitCode);
            return toolProc.ExitCode;

        }

        internal class BuldozerConfigurator {
            // Unconditional launch of Buldozer configurator 
            internal static int Run() {
                // The first argument depends on the source app id; when it does not match, an
                // empty argument is passed. Default flags mean shell execute, no redirection and
                // no time limit.
                return ToolProcess("BuldozerConfigurator.exe", Config.ToolsPath, new string[] { (Buldozer.GetSourceAppId() == "228820") ? "/developer" : "" });
            }

            internal static int ApplyDefault() {
                // Runs headless with output redirected and a 3 s warning threshold. The target is
                // quoted so a path with spaces survives the space join.
                return ToolProcess("BuldozerConfigurator.exe", Config.ToolsPath, new[] { (Buldozer.GetSourceAppId() == "228820") ? "/APEX" : "", "/NoUI", Config.BuldozerTarget.AddQuote() }, false, true, true, 3000);
            }

            internal static int ApplyDefaultNoP(string exePath)
            {
                // Same headless run, but with a caller-given executable path and no app-id switch.
                return ToolProcess("BuldozerConfigurator.exe", Config.ToolsPath, new[] { "/NoUI", exePath.AddQuote() }, false, true, true, 3000);
            }
        }

        internal class CfgConvert {
            internal static int BinToText(string source, string destination = "", bool rmSource = false, bool processDirectory = false, bool displayOutput = true) {
                // exclude textheader directory
                if (source.Contains("texheaders")) return 0;

                // Example: source C:\mod\config.bin gives C:\mod\config.cpp. Any other file name
                // converts in place, and rmSource is forced false so the only copy is not deleted.
                if (destination == "")
                {
                    var fi = source.ToFileInfo();
                    if (fi.Name == "config.bin") destination = fi.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(source) + ".cpp";
                    else
                    {
                        destination = source;
                        rmSource = false;
                    }
                }


                var cfgConvertArgs = new[] { "-txt", "-dst", destination.AddQuote(), source.AddQuote() };
                // In place, the "-dst" and destination slots are blanked, leaving "-txt" and the
                // quoted source.
                if (source == destination) cfgConvertArgs[1] = cfgConvertArgs[2] = "";
                var res = ToolProcess("CfgConvert.exe", Config.ToolsPath + "\\Bin\\CfgConvert", cfgConvertArgs, false, true, true, 4000, displayOutput);

                // The source is removed only when the tool exits with 0.
                if (rmSource & res == 0) File.Delete(source);
                return res;
            }
        }

        internal class BankRev
        {
            internal static int Extract(string destination, string packedFile, bool cleanup = false, bool fixPrefix = false, string propertyFileDest = "", bool displayOutput = true) {
                // override bankrev text file
                if (File.Exists(destination + "\\" + Path.GetFileNameWithoutExtension(packedFile) + ".txt")) {
                    try {
                        File.Delete(destination + "\\" + Path.GetFileNameWithoutExtension(packedFile) + ".txt");
                    }
                    catch (Exception) {
                    }
                }
                int res = ToolProcess("BankRev.exe", Config.ToolsPath + "\\bin\\PboUtils", new[] { "-f", destination.AddQuote(), "-prefix", packedFile.AddQuote() }, false, true, true, 4000, displayOutput);
                // PostExtract is called whatever exit code BankRev returned.
                PostExtract(destination, packedFile, cleanup, propertyFileDest);
                return res;
            }


            private static void PostExtract(string destination, string packedFile, bool cleanup, string propertyFileDest) {
            }
        }

    }
}
