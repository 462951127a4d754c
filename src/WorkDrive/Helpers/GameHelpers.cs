/*
 * Subclasses the shared LibCommon game helpers in this namespace and adds no members.
 */
namespace WorkDrive.Helpers
{
	internal class GameHelpers : LibCommon.Helpers.GameHelpers
	{
		public GameHelpers()
		{
		}
	}
}
