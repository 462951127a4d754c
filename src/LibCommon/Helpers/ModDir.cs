/*
 * Describes one mod folder on disk. It accepts either the mod folder or its addons or dta
 * subfolder and settles on the mod folder as Path and the archive folder as AddonPath. The
 * constructor runs GetPaths first because GetContent and GetName read the paths it rewrites;
 * GetContent then lists the archive files and GetName picks the display name. When the folder
 * doesn't exist, only Path and Exists are set.
 */
namespace LibCommon.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using LibCommon.Extension_methods;

    using Path = System.IO.Path;

    public class ModDir
    {
        public ModDir(string path, bool checkValidity = false)
        {
            Path = path;
            Exists = Directory.Exists(Path);

            if (!Exists)
            {
                return;
            }

            // Order matters: GetPaths may move Path up to the parent, and GetContent, GetName and
            // the timestamp below all use the adjusted paths.
            GetPaths(checkValidity);
            GetContent();
            GetName();

            DirectoryInfo info = Path.ToDirectoryInfo();
            this.LastEditDateTime = info.LastWriteTime;
        }

        public string Path { get; private set; }

        public string AddonPath { get; private set; }

        public string ModName { get; private set; }

        public List<string> Content { get; private set; }

        public int FileCount { get; private set; }

        public bool Exists { get; private set; }

        public bool IsValid { get; private set; }

        public DateTime LastEditDateTime { get; private set; }

        private void GetContent()
        {
            // Searches AddonPath and all its subfolders, keeps names ending in .pbo, .ebo or .fpo,
            // and sorts them by full path; a missing AddonPath gives no content.
            Content =
                new List<string>(
                    (AddonPath.Clean().IsDirectory() ? Directory.GetFiles(AddonPath.Clean(), "*.*", SearchOption.AllDirectories) : new string[0])
                        .Where(p => p.EndsWith(".pbo") || p.EndsWith(".ebo") || p.EndsWith(".fpo"))
                        .OrderBy(p => p));

            this.FileCount = this.Content.Count;
        }

        private void GetPaths(bool checkValidity)
        {
            var directory = Path.ToDirectoryInfo();
            var name = directory.Name.Clean();

            // Example: C:\Mods\@mod\addons makes Path C:\Mods\@mod and AddonPath the given folder,
            // while C:\Mods\@mod stays as Path and gets AddonPath C:\Mods\@mod\addons.
            if (name == @"addons")
            {
                AddonPath = Path;
                DirectoryInfo parent = AddonPath.ToDirectoryInfo().Parent;
                if (parent != null)
                {
                    Path = parent.FullName;
                }
            }
            else if (name == @"dta")
            {
                AddonPath = Path;
                DirectoryInfo parent = AddonPath.ToDirectoryInfo().Parent;
                if (parent != null)
                {
                    Path = parent.FullName;
                }
            }
            else
            {
                AddonPath = System.IO.Path.Combine(Path, "addons");
            }

            // IsValid is only computed when asked for and otherwise stays false; a folder named
            // addons or dta counts as valid without looking on disk.
            if (checkValidity)
            {
                IsValid = name == @"addons" || name == @"dta" || System.IO.Path.Combine(Path, "addons").IsDirectory();
            }
        }

        private void GetName()
        {
            DirectoryInfo directory = new DirectoryInfo(Path);
            // ModName stays null when Path is a drive root, which has no parent.
            if (directory.Parent != null)
            {
                ModName = directory.Name.Clean() == @"addons" ? directory.Parent.Name : directory.Name;
            }
        }

    }
}
