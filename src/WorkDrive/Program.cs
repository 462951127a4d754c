using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WorkDrive.Modules;

namespace WorkDrive
{
	/// <summary>
	/// Reads the switches, runs the matching modules in order (drive, links, data) and waits for
	/// the background work before it exits: 0 on success, non-zero after an error or a dirty run.
	/// </summary>
	internal static class Program
	{
		internal const string ParentSwitch = "/hasParent";

		internal static bool NoWarnings;
		internal static bool ExtractEnfData;
		internal static bool ExtractGameData;
		internal static bool RefreshpGameData;
		internal static bool PDriveMount;
		internal static bool PDriveUnmount;
		internal static bool SymbolicLinkRefresh;
		internal static bool HasParent;
		internal static bool DirtyRun;

		internal static List<Thread> ThreadList = new List<Thread>();

		private static bool _linkFolders;
		private static bool _unlinkFolders;
		private static bool _purgeData;
		private static bool _userCancel;

		private const string Usage = "Usage: WorkDrive.exe [/mount [letter \"path\"]] [/unmount] [/linkFolders] [/unlinkFolders] [/refreshLinks]"
			+ " [/extractGameData] [/extractEnfData] [/extractArchive \"file.pbo\"] [/purgeGameData] [/refreshGameData] [/noWarnings]";

		/// <summary>
		/// Setting it to true ends the run.
		/// </summary>
		internal static bool UserCancel
		{
			get { return _userCancel; }
			set
			{
				_userCancel = value;
				if (!value) return;
				Logger.Log.Warn("Cancelled by the user.");
				Environment.Exit(1);
			}
		}

		[STAThread]
		internal static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Logger.Log.Info(Usage);
				return 0;
			}
			if (!ParseSwitches(args))
			{
				Logger.Log.Error(Usage);
				return 1;
			}

			if (PDriveUnmount)
				PDrive.Unmount();
			if (PDriveMount && !PDrive.Mount())
				DirtyRun = true;
			if (_unlinkFolders || SymbolicLinkRefresh)
				SymbolicLink.Delete();
			if (_linkFolders || SymbolicLinkRefresh)
				SymbolicLink.Do();
			if (_purgeData || RefreshpGameData)
				PurgeData.Do();
			if ((ExtractGameData || ExtractEnfData || RefreshpGameData) && !ExtractData.Do())
				DirtyRun = true;
			if (ExtractData.SingleArchive != "" && ExtractData.ExtractPBO() != 0)
				DirtyRun = true;

			foreach (var thread in ThreadList)
				thread.Join();

			if (DirtyRun)
				Logger.Log.Warn("Work Drive ended with errors.");
			return DirtyRun ? 1 : 0;
		}

		/// <summary>
		/// Sets the flags of the switches; false on an unknown switch or a missing value.
		/// </summary>
		internal static bool ParseSwitches(string[] args)
		{
			var switches = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
			{
				{ "/mount", () => PDriveMount = true },
				{ "/unmount", () => PDriveUnmount = true },
				{ "/linkFolders", () => _linkFolders = true },
				{ "/unlinkFolders", () => _unlinkFolders = true },
				{ "/refreshLinks", () => SymbolicLinkRefresh = true },
				{ "/extractGameData", () => ExtractGameData = true },
				{ "/extractEnfData", () => ExtractEnfData = true },
				{ "/extractArchive", () => { } },
				{ "/purgeGameData", () => _purgeData = true },
				{ "/refreshGameData", () => RefreshpGameData = true },
				{ "/noWarnings", () => NoWarnings = true },
				{ ParentSwitch, () => HasParent = true }
			};
			Func<int, bool> isValue = i => i < args.Length && !switches.ContainsKey(args[i]);

			for (var i = 0; i < args.Length; i++)
			{
				if (!switches.ContainsKey(args[i]))
				{
					Logger.Log.ErrorFormat("Unknown switch: {0}", args[i]);
					return false;
				}
				switches[args[i]]();

				if (args[i].Equals("/extractArchive", StringComparison.OrdinalIgnoreCase))
				{
					if (!isValue(i + 1))
					{
						Logger.Log.Error("/extractArchive needs the path of an archive.");
						return false;
					}
					ExtractData.SingleArchive = args[++i];
				}
				else if (args[i].Equals("/mount", StringComparison.OrdinalIgnoreCase) && isValue(i + 1))
				{
					if (!isValue(i + 2))
					{
						Logger.Log.Error("/mount needs a drive letter and a path.");
						return false;
					}
					Config.WorkDriveLetter = args[++i][0];
					Config.WorkDirPath = args[++i];
				}
			}
			return true;
		}

		/// <summary>
		/// Asks a Yes/No question; true for Yes.
		/// </summary>
		internal static bool UserAnswer(string message, string[] lines, MessageBoxIcon icon)
		{
			var text = message + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, lines);
			return MessageBox.Show(text, "Work Drive", MessageBoxButtons.YesNo, icon) == DialogResult.Yes;
		}

		/// <summary>
		/// Starts this program again with the switches and the parent marker. A failure of a child
		/// that is waited for makes this run dirty when failOnError is set.
		/// </summary>
		internal static void NewInstance(string[] args, bool runAs, bool hidden, bool wait, bool failOnError)
		{
			var info = new ProcessStartInfo
			{
				FileName = Assembly.GetEntryAssembly().Location,
				Arguments = string.Join(" ", args.Concat(new[] { ParentSwitch })),
				Verb = runAs ? "runas" : "",
				UseShellExecute = true,
				WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
			};
			Logger.Log.InfoFormat("Starting {0} {1}", info.FileName, info.Arguments);

			try
			{
				var child = Process.Start(info);
				if (!wait)
					return;
				child.WaitForExit();
				if (failOnError && child.ExitCode != 0)
					DirtyRun = true;
			}
			catch (Win32Exception e)
			{
				Logger.Log.ErrorFormat("Failed to start {0}: {1}", info.FileName, e.Message);
				DirtyRun = true;
			}
		}
	}
}
