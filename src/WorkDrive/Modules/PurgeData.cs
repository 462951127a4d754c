/*
 * Deletes the folders that ExtractData recorded through the property files in the target's DZ
 * subfolder, after an optional confirmation prompt.
 */
using System.IO;
using LibCommon.Helpers;
using LibCommon.Extension_methods;

namespace WorkDrive.Modules
{
	internal class PurgeData
	{
		#region Fields (1)

		private static string _target { get { return Config.PopulateTarget + "\\DZ"; } }

		#endregion Fields

		#region Methods (1)

			// Public Methods (1) 

		internal static void Do()
		{
			if (!Program.RefreshpGameData && !Program.NoWarnings)
				Program.UserCancel = !Program.UserAnswer("Work Drive will purge the extracted data from the target directory. Do you want to continue?", 
				                                         new []{"Target: "+_target}, System.Windows.Forms.MessageBoxIcon.Question);
			
			if (Directory.Exists(_target))
			{
				foreach (var file in FileSystem.GetFiles(_target, "*.txt", SearchOption.TopDirectoryOnly))
				{
					// The folder is first looked for as DZ\FileName; if absent, the prefix (index
					// 0) from the property file points to Target\Prefix. If neither exists,
					// Directory.Delete throws, the warning is logged and the .txt is kept.
					var path = string.Format("{0}\\{1}", _target, Path.GetFileNameWithoutExtension(file));
					if (!Directory.Exists(path))
					{
						var propArray = PBO.ParsePropertyFile(file);
						if(propArray[0].IsNullOrEmpty()) continue;
						if (Directory.Exists( Config.PopulateTarget + "\\" + propArray[0]))
							path = Config.PopulateTarget + "\\" + propArray[0];
					}
					try
					{
						Logger.Log.InfoFormat("Deleting {0}...", path);
						Directory.Delete(path, true);
						File.Delete(file);
					}
					catch (System.Exception ex)
					{
						Logger.Log.WarnFormat("Deletion failed: {0}", ex.Message);
					}
				}
			}
			Logger.Log.InfoFormat("Target purged: {0}", _target);
		}

		#endregion Methods
	}
}
