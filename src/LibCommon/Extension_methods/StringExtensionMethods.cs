using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace LibCommon.Extension_methods
{
  /// <summary>
  /// Extension methods
  /// </summary>
  internal static class StringExtensionMethods
  {
    /// <summary>
    /// Clean a string ( Used for comparison )
    /// </summary>
    /// <param name="input">Input string to clean</param>
    /// <returns>Cleaned string</returns>
    public static string Clean(this string input)
    {
      return input == null ? "" : input.ToLower().Trim();
    }

    /// <summary>
    /// Returns a substring containing the specific tail of given length
    /// </summary>
    /// <remarks>
    /// source: http://stackoverflow.com/questions/9565128/how-do-i-get-the-last-chars-of-a-string-with-a-given-length
    /// </remarks>
    public static string GetLast(this string input, int tailLength)
    {
      return tailLength < input.Length ? input.Substring(input.Length - tailLength) : input;
    }

    public static string GetFirst(this string input, int truncLength)
    {
      return truncLength < input.Length ? input.Substring(0, truncLength) : input;
    }

    public static string AddQuote(this string value)
    {
      return string.Format("\"{0}\"", value);
    }

    public static string ToUpperFirstLetter(this string value)
    {
      if (value.Length <= 0)
        return value;
      var array = value.ToCharArray();
      // uppercase the first letter in the string
      array[0] = char.ToUpper(array[0]);
      return new string(array);
    }

    public static string ToUpperTitle(this string input)
    {
      var words = input.Split(' ');

      for (var i = 0; i < words.Length; i++)
      {
        if (words[i].Length >= 3)
          words[i] = words[i].ToUpperFirstLetter();
      }

      return String.Join(" ", words);
    }

    /// <summary>
    /// Splits the name from the value using the delimeter.
    /// Returns empty if there was nothing on the right of the delimiter
    /// </summary>
    public static string CleanSplit(this string input, char delimiter)
    {
      var row = input.Clean().Split(delimiter);

      // We need more than the value name to perform an set/update action
      return (row.Length < 2) ? "" : row[1];
    }

    /// <summary>
    /// Tests if a string is empty or null
    /// </summary>
    public static bool IsNullOrEmpty(this string value)
    {
      return (value.Clean() == "") || string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Encrypts the string using a key
    /// </summary>
    public static string Encrypt(this string stringToEncrypt, string key)
    {
      if (string.IsNullOrEmpty(stringToEncrypt))
      {
        throw new ArgumentException("An empty string value cannot be encrypted.");
      }

      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Cannot encrypt using an empty key. Please supply an encryption key.");
      }

      var cspp = new CspParameters() { KeyContainerName = key };

      var rsa = new RSACryptoServiceProvider(cspp) { PersistKeyInCsp = true };

      var bytes = rsa.Encrypt(Encoding.UTF8.GetBytes(stringToEncrypt), true);

      return BitConverter.ToString(bytes);
    }

    /// <summary>
    /// Decrypts the encrypted string using the key
    /// </summary>
    public static string Decrypt(this string stringToDecrypt, string key)
    {
      var result = string.Empty;

      if (string.IsNullOrEmpty(stringToDecrypt))
      {
        throw new ArgumentException("An empty string value cannot be encrypted.");
      }

      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentException("Cannot decrypt using an empty key. Please supply a decryption key.");
      }

      try
      {
        var cspp = new CspParameters() { KeyContainerName = key };

        var rsa = new RSACryptoServiceProvider(cspp) { PersistKeyInCsp = true };

        var decryptArray = stringToDecrypt.Split(new[] { "-" }, StringSplitOptions.None);
        var bytes = Array.ConvertAll(decryptArray, s => byte.Parse(s, System.Globalization.NumberStyles.HexNumber));
        var decrypt = rsa.Decrypt(bytes, true);

        result = Encoding.UTF8.GetString(decrypt);
      }
      catch (Exception ex)
      {
        Logger.Log.ErrorFormat(ex.Message);
      }

      return result;
    }

    /// <summary>
    /// Finds out if any from a list of strings is in the input
    /// </summary>
    /// <remarks>
    /// https://stackoverflow.com/questions/2177934/determine-if-a-string-contains-any-of-some-chars
    /// </remarks>
    public static bool ContainsAny(this string input, string[] stringList)
    {
      return stringList.Any(str => input.Contains(str));
    }

    /// <summary>
    /// Finds out if any from a list of characters is in the input
    /// </summary>
    /// <remarks>
    /// https://stackoverflow.com/questions/2177934/determine-if-a-string-contains-any-of-some-chars
    /// </remarks>
    public static bool ContainsAny(this string input, char[] charList)
    {
      return charList.Any(character => input.Contains(character.ToString()));
    }

    /// <summary>
    /// Truncates a string with the suffix applied. 
    /// If the resulting string after the suffix is longer than the maxLength the result will be the original string.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="maxLength">The maximum length of the output.</param>
    /// <param name="suffix">The suffix.</param>
    public static string Truncate(this string input, int maxLength = 64, string suffix = "...")
    {
      if (maxLength <= 0) return input;
      if ((maxLength - suffix.Length) <= 0) return input;
      if (input == null || input.Length <= maxLength)
        return input;

      return (input.Substring(0, maxLength - suffix.Length).TrimEnd()) + suffix;
    }

     /// <summary>
    /// Converts the string to a fileinfo.
    /// </summary>
    /// <param name="value">The value.</param>
    public static FileInfo ToFileInfo(this string value)
    {
      try
      {
        return new FileInfo(value);
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message + Environment.NewLine + e.StackTrace);
        throw;
      }

    }

    /// <summary>
    /// Converts the string to directory info.
    /// </summary>
    /// <param name="value">The value.</param>
    public static DirectoryInfo ToDirectoryInfo(this string value)
    {
      return new DirectoryInfo(value);
    }

    /// <summary>
    /// Gets the size of the file .
    /// </summary>
    /// <returns>The formatted file size</returns>
    public static string GetFormattedFileSize(this string filePath)
    {
      // get the file size
      var size = GetFileSize(filePath);

      // available suffix's
      string[] suffix = { "B", "KB", "MB", "GB" };

      // the the suffix enumerator
      var i = 0;

      // return a formatted file size
      while (size >= 1024 && i + 1 < suffix.Length)
      {
        i++;
        size /= 1024;
      }

      return string.Format("{0:0} {1}", size, suffix[i]);

    }

    private enum PathType
    {
      Directory,
      File,
      Unknow
    }

    private static PathType GetPathType(this string path)
    {
      if (File.Exists(path))
      {
        return PathType.File;
      }

      return Directory.Exists(path) ? PathType.Directory : PathType.Unknow;
    }

    public static bool IsDirectory(this string path)
    {
      return GetPathType(path) == PathType.Directory;
    }

    public static bool IsFile(this string path)
    {
      return GetPathType(path) == PathType.File;
    }

    public static bool IsValidFile(this string path)
    {
      return path.IsFile();
    }

    /// <summary>
    /// Tests if the folder holds a game: its dta and Addons folders
    /// </summary>
    public static bool IsGameDirectory(this string path, LibCommon.Helpers.GameHelpers.Game game)
    {
      return Path.Combine(path, "dta").IsDirectory() && Path.Combine(path, "Addons").IsDirectory();
    }

    /// <summary>
    /// Gets the size of the file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    internal static double GetFileSize(this string filePath)
    {
      return new FileInfo(filePath).Length;
    }

    /// <summary>
    /// Gets the size of the directory.
    /// </summary>
    /// <param name="path">The path.</param>
    public static double GetDirectorySize(this string path)
    {
      if (!path.IsDirectory())
      {
        return -1;
      }

      // 1. Get file list
      var files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

      // 2. Get cumulative file size
      return files.Sum((file) => file.GetFileSize());
    }
  }
}
