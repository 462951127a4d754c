/*
 * Subclasses the shared ModDir, forwarding both constructor arguments unchanged to the base.
 */
using LibCommon.Helpers;

namespace WorkDrive.Helpers
{
	public class ModDir : LibCommon.Helpers.ModDir
	{
		public ModDir(string path, bool checkValidity = false) : base(path, checkValidity)
		{
		}
	}
}
