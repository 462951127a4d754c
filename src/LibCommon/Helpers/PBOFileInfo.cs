/*
 * Reads one entry of an archive's entry table from a BinaryReader: a NUL-terminated name followed
 * by five 32-bit integers. PBO.LoadFileList creates these one after another on the same reader
 * until an entry reads as the terminator. Read errors are logged at debug level and leave the
 * unread fields at zero.
 */
namespace LibCommon.Helpers
{
    using System;
    using System.IO;

    using log4net;

    // Thanks! http://www.codeproject.com/Tips/694623/Pack-and-Expack-Armed-Assault-PBO-Packed-Format

    public class PBOFileInfo
    {
        /// <summary>
        /// Size of the name buffer; LoadName reads at most this many characters.
        /// </summary>
        private const uint NameMaxLen = 1024 + 1;

        private static readonly ILog _log = LogManager.GetLogger("");

        private readonly int _length;
        private readonly string _name;
        private readonly int _compressedMagic;
        private readonly Stream _pboStream;
        private readonly int _comSize;
        private readonly int _time;

        public int StartOffset { get; set; }

        public int Length
        {
            get
            {
                return this._length;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public int CompressedMagic
        {
            get
            {
                return this._compressedMagic;
            }
        }

        public bool IsTerminator
        {
            get
            {
                // An entry is the terminator only when its name is empty and every integer field
                // is zero, including StartOffset as read, before any caller changes it.
                return this.Name == "" && this.CompressedMagic == 0 && this._comSize == 0 && this.StartOffset == 0 && this._time == 0 && this.Length == 0;
            }
        }

        public PBOFileInfo(BinaryReader br)
        {
            if (br == null)
            {
                throw new ArgumentNullException();
            }

            _pboStream = br.BaseStream;

            try
            {
                _name = LoadName(br);
                _compressedMagic = br.ReadInt32();
                _comSize = br.ReadInt32();
                StartOffset = br.ReadInt32();
                _time = br.ReadInt32();
                _length = br.ReadInt32();
            }
            catch (Exception ex)
            {
                Logger.Log.DebugFormat("{0}", ex);
            }
        }

        private static String LoadName(BinaryReader br)
        {
            char[] data = new char[NameMaxLen];
            int i = 0;

            // Stops at the first NUL, which is consumed but not stored. A name of 1025 characters
            // with no NUL is cut there and the next read starts right after it. Example: the
            // characters a, b, NUL give "ab" with the reader past the NUL.
            for (; i < NameMaxLen; ++i)
            {
                char c = br.ReadChar();
                if (c == '\0')
                {
                    break;
                }
                data[i] = c;
            }

            return new String(data, 0, i);
        }
    }
}
