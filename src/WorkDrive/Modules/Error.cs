using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WorkDrive.Modules
{
	/// <summary>
	/// Ends the program after an error it can't go on from: logs the message and the method at the
	/// given stack frame, then exits with a non-zero code.
	/// </summary>
	internal static class Error
	{
		internal enum TYPE
		{
			GAMEDATA_EXTRACT_INVALID_DEST,
			GAMEDATA_EXTRACT_INVALID_SRC,
			GAMEDATA_EXTRACT_INVALID_DEST_SVN,
			GAMEDATA_EXTRACT_MOD_FAILED
		}

		private const int ErrorExitCode = 2;

		private static readonly Dictionary<TYPE, string> Messages = new Dictionary<TYPE, string>
		{
			{ TYPE.GAMEDATA_EXTRACT_INVALID_DEST, "The extraction target can't be the Tools directory." },
			{ TYPE.GAMEDATA_EXTRACT_INVALID_SRC, "The game directory is invalid (it needs the dta and Addons folders)." },
			{ TYPE.GAMEDATA_EXTRACT_INVALID_DEST_SVN, "The extraction target holds SVN data." },
			{ TYPE.GAMEDATA_EXTRACT_MOD_FAILED, "The extraction of a mod directory failed." }
		};

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Throw(TYPE type)
		{
			// Frames: GetCurrentMethod, Fatal, Throw(type, detail, frame), this method, its caller.
			Throw(type, string.Empty, 4);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Throw(TYPE type, string detail, int frame)
		{
			Fatal(string.Format("{0} {1}", Messages[type], detail), ErrorExitCode, frame);
		}

		internal static void Fatal(string message, Exception exception)
		{
			Logger.Log.Fatal(message, exception);
			Environment.Exit(1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Fatal(string message, int exitCode, int frame)
		{
			Logger.Log.FatalFormat("{0}: {1}", MethodHelpers.GetCurrentMethod(frame), message);
			Environment.Exit(exitCode);
		}
	}
}
