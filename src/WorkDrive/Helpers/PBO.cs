/*
 * Subclasses the shared PBO and PBOFileInfo types without adding members, and each constructor
 * hands its arguments straight to its base constructor.
 */
using System.IO;
using LibCommon.Helpers;

namespace WorkDrive.Helpers
{
	internal class PBO : LibCommon.Helpers.PBO
	{
		public PBO(string path, bool loadFileList = false) : base(path, loadFileList)
		{
		}
	}
	public class PBOFileInfo : LibCommon.Helpers.PBOFileInfo
	{
		public PBOFileInfo(BinaryReader br) : base (br)
		{
            
		}
	}
}
