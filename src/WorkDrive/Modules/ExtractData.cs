/*
 * Extracts game data archives from a game install into the work-drive target folder, skipping
 * archives whose recorded version already matches. Do checks the source and target, builds a list
 * of source folders and passes each to ExtractMod, which runs ExtractPBO on every archive.
 * ExtractPBO unpacks an archive and starts a background thread running UnRaPAddon, which converts
 * binarized files to text and writes a rap.txt version marker. The DZ property files and the
 * rap.txt markers are read back on the next run to decide what is up to date. Do waits on the
 * shared thread counter before reporting the skipped and up-to-date lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LibCommon;
using LibCommon.Extension_methods;
using LibCommon.Helpers;
using static WorkDrive.Modules.Tools;

namespace WorkDrive.Modules
{
	internal class ExtractData
	{
		#region Fields (5)

		/// <summary>
		/// Folder for the per-archive property files (FileName.txt). Its name and layout match
		/// PurgeData._target, which deletes what is recorded here.
		/// </summary>
		private static string _target { get { return Config.PopulateTarget + "\\DZ"; } }
		/// <summary>
		/// When set, ExtractPBO uses this archive whenever it gets no path, and the dubbing and
		/// terrain-layer skip rules are turned off.
		/// </summary>
		internal static string SingleArchive = "";

		/// <summary>
		/// Changed only with Interlocked inside UnRaPAddon, so several conversion threads can
		/// update it at once; Do polls it until it reaches zero.
		/// </summary>
		private static int _unRapThreadsCount = 0;
		/// <summary>
		/// Filled by ExtractPBO and listed once at the end of Do; neither list is cleared, so
		/// repeated calls in one process keep adding to them.
		/// </summary>
		private static List<string> _skippedAddons = new List<string>();
		private static List<string> _upToDateAddons = new List<string>();

		#endregion Fields

		#region Methods (5)

			// Public Methods (1) 

		internal static bool Do()
		{

			Logger.Log.DebugFormat("Source: {0}", Config.PopulateSource);
			Logger.Log.DebugFormat("Target: {0}", Config.PopulateTarget);

			// Extracting into the tools folder is reported as an invalid destination before
			// anything is written.
			if (Config.PopulateTarget.Clean() == Config.ToolsPath.Clean())
			{
				Error.Throw(Error.TYPE.GAMEDATA_EXTRACT_INVALID_DEST);
			}

			if (Config.PopulateSource.IsGameDirectory(GameHelpers.Game.Arma3))
				Logger.Log.Info("The Game directory is valid.");
			else
			{
				Error.Throw(Error.TYPE.GAMEDATA_EXTRACT_INVALID_SRC, Config.PopulateSource, 4);
			}

			if (!Program.NoWarnings)
			{
				// Both the target and its DZ subfolder are checked for SVN working copies, since
				// extraction would overwrite their files; /NoWarnings bypasses this.
				if (SVN.IsSVNDir(Config.PopulateTarget))
				{
					Error.Throw(Error.TYPE.GAMEDATA_EXTRACT_INVALID_DEST_SVN, Config.PopulateTarget, 4);
				}
				if (SVN.IsSVNDir(_target))
				{
					Error.Throw(Error.TYPE.GAMEDATA_EXTRACT_INVALID_DEST_SVN, Config.PopulateTarget, 4);
				}
			}
			else
				Logger.Log.Info("Check if the target has SVN data skipped.");
					
			// Each row is {source folder, target, last-edit time, extract flag}; the last two
			// start as "" and "False" and are filled in per mod below.
			string[][] modDirs;
			// Enfusion-only mode processes just the dta folder; otherwise the three folders from
			// GetModDirList are used.
			if (Program.ExtractEnfData && !Program.ExtractGameData)
				modDirs = new string[][]{new string[] { string.Format("{0}\\dta\\", Config.PopulateSource), string.Format("{0}", Config.PopulateTarget), "", false.ToString() }};
			else
				modDirs = GetModDirList();

			if (!Program.RefreshpGameData && !Program.NoWarnings)
				Program.UserCancel = !Program.UserAnswer("Work Drive will extract the " + (Program.ExtractEnfData ? "Enfusion" : "Game") + " data with the following parameters:",
				                                         new[]{"Game directory: " + Config.PopulateSource, "Destination: " + Config.PopulateTarget}, MessageBoxIcon.Question);

			Logger.Log.Info("Check for update...");
			int extracted = 0;
			foreach (string[] mod in modDirs)
			{
				var modPath = new ModDir(mod[0], false);
				Logger.Log.Info("======================================================");
				Logger.Log.InfoFormat("{0}", mod[0]);
				if (!modPath.Exists)
				{
					Logger.Log.WarnFormat("Mod directory missing: {0}", mod[0]);
					continue;
				}

				var dir = new DirectoryInfo(mod[0]);

				// Stored with the invariant culture so the text does not depend on the machine's
				// locale.
				mod[2] = modPath.LastEditDateTime.ToString(CultureInfo.InvariantCulture);

				Logger.Log.InfoFormat("\tModDir: {0}", modPath.ModName);
				Logger.Log.InfoFormat("\tLast update: {0}", mod[2]);
				Logger.Log.InfoFormat("\t{0} files discovered", modPath.FileCount);

				// A root path such as "C:\" has no parent and is not treated as a mod folder.
				if (dir.Parent == null)
				{
					Logger.Log.WarnFormat("Skipped incorrect directory: {0}", modPath.ModName);
					continue;
				}

				// The flag is set to true for every mod that gets this far, so each of them goes
				// to ExtractMod.
				mod[3] = true.ToString();

				if (Convert.ToBoolean(mod[3]))
				{
					// extracted becomes 1 once any mod finishes without error, which makes Do
					// return true.
					if (!ExtractMod(modPath))
						Error.Throw(Error.TYPE.GAMEDATA_EXTRACT_MOD_FAILED, modPath.ModName, 4);
					else
						extracted = 1;
				}
				Logger.Log.Info("======================================================");
			}

			// Conversion threads started by ExtractPBO may still be running; the loop polls the
			// shared counter every half second and prints a dot each time.
			if (_unRapThreads.Any(thread => thread.IsAlive))
			{
				Logger.Log.InfoFormat("Work Drive is completing some operations in the background\n{0} thread{1} remaining\n", _unRapThreadsCount, _unRapThreadsCount != 1 ? "s" : "");
				while (_unRapThreadsCount != 0)
				{
					Console.Write(".");
					Thread.Sleep(500);
				}
			}

			if (_skippedAddons.Count > 0)
			{
				Logger.Log.WarnFormat("The following PBOs have been skipped: \n{0}\n", string.Join("; ", _skippedAddons));
			}
			if (_upToDateAddons.Count > 0)
			{
				Logger.Log.WarnFormat("The following PBOs were up to date: \n{0}\n", string.Join("; ", _upToDateAddons));
			}

			return extracted == 1;
		}

		// Private Methods (4) 

		private static string[][] GetModDirList()
		{
			// Paths are built by plain concatenation, so a PopulateSource with a trailing
			// backslash produces doubled separators.
			return new string[][]
			{
				new string[] { string.Format("{0}\\dta\\", Config.PopulateSource), string.Format("{0}", Config.PopulateTarget), "", false.ToString() },
				new string[] { string.Format("{0}\\Addons\\", Config.PopulateSource), string.Format("{0}", Config.PopulateTarget), "", false.ToString() },
				new string[] { string.Format("{0}\\sakhal\\Addons", Config.PopulateSource), string.Format("{0}", Config.PopulateTarget), "", false.ToString() }
			};
		}

		/// <summary>
		/// Returns false on the first archive whose ExtractPBO result is non-zero. Because Where is
		/// evaluated lazily and the loop returns at once, archives after the failing one are never
		/// extracted.
		/// </summary>
		private static bool ExtractMod(ModDir modDir)
		{
			foreach (string pbo in modDir.Content.Where(pbo => ExtractPBO(pbo) != 0))
			{
				Logger.Log.WarnFormat("Failed to unpack {0}", pbo);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns 0 for skipped, encrypted and up-to-date archives, otherwise the BankRev.Extract
		/// result. The up-to-date test reads FileName.txt from the DZ folder, or Prefix.txt in the
		/// target root if that file is missing. It compares only Product and Version, index 1 and
		/// 2, since the loop starts at 1. If both match, rap.txt must also carry the same version:
		/// with version "1.2" in both files the archive is counted as up to date. For EnfusionCore
		/// archives the rap.txt step is bypassed, so they are always re-extracted.
		/// </summary>
		internal static int ExtractPBO(string path = "")
		{
			if (path.IsNullOrEmpty()) path = SingleArchive;
			var pbo = new PBO(path, false);

			var ret = 0;

			if (SingleArchive.IsNullOrEmpty())
			{
				if (((Config.PopulateSkipDataDubbings && pbo.AddonType == PBO.Type.Dubbing) || (Config.PopulateSkipDataTerrainLayers && pbo.AddonType == PBO.Type.MapDataLayers)))
				{
					Logger.Log.InfoFormat("Skipped {0} (AddonType: {1})", pbo.FileName, pbo.AddonType);
					_skippedAddons.Add(pbo.FileName);
					return ret;
				}
			}

			if (pbo.Encrypted)
			{
				Logger.Log.InfoFormat("Skipped {0} (AddonType: {1})", pbo.FileName, pbo.AddonType);
				return 0;
			}

			FileInfo propertyFile = null;
			// EnfusionCore archives look for their property file with an empty folder part, so the
			// path starts at the root of the current drive instead of the DZ folder.
			string src = File.Exists(string.Format("{0}\\{1}.txt", pbo.AddonType == PBO.Type.EnfusionCore ? "" : _target, pbo.FileName)) ? string.Format("{0}\\{1}.txt",  pbo.AddonType == PBO.Type.EnfusionCore ? "" : _target, pbo.FileName) : string.Format("{0}\\{1}.txt", Config.PopulateTarget, pbo.Prefix);
			if (File.Exists(src))
				propertyFile = new FileInfo(src);

			if (propertyFile != null)
			{
				var UpToDate = true;
				var bankProperties = new[] { pbo.Prefix, pbo.Product, pbo.Version };
				string[] propertiesOfFile = PBO.ParsePropertyFile(src);
				for (int i = 1; i < bankProperties.Length; i++)
				{
					Logger.Log.DebugFormat("{2} ? {0} == {1} >> {3}", bankProperties[i], propertiesOfFile[i], pbo.FileName,
					                       bankProperties[i].Clean() == propertiesOfFile[i].Clean());
					if (bankProperties[i].Clean() != propertiesOfFile[i].Clean())
						UpToDate = false;
				}

				if (UpToDate && pbo.AddonType != PBO.Type.EnfusionCore)
				{
					// rap.txt is looked for under Target\Prefix first, then under DZ\FileName;
					// index 2 of the parsed file holds the version written by UnRaPAddon.
					var rapPropFilePath = File.Exists(string.Format("{0}\\{1}\\rap.txt", Config.PopulateTarget, pbo.Prefix)) ? string.Format("{0}\\{1}\\rap.txt", Config.PopulateTarget, pbo.Prefix) : string.Format("{0}\\{1}\\rap.txt", pbo.AddonType == PBO.Type.EnfusionCore ? "" : _target, pbo.FileName);
					if (File.Exists(rapPropFilePath) && PBO.ParsePropertyFile(rapPropFilePath)[2] == pbo.Version)
					{
						Logger.Log.InfoFormat("{0} - Data seems to be up to date (vers. {1})", pbo.FileName, pbo.Version);
						_upToDateAddons.Add(pbo.FileName);
						return ret;
					}
					Logger.Log.InfoFormat("{0} - Outdated or incomplete files.", pbo.FileName);
				}
			}
			Logger.Log.InfoFormat("Unpacking {0} To {1} [WIP]", path, Config.PopulateTarget);
			ret += BankRev.Extract(Config.PopulateTarget, path, true, true, "", true);
			if (pbo.AddonType != PBO.Type.EnfusionCore)
			{
				try
				{
					// BankRev.Extract leaves FileName.txt in the target root; moving it into DZ,
					// overwriting any older copy, is what the next run's up-to-date check and
					// PurgeData read.
					FileSystem.FileSys.FileMove(string.Format("{0}\\{1}.txt", Config.PopulateTarget, pbo.FileName), string.Format("{0}\\{1}.txt", _target, pbo.FileName), true, false);
				}
				catch (Exception ex)
				{
					Logger.Log.ErrorFormat("{1} - {0}", ex.Message, pbo.FileName);
				}
			}

			// Conversion runs on its own thread so the next archive can be unpacked meanwhile. The
			// thread is tracked in _unRapThreads for Do's wait and in Program.ThreadList.
			var unRaPthread = new Thread(args => {
				ret += UnRaPAddon((string)args, pbo.Version);
				return;
			});
			unRaPthread.Start(Config.PopulateTarget + "\\" + pbo.Prefix);
			_unRapThreads.Add(unRaPthread);
			Program.ThreadList.Add(unRaPthread);

			Logger.Log.InfoFormat("Unpack {0} To {1} [OK]", path, Config.PopulateTarget);

			return ret;
		}

		public static List<Thread> _unRapThreads = new List<Thread>();
		/// <summary>
		/// Converts the unpacked Prefix folder and returns the summed CfgConvert results. Deleting
		/// rap.txt first means an interrupted conversion leaves no version marker, so the archive
		/// is redone on the next run.
		/// </summary>
		private static int UnRaPAddon(string path, string version = "0")
		{
			Interlocked.Increment(ref _unRapThreadsCount);
			if(File.Exists(path + "\\rap.txt"))
				File.Delete(path + "\\rap.txt");

			Logger.Log.InfoFormat("UnRaP {0} [WIP]", path.Remove(0, Config.PopulateTarget.Length));
			var ret = -1;
			// Backslashes are removed before comparing so "…\DZ\" and "…\DZ" count as the same
			// folder. For that folder only the top-level config.bin is converted, not the whole
			// tree.
			if (path.Clean().Replace("\\","") == _target.Clean().Replace("\\", ""))
			{
				ret = CfgConvert.BinToText(_target + "\\config.bin", "", true, false, false);
			}
			else
			{
				try
				{
					// Files of each kind are sorted and converted one by one; any exception, such
					// as a missing folder, drops the whole sum and leaves ret at -1.
					ret = FileSystem.GetFiles(path, "*.bin", SearchOption.AllDirectories).OrderBy(x => x).ToList().Sum(file => CfgConvert.BinToText(file, "", true, false, false))
						+ FileSystem.GetFiles(path, "*.rvmat", SearchOption.AllDirectories).OrderBy(x => x).ToList().Sum(file => CfgConvert.BinToText(file, "", true, false, false))
						+ FileSystem.GetFiles(path, "*.bisurf", SearchOption.AllDirectories).OrderBy(x => x).ToList().Sum(file => CfgConvert.BinToText(file, "", true, false, false));
				}
				catch ( Exception )
				{
					Logger.Log.InfoFormat("Nothing to do here: {0}",path);
				}
			}

			Logger.Log.InfoFormat("UnRaP: {0} [OK]", path);
			// Only the version field is written, matching the [2] lookup in ExtractPBO.
			PBO.WritePropertyFile(path + "\\rap.txt", "", "", version);
			Interlocked.Decrement(ref _unRapThreadsCount);

			return ret;
		}

		#endregion Methods
	}
}
