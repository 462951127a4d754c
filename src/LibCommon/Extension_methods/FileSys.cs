using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using WorkDrive.Modules;

namespace LibCommon.Extension_methods
{
  internal static class FileSystem
  {
  internal static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
  {
    return Directory.GetFiles(path, searchPattern, searchOption);
  }

  internal static class FileSys
  {
    // 1MB
    private static int bufferSize = 1024 * 1024;

    private enum PathType
    {
      Directory,
      File,
      Unknow
    }

    /// <summary>
    /// Hash algorithm used for a checksum.
    /// </summary>
    public enum HashSumType
    {
      sha256,
      md5
    }

    private static PathType GetPathType(string path)
    {
      if (File.Exists(path))
      {
        return PathType.File;
      }

      return Directory.Exists(path) ? PathType.Directory : PathType.Unknow;
    }

    public static bool IsDirectory(string path)
    {
      return GetPathType(path) == PathType.Directory;
    }

    public static bool IsFile(string path)
    {
      return GetPathType(path) == PathType.File;
    }

    public static bool FileMove(string source, string destination, bool replace = false, bool backup = false)
    {
      // check preconditions
      if (destination.IsFile())
      {
        // Keep a copy of the file (backup)
        if (replace)
        {
          if (backup)
          {
            File.Copy(destination, destination + ".bak", true);
          }

          File.Delete(destination);
        }
      }

      // Move the file.
      File.Move(source, destination);

      // check if the operation succeeded
      return destination.IsFile();
    }

    internal static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs=false)
    {
      var dir = new DirectoryInfo(sourceDirName);

      if (!dir.Exists)
      {
        Error.Fatal(string.Format("Source directory does not exist or could not be found: {0}", sourceDirName), -1, 3);
      }

      var dirs = dir.GetDirectories();

      // If the destination directory doesn't exist, create it. 
      if (!Directory.Exists(destDirName))
      {
        Directory.CreateDirectory(destDirName);
      }

      var files = dir.GetFiles();

      foreach (var file in files)
      {
        var tempPath = Path.Combine(destDirName, file.Name);
        file.CopyTo(tempPath, true);
      }

      // If copying subdirectories, copy them and their contents to new location. 
      if (!copySubDirs)
      {
        return;
      }

      foreach (var subdir in dirs)
      {
        var tempPath = Path.Combine(destDirName, subdir.Name);
        DirectoryCopy(subdir.FullName, tempPath, true);
      }
    }

    internal static bool FileCopy(string source, string destination, bool overrideDestination = true)
    {
      // Check preconditions
      if (File.Exists(destination) && !overrideDestination)
      {
        // Destination already exists, exit.
        Logger.Log.ErrorFormat("Failed to create the file \"{0}\" because it already exists.", destination);
        return false;
      }
      if (!File.Exists(source))
      {
        Logger.Log.ErrorFormat("Non existing source file: \"{0}\"", source);
        return false;
      }



      var copyAborted = false;

      try
      {
        File.Copy(source, destination, overrideDestination);


      }
      catch (IOException e)
      {
        copyAborted = true;
        Logger.Log.ErrorFormat("Copy aborted (IOException): {0} \n{1}", destination, e);
      }

      if (copyAborted && File.Exists(destination))
      {
        Logger.Log.WarnFormat("Copy failed, old version of {0} has been kept", destination);
      }

      return !copyAborted && File.Exists(destination);
    }

    internal static bool ExtractZip(string source, string destination)
    {
      if (!File.Exists(source))
      {
        Logger.Log.ErrorFormat("The source file doesn't exist {0}", source);
        return false;
      }

      return false;
    }

    internal static string[] GetFileList(string source, string[] extension, bool subdirs)
    {
      if (!IsDirectory(source))
      {
        Logger.Log.WarnFormat("Cannot get file list, source is not a directory ({1}): {0}", source, GetPathType(source));
      }

      var tmp = Directory.GetFiles(source);

      return new string[0];
    }

    internal static bool CheckFileExtension(string path, string extension)
    {
      // check preconditions
      if (!File.Exists(path))
      {
        Logger.Log.WarnFormat("Failed to check the extension, the file doesn't exist: {0}", path);
        return false;
      }

      var fi = new FileInfo(path);
      return fi.Extension == extension;
    }

    internal static string FormatHash(byte[] hashBytes)
    {
      return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
    }



    /// <summary>
    /// Gets the check sum of a bin.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="returnType">Type of the return.</param>
    internal static string GetCheckSum(string fileName, HashSumType returnType = HashSumType.md5)
    {
      return returnType == HashSumType.sha256 ? GetSHA(fileName) : GetMD5(fileName);
    }


