/*
 * Creates and deletes the directory symbolic links listed in Config.SymbolicLinksList, where each
 * entry's index 0 is the link location and index 1 is the folder it points to. Do and Delete()
 * relaunch the program with /linkFolders or /unlinkFolders when it is not running as administrator
 * and has no parent, then return true without acting. Otherwise they ask for confirmation unless
 * SymbolicLinkRefresh is set, and go through the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using LibCommon;
using LibCommon.Extension_methods;
using LibCommon.Helpers;
using Microsoft.OneCode.Utilities;
using File = System.IO.File;

namespace WorkDrive.Modules
{
	internal class SymbolicLink
	{
		#region Fields (1)

		/// <summary>
		/// Holds indexes into SymbolicLinksList whose Create call failed; it is static and is not
		/// cleared between calls.
		/// </summary>
		private static List< int > _failures = new List< int >();

		#endregion Fields

		#region Methods (6)

			// Public Methods (6) 

		internal static bool Create(string[] args)
		{
			return Create( args[0], args[1] );
		}

		/// <summary>
		/// Checks run in order and the first failure returns false. The source must exist and be a
		/// folder, and the target must not exist already, either as a link or as a folder.
		/// </summary>
		internal static bool Create(string target, string source)
		{
			Logger.Log.InfoFormat("Link from {0} to {1}", source.AddQuote(), target.AddQuote());
			if (!Directory.Exists(source))
			{
				Logger.Log.WarnFormat("Cannot create symbolic link at {0}. No such directory at {1}.", target.AddQuote(), source.AddQuote());
				return false;
			}
			if (IsValid(source, target))
			{
				Logger.Log.WarnFormat("Cannot create symbolic link at {0}. Link already exists from {1}", target.AddQuote(), source.AddQuote());
				return false;
			}
			if (Directory.Exists(target))
			{
				Logger.Log.WarnFormat("Cannot create symbolic link at {0}. Target already exists.", target.AddQuote());
				return false;
			}
			if ((File.GetAttributes(source) & FileAttributes.Directory) == 0)
			{
				Logger.Log.WarnFormat("Cannot create symbolic link from {0} at {1}. Source is a file.", source, target.AddQuote());
				return false;
			}
			if (source == target)
			{
				Logger.Log.WarnFormat("Cannot create symbolic link at {0}. Source is Target.", target.AddQuote());
				return false;
			}

			// Flag value 1 asks CreateSymbolicLink for a directory link rather than a file link.
			var created = NativeMethods.CreateSymbolicLink(target, source, 1u);
			if (created)
				Logger.Log.InfoFormat("Link to {0} created \n\tat {1}", source.AddQuote(), target.AddQuote());
			return created;
		}

		internal static bool Delete()
		{
			if (!Windows.IsRunAsAdmin() && !Program.HasParent)
			{
				Program.NewInstance(new []{"/unlinkFolders"}, true, false, true, true);
				return true;
			}

			if (!Program.SymbolicLinkRefresh)
			Program.UserCancel = !Program.UserAnswer("Work Drive will delete the following symbolic links. Do you want to continue?",
			                                         Config.SymbolicLinksList.Select(link => string.Format("{0} \n\tat {1}", link[0], link[1])).ToArray(), MessageBoxIcon.Question);

			var ret = true;
			// Every entry is tried even after a failure; any failure makes the result false.
			foreach (var link in Config.SymbolicLinksList.Where(link => !Delete(link[0])))
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Accepts only an existing symbolic link. A non-recursive Directory.Delete removes the
		/// link itself, not the folder it points to, and the final Directory.Exists check decides
		/// the result.
		/// </summary>
		internal static bool Delete(string target)
		{
			if (!Directory.Exists(target))
			{ 
				Logger.Log.WarnFormat("The target does not exist. {0}", target);
				return false;
			}
			if (!FileSystem.FileSys.IsSymbolic(target))
			{
				Logger.Log.WarnFormat("The target is not a symbolic link. {0}", target);
				return false;
			}

			try
			{
				Directory.Delete(target);
				Logger.Log.InfoFormat("Target deleleted: {0}", target);
			}
			catch (Exception e)
			{
				Logger.Log.WarnFormat("Failed to delete the target. {0}\n{1}", e.Message, e.StackTrace);
				return false;
			}

			if (Directory.Exists(target))
				Logger.Log.WarnFormat("Failed to delete the target. {0}", target);

			return !Directory.Exists(target);
		}

		/// <summary>
		/// Returns true even when links fail; failures are logged and recorded by setting
		/// Program.DirtyRun.
		/// </summary>
		internal static bool Do()
		{
			if (!Windows.IsRunAsAdmin() && !Program.HasParent)
			{
				Program.NewInstance(new []{"/linkFolders"}, true, false, true, true);
				return true;
			}
			if (!Program.SymbolicLinkRefresh)
			Program.UserCancel = !Program.UserAnswer("Work Drive will create the following symbolic links. Do you want to continue?",
			                                         Config.SymbolicLinksList.Select(link => string.Format("{0} \n\tat {1}", link[0], link[1])).ToArray(), MessageBoxIcon.Question);

			for (int i = 0; i < Config.SymbolicLinksList.Length; i++)
			{
				if(!Create( Config.SymbolicLinksList[i] ))
					_failures.Add(i);
			}
			if (_failures.Count > 0)
			{
				Logger.Log.WarnFormat("{0} link{1} returned in error.", _failures.Count, _failures.Count > 1 ? "s" : "");
				Program.DirtyRun = true;
			}
			return true;
		}

		/// <summary>
		/// True when both paths exist and target is a symbolic link; where the link points is not
		/// checked.
		/// </summary>
		internal static bool IsValid(string source, string target)
		{
			if (!Directory.Exists(source))
				return false;
			if (!Directory.Exists(target))
				return false;
			var sourceInfo = new DirectoryInfo(source);
			var targetInfo = new DirectoryInfo(target);
			return sourceInfo != targetInfo && FileSystem.FileSys.IsSymbolic(target);
		}

		#endregion Methods
	}
}
