/*
 * Opens a packed addon archive, reads its fixed header and the NUL-separated property block that
 * follows, and classifies the addon by a header value, its folder and its file name. The
 * constructor does all the work through Init. Init checks the path and extension and opens a
 * BinaryReader that stays open. Load, LoadProperties and GetAddonType then run in that order over
 * the same stream, optionally followed by LoadFileList to collect entry names. Callers must
 * Dispose the object to release the file. Static helpers read and write a plain key=value property
 * file separately from any archive.
 */
namespace LibCommon.Helpers
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    using LibCommon.Extension_methods;

    using log4net;

    using Path = System.IO.Path;

    /// <summary>
    ///     Reads the PBO header and determines the addon type.
    /// </summary>
    public class PBO : IDisposable
    {
        /// <summary>
        /// Values compared against the first header integer; only A3172 is checked, in
        /// GetAddonType.
        /// </summary>
        private enum Origin
        {
            FileBank = 0x65727300,
            A3172 = 0x7373696D
        }

        private static readonly ILog _log = LogManager.GetLogger("");
        private readonly string _filePath;
        /// <summary>
        /// Filled only by LoadFileList, so it stays empty unless the file list was requested.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _fileList = new System.Collections.Generic.List<string>();
        private BinaryReader _br;
        private int _comSize;
        private int _compressedMagic;
        private bool _encrypted;
        private string _fileExtension;
        private string _fileName;
        private bool _loadFileList;
        private int _length;
        private string _prefix;
        private string _product;
        private int _startOffset;
        private Stream _stream;
        private bool _standalone;
        private int _time;
        /// <summary>
        /// Starts as Any so a file rejected in Init still reports a type.
        /// </summary>
        private Type _addonType = Type.Any;
        private string _version;
        private string _createdAt;

        public PBO(string path, bool loadFileList = false)
        {
            _filePath = path;
            _loadFileList = loadFileList;
            Init();
        }

        /// <summary>
        /// Each Description holds a regex tested case-insensitively against the archive's file name
        /// in GetAddonType. Members are tried in declaration order and the first match wins, so
        /// MapDataLayers and MapData are tried before Map. MissionPbo and EnfusionCore carry no
        /// pattern and come only from the explicit checks.
        /// </summary>
        public enum Type
        {
            [Description(@"\b((air|armor|soft|boat|static|weapon(s|)|drones|vehicles)_.*)\b")]
            Assets,

            [Description(@"\b((characters)_.*)\b")]
            Characters,

            [Description(@"\b((gear)_.*)\b")]
            Gear, 

            [Description(@"\b((anims|cargoposes)_.*)\b")]
            Anims,

            [Description(@"\b((Ui|editor(|previews)|3den)_.*)\b")]
            Ui,

            [Description(@"\b((Modules|functions)_.*)\b")]
            Functions,

            [Description(@"\b((map|worlds)_(.*)_data_layers(.*))\b")]
            MapDataLayers,

            [Description(@"\b((map|worlds)_(.*)_(data|scenes.*)(?!layer))\b")]
            MapData,

            [Description(@"\b((map|worlds)_(?!data)([A-z]+))\b")]
            Map,

            [Description(@"dubbing_*")]
            Dubbing,

            [Description(@"language_*")]
            Language,

            [Description(@"missions*")]
            Missions,

            [Description(@"(Sounds|music).*")]
            Sounds,

            [Description(@"Structure_*")]
            Structures,

            [Description(@"\b((rocks|vegetation|props|plants|supplies)_.*)\b")]
            Props,

            [Description(@"")]
            Any,

            MissionPbo,

            EnfusionCore
        }

        public string Prefix
        {
            get
            {
                return _prefix;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
        }

        public string Product
        {
            get
            {
                return _product;
            }
        }

        public string CreatedAt
        {
            get
            {
                return this._createdAt;
            }
        }

        public string FileName
        {
            get
            {
                  return _fileName;
            } 
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
        }

        public string FileExtension
        {
            get
            {
                return _fileExtension;
            }
        }

        public bool Standalone
        {
            get
            {
                return _standalone;
            }
        }

        public bool Encrypted
        {
            get
            {
                return _encrypted;
            }
        }

        public Type AddonType
        {
            get
            {
                return _addonType;
            }
        }

        public System.Collections.Generic.List<string> FileList
        {
            get
            {
                return _fileList;
            }
        }

        public int StartOffset { get; set; }

        private void Init()
        {
            // On a missing file or a wrong extension the method logs and returns before opening
            // anything, leaving names, properties and the list empty and the type Any.
            if (!_filePath.IsFile())
            {
                _log.Fatal($"The PBO file doesn't exist.\n{_filePath}");
                return;
            }

            _fileExtension = Path.GetExtension(_filePath);

            // Path.GetExtension keeps the dot, so .pbo, .ebo and .fbo all pass this check.
            if (_fileExtension != null && !_fileExtension.EndsWith("bo"))
            {
                _log.Fatal($"The file isn't a valid PBO.\n{_filePath}");
                return;
            }

            // Encrypted archives still get their header and properties read, but their entry table
            // is never walked.
            _encrypted = _fileExtension.EndsWith("ebo") || _fileExtension.EndsWith("fbo");

            _fileName = Path.GetFileNameWithoutExtension(_filePath);

            // The reader and stream stay open after construction; Dispose closes them, and so
            // does a read that fails here before the exception goes on to the caller.
            _stream = File.OpenRead(_filePath);
            _br = new BinaryReader(_stream);

            try
            {
                Load();
                LoadProperties();
            }
            catch
            {
                Dispose();
                throw;
            }
            _addonType = GetAddonType();

            // Mission archives and encrypted ones are excluded from the entry walk.
            if (_loadFileList && !_encrypted && _addonType != Type.MissionPbo)
            {
                LoadFileList();
            }
        }

        /// <summary>
        /// Reads five little-endian 32-bit integers from the current position, which is the start
        /// of the file when called from Init. A read error is logged and leaves the remaining
        /// fields zero. Because the method is public, calling it again reads the next 20 bytes.
        /// </summary>
        public void Load()
        {
            try
            {
                _compressedMagic = _br.ReadInt32();
                _comSize = _br.ReadInt32();
                _startOffset = _br.ReadInt32();
                _time = _br.ReadInt32();
                _length = _br.ReadInt32();
            }
            catch (Exception ex)
            {
                _log.Fatal("Cannot read PBO file", ex);
            }
        }

        private void LoadProperties()
        {
            // Seeded with a non-zero character so that a single NUL at the very start doesn't end
            // the loop; it stops only at two NULs in a row.
            char previousChar = ';';
            string propertyBlock = "";

            while (true)
            {
                // Reads characters, not bytes, so the reader's text decoding decides how many
                // bytes each step consumes.
                char curChar = _br.ReadChar();
                propertyBlock = propertyBlock + curChar;

                // Check for the possibility that the 0 came from a read error
                if (previousChar == 0 && curChar == 0)
                {
                    break;
                }

                previousChar = curChar;
            }

            // Splitting on NUL gives alternating keys and values, and each recognised key takes
            // the next element as its value by advancing x. Example: the block prefix NUL a\mymod
            // NUL version NUL 2 NUL NUL gives prefix a\mymod and version 2, and the trailing empty
            // parts match no case.
            var splitArray = propertyBlock.Split('\0');
            for (var x = 0; x < splitArray.Length; x++)
            {
                switch (splitArray[x].Clean())
                {
                    case "prefix":
                        this._prefix = splitArray[++x];
                        break;

                    case "version":
                        this._version = splitArray[++x];
                        break;

                    case "product":
                        this._product = splitArray[++x];
                        break;

                    case "createdat":
                        this._createdAt = splitArray[++x];
                        break;
                }
            }

            // Standalone when the last backslash segment of the prefix equals the file name
            // without extension: prefix a\mymod with mymod.pbo gives true, with mymod_data.pbo
            // false. An archive with no prefix counts as standalone.
            if (!_prefix.IsNullOrEmpty())
            {
                var splitRes = _prefix.Split(new[] { @"\" }, StringSplitOptions.None);
                _standalone = splitRes[splitRes.Length - 1] == _fileName;
            }
            else
            {
                _standalone = true;
            }
        }

        private Type GetAddonType()
        {
            // A first header integer equal to A3172 marks a mission archive; this check comes
            // before the folder and name rules.
            if (_compressedMagic == (int)Origin.A3172)
            {
                return Type.MissionPbo;
            }

            string folderName = _filePath.ToFileInfo().Directory?.Name;

            if (folderName != null && folderName.Clean() == @"dta")
            {
                return Type.EnfusionCore;
            }

            var fileName = this._fileName.Clean();

            // Enum.GetValues returns members sorted by value, which here is declaration order, so
            // the first pattern that matches decides. Example: the name map_altis_data_layers
            // fails Assets through Functions and matches MapDataLayers before the MapData and Map
            // patterns are tried.
            foreach (var potentialType in Enum.GetValues(typeof(Type)))
            {
                var regexString = EnumHelpers<Type>.GetEnumDescription(potentialType.ToString());
                // A type whose description comes back empty is skipped, so it can only be returned
                // by the checks above or by the fallback.
                if (!regexString.IsNullOrEmpty())
                {
                    Regex reg;
                    try
                    {
                        reg = new Regex(regexString, RegexOptions.IgnoreCase);
                    }
                    catch (Exception e)
                    {
                        // A pattern that fails to compile aborts the whole scan and yields Any, so
                        // later types are not tested for this file.
                        Logger.Log.ErrorFormat("Failed to test the addon type {0} ({1}) for {2}", potentialType, regexString, fileName);
                        Logger.Log.ErrorFormat("{0}", e.Message);
                        return Type.Any;
                    }

                    var match = reg.Match(fileName);

                    if (match.Success)
                    {
                        return (Type)potentialType;
                    }
                }
            }

            // We should mark all owned pbos of anything else than mission.
            return Type.Any;
        }

        /// <summary>
        /// Continues reading where LoadProperties stopped, so the header and property block must be
        /// consumed first. Example: with a data start of 100 and entries of length 40 and 25, the
        /// names are added in order and the running offset goes 100, 140, 165.
        /// </summary>
        private void LoadFileList()
        {
            while (true)
            {
                PBOFileInfo file = new PBOFileInfo(_br);

                // The terminator check runs before StartOffset is overwritten, because
                // IsTerminator includes the offset as read from the entry.
                if (file.IsTerminator)
                {
                    break;
                }

                file.StartOffset = _startOffset;
                _startOffset += file.Length;
                _fileList.Add(file.Name);
            }
        }

        #region Static functions

        public static string[] ParsePropertyFile(string propertyFilePath)
        {
            // Prefix, Product, Version, CreatedAt
            var props = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };

            // A missing file yields four empty strings in the order noted above, so callers can
            // index the result without checking for null.
            if (!File.Exists(propertyFilePath))
            {
                return props;
            }

            string[] lines = File.ReadAllLines(propertyFilePath);

            foreach (var line in lines)
            {
                var data = line.Split(new[] { '=' });
                // Only lines with exactly one equals sign are used, so a value that itself
                // contains = is skipped; a repeated key keeps its last value.
                if (data.Length == 2)
                {
                    // Use ToLowerInvariant to get an invariant behaviour when comparing with english words
                    // such as "I" and "i" and similiar.
                    // http://msdn.microsoft.com/en-us/library/vstudio/bb2a6cdt(v=vs.100).aspx
                    var key = data[0].Clean();
                    var value = line.Split(new[] { '=' })[1];

                    switch (key)
                    {
                        case @"prefix":
                            props[0] = value;
                            break;
                        case @"product":
                            props[1] = value;
                            break;
                        case @"version":
                            props[2] = value;
                            break;
                        case @"createdat":
                            props[3] = value;
                            break;
                    }
                }
            }

            return props;
        }

        public static void WritePropertyFile(string propertyFilePath, string prefix, string product, string version)
        {
            // created - if value is dependent on time, that would be also set
            // but for PBO functionality it seems to be unnecessary

            string[] lines =
            {
                @"prefix=" + prefix,
                @"product=" + product,
                @"version=" + version,
            };

            // The old file is deleted outside the try, so a failing delete reaches the caller
            // while a failing write is only logged. The new file holds three lines and no
            // createdat.
            if (File.Exists(propertyFilePath))
            {
                File.Delete(propertyFilePath);
            }

            try
            {
                File.WriteAllLines(propertyFilePath, lines);
            }
            catch (Exception e)
            {
                _log.Fatal("Can't write the property file.", e);
            }
        }
        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // The null-conditional closes cover an object whose Init returned before opening the
            // file.
            _br?.Close();
            _stream?.Close();
        }
        #endregion

    }
}
