namespace WorkDrive.Modules
{
	internal static class Buldozer
	{
		/// <summary>
		/// The Steam app id of the game the viewer takes its data from; none is known here.
		/// </summary>
		internal static string GetSourceAppId()
		{
			return Config.Undefined;
		}
	}
}
