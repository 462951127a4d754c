/*
 * Maps a drive letter on a folder and removes the mapping, as the subst command does, through
 * DefineDosDevice and QueryDosDevice.
 */
namespace Microsoft.OneCode.Utilities
{
    using System.ComponentModel;
    using System.Text;

    public static class Subst
    {
        private const string SubstPrefix = @"\??\";

        public static void MapDrive(char letter, string path)
        {
            if (!NativeMethods.DefineDosDevice(0, DeviceName(letter), path))
            {
                throw new Win32Exception();
            }
        }

        public static void UnmapDrive(char letter)
        {
            if (!NativeMethods.DefineDosDevice(NativeConstants.DDD_REMOVE_DEFINITION, DeviceName(letter), null))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Returns the folder the letter is mapped on; throws when the letter isn't a mapped drive.
        /// </summary>
        public static string GetDriveMapping(char letter)
        {
            var target = new StringBuilder(1024);

            if (NativeMethods.QueryDosDevice(DeviceName(letter), target, target.Capacity) == 0)
            {
                throw new Win32Exception();
            }

            var mapping = target.ToString();

            if (!mapping.StartsWith(SubstPrefix))
            {
                throw new Win32Exception(string.Format("{0}: is not a mapped drive ({1})", letter, mapping));
            }

            return mapping.Substring(SubstPrefix.Length);
        }

        private static string DeviceName(char letter)
        {
            return letter + ":";
        }
    }
}
