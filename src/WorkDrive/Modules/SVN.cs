/*
 * Treats a folder as an SVN working copy when it contains a .svn subfolder.
 */
using System.IO;
using LibCommon.Extension_methods;
using LibCommon.Helpers;

namespace WorkDrive.Modules
{
	static internal class SVN
	{

		internal static bool IsSVNDir(string dir)
		{
			var svnDir = string.Format("{0}\\.svn", dir);
			return Directory.Exists(dir) && Directory.Exists(svnDir);
		}
	}
}