    // source: http://stackoverflow.com/questions/10520048/calculate-md5-checksum-for-a-file
    internal static string GetSHA(string fileName, bool formatted = true)
    {
      byte[] hashbytes;
      using (var bs = new BufferedStream(File.OpenRead(fileName), bufferSize))
      {
        using var sha256 = new SHA256Managed();

        hashbytes = sha256.ComputeHash(bs);
      }

      return formatted ? FormatHash(hashbytes) : BitConverter.ToString(hashbytes);
    }

    internal static string GetMD5(string fileName, bool formatted = true)
    {
      var hashbytes = new byte[] { };

      if (fileName.IsFile())
      {
        using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
        {
          using var md5 = MD5.Create();
          hashbytes = md5.ComputeHash(stream);
        }
      }
      else
      {
        // Source: http://stackoverflow.com/questions/7515512/md5-checksum-of-a-directory
        var fileNames = Directory.GetFiles(fileName, "*.*", SearchOption.AllDirectories).OrderBy(p => p).ToList();

        using var md5 = MD5.Create();

        for (var i = 0; i < fileNames.Count; i++)
        {
          // hash path and file contents
          hashbytes = Encoding.UTF8.GetBytes(fileNames[i].Substring(fileName.Length + 1).ToLower());
          md5.TransformBlock(hashbytes, 0, hashbytes.Length, hashbytes, 0);

          var contentBytes = File.ReadAllBytes(fileNames[i]);
          if (i == fileNames.Count - 1)
          {
            md5.TransformFinalBlock(contentBytes, 0, contentBytes.Length);
          }
          else
          {
            md5.TransformBlock(contentBytes, 0, contentBytes.Length, contentBytes, 0);
          }
        }

        if (fileNames.Count > 0)
        {
          hashbytes = md5.Hash;
        }
      }

      return formatted ? FormatHash(hashbytes) : BitConverter.ToString(hashbytes);
    }

    /// <summary>
    /// Returns whether on-disk node is a reparse point, i.e. either a directory
    /// or file symlink or mountpoint. It *will* return true for ALL symlinks,
    /// even when the target is absent and regardless of whether they are absolute
    /// or relative.
    /// </summary>
    /// <param name="target">Target on-disk path.</param>
    internal static bool IsSymbolic(string target)
    {
      if (target.IsFile())
      {
        return IsSymbolicFile(target);
      }

      return IsSymbolicDirectory(target);
    }

    /// <summary>
    /// Returns whether on-disk file is a reparse point, i.e. either a file
    /// symlink or mountpoint. It *will* return true for ALL symlinks,
    /// even when the target is absent and regardless of whether they are absolute
    /// or relative.
    /// </summary>
    /// <param name="target">Target on-disk path.</param>
    private static bool IsSymbolicFile(string target)
    {
      if (!File.Exists(target))
      {
        return false;
      }

      var file = new FileInfo(target);
      return file.Attributes.HasFlag(FileAttributes.ReparsePoint);
    }

    /// <summary>
    /// Returns whether on-disk directory is a reparse point, i.e. either a
    /// directory symlink or mountpoint. It *will* return true for ALL symlinks,
    /// even when the target is absent and regardless of whether they are absolute
    /// or relative.
    /// </summary>
    /// <param name="target">Target on-disk path.</param>
    private static bool IsSymbolicDirectory(string target)
    {
      if (!Directory.Exists(target))
      {
        return false;
      }

      var directory = new DirectoryInfo(target);
      return directory.Attributes.HasFlag(FileAttributes.ReparsePoint);
    }

    /// <summary>
    /// Gets the disk free space.
    /// </summary>
    /// <param name="directory">The directory.</param>
    internal static long GetDiskFreeSpace(string directory)
    {
      long result = 0;

      foreach (var disk in DriveInfo.GetDrives().Where(disk => disk.IsReady && disk.Name == Path.GetPathRoot(directory)))
      {
        result = disk.TotalFreeSpace;
      }

      return result;
    }

    /// <summary>
    /// Removes the trailing slash.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="tries">The tries.</param>
    internal static string RemoveTrailingSlash(string path, int tries = 3)
    {
      int i = 1;
      while (i <= (tries > 0 ? tries : 3))
      {

        path = path.GetLast(1) == "\\" ? path.Substring(0, path.Length - 1) : path;
        i++;
      }
      return path;
    }

    /// <summary>
    /// Gets the exe version.
    /// </summary>
    /// <param name="exePath">The exe path.</param>
    internal static string GetExeVersion(string exePath)
    {
      string fileVersion = "0.0.0.0";

      if (File.Exists(exePath))
      {
        if (Path.GetExtension(exePath).Clean() == ".exe")
        {
          fileVersion = FileVersionInfo.GetVersionInfo(exePath).ProductVersion;
        }
        else
        {
          fileVersion = "0.0.0.0";
        }
      }
      else
      {
        fileVersion = "X.Y.Z.0";
      }

      return fileVersion;
    }
  }
  }
}
