/*
 * Maps the configured work folder to the work drive letter with Subst and checks or removes that
 * mapping. Mount returns early when IsValid finds the letter already pointing at WorkDirPath.
 * Ismounted and GetSource read the current mapping for IsValid and Unmount. Mount and Unmount can
 * also start a new instance of the program with /mount or /unmount when it has no parent process
 * and the matching option is set.
 */
using System;
using System.IO;
using LibCommon.Extension_methods;
using Microsoft.OneCode.Utilities;

namespace WorkDrive.Modules
{
	internal class PDrive
	{
		#region Methods (5)

			// Public Methods (5) 

			/// <summary>
		/// Set the P Drive
		/// </summary>
		/// <returns>True on success.</returns>
		internal static bool Mount()
		{
			if (IsValid())
				return true;
			if (Config.WorkDirPath != Config.Undefined)
				Subst.MapDrive(Config.WorkDriveLetter, Config.WorkDirPath);
			// The drive letter and a quoted path are passed so the new instance maps the same
			// folder.
			if (!Program.HasParent && Program.PDriveMount)
				Program.NewInstance(new string[] {"/mount", Config.WorkDriveLetter.ToString(), Config.WorkDirPath.AddQuote()}, true, false, true, true);

			Logger.Log.InfoFormat("Work drive mounted from {0}", Config.WorkDirPath);
			return Ismounted();
		}

		/// <summary>
		/// Deletes the P Drive
		/// </summary>
		/// <returns>True on success.</returns>
		internal static bool Unmount()
		{
			// Check if the drive exists

			if (!Ismounted())
			{
				Logger.Log.InfoFormat("The work drive {0} was not mounted.", Config.WorkDriveLetter);
				return true;
			}

			try
			{
				Subst.UnmapDrive(Config.WorkDriveLetter);
			}
			catch (Exception e)
			{
				Error.Fatal("", e);
			}

			if (!Program.HasParent && Program.PDriveUnmount)
				Program.NewInstance(new string[] {"/unmount"}, true, false, true, false);

			Logger.Log.Info("Work drive unmounted");

			return true;
		}

		/// <summary>
		/// True only when the letter is mounted and its Subst mapping resolves to the same full
		/// path as WorkDirPath; a failed mapping lookup returns false.
		/// </summary>
		internal static bool IsValid()
		{
			if (!Ismounted())
				return false;

			DirectoryInfo source;
			try
			{
				source = new DirectoryInfo(Subst.GetDriveMapping(Config.WorkDriveLetter));
			}
			catch (Exception)
			{
				return false;
			}
			var target = new DirectoryInfo(Config.WorkDirPath);

			if (new DirectoryInfo(Config.ToolsPath).FullName == target.FullName)
				Logger.Log.WarnFormat("Work drive target is the Tools directory: {0}", Config.ToolsPath);

			return source.FullName == target.FullName;
		}

		/// <summary>
		/// A reachable drive root is enough. Otherwise the Subst source is read and checked, and a
		/// missing mapping yields Config.Undefined, which is treated as an ordinary path here.
		/// </summary>
		internal static bool Ismounted()
		{
			// check if the path exist
			if (Directory.Exists(string.Format("{0}:\\", Config.WorkDriveLetter)))
				return true;
			// Get the current mapping of the drive
			var source = Config.Undefined;
			try
			{
				source = GetSource();
			}
			catch (Exception e)
			{
				Logger.Log.WarnFormat(e.Message);
			}

			// Check if the remote disk exist
			try
			{
				return Directory.Exists(source);
			}
			catch (Exception e)
			{
				Error.Fatal("Cannot get result", e);
			}

			return false;
		}

		/// <summary>
		/// Gets Mounted Source
		/// </summary>
		internal static string GetSource()
		{
			try
			{
				return Subst.GetDriveMapping(Config.WorkDriveLetter);   
			}
			catch
			{
				Logger.Log.InfoFormat("Failed to determine the current source directory of {0}", Config.WorkDriveLetter);
				return Config.Undefined;
			}
		}

		#endregion Methods
	}
}
