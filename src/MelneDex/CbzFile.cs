/*
 * Reads a firmware package that is a zip archive containing an index file, files.txt, made of
 * "tag:entry" lines. The constructor opens the archive once, reads the index into a string, and
 * uses line-anchored regular expressions on that string to find which entries hold the bootloader,
 * the application image and the file-system image. Each of those entries is copied into its own
 * in-memory stream before the archive is closed, so the streams stay usable afterwards.
 * GetFirmwareVersion and GetContent reopen the archive by its stored path and parse the index
 * again. GetBootVersion scans the bootloader stream for a version marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using ionic.utils.zip;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MelneDex
{
    public class CbzFile
    {
        #region Private Constants

        /// <summary>
        /// Name of the index entry; every reading path opens this entry first.
        /// </summary>
        private const string CBZ_INFORMATION_FILE = @"files.txt";
        /// <summary>
        /// The three public tags are the keys of FirmwareFileNames, so callers can look up entry
        /// names with them.
        /// </summary>
        public const string CBZ_BOOTLOADER_TAG = "bootloader:";
        public const string CBZ_APPLICATION_BIN_TAG = "application_bin:";
        public const string CBZ_FILESYSTEM_BIN_TAG = "filesystem_bin:";
        private const string CBZ_BGW_FIRMWARE_TAG = "bgwfirmware:";
        private const string CBZ_PLATFORM_TAG = "platform:";
        private const string CBZ_VERSION_TAG = "version:";
        /// <summary>
        /// Multiline mode makes ^ match at each line start, and the lazy group stops at the first
        /// \r, \n or end of text. For example, "application_bin:app.bin\r\n" gives group 1 =
        /// "app.bin".
        /// </summary>
        private const string BOOTLOADER_TAG_REGEXP = @"^bootloader:(.*?)([\r\n]|$)";
        private const string APPLICATION_BIN_TAG_REGEXP = @"^application_bin:(.*?)([\r\n]|$)";
        private const string BGW_FIRMWARE_TAG_REGEXP = @"^bgwfirmware:(.*?)([\r\n]|$)";
        private const string FILESYSTEM_BIN_TAG_REGEXP = @"^filesystem_bin:(.*?)([\r\n]|$)";
        private const string PLATFORM_TAG_REGEXP = @"^platform:(.*?)([\r\n]|$)";
        private const string VERSION_TAG_REGEXP = @"^version:(.*?)([\r\n]|$)";

        #endregion
        #region Private Variables and Properties
	
	    /// <summary>
	    /// Always holds exactly the three public tags as keys once construction has finished.
	    /// </summary>
	    private Dictionary<string, string> __firmwareFileNames;
        public Dictionary<string, string> FirmwareFileNames
        {
            get { return __firmwareFileNames; }
            private set { __firmwareFileNames = value; }
        }

        /// <summary>
        /// Each stream wraps a MemoryStream positioned at 0. If its tag is absent, the stream is
        /// empty but not null.
        /// </summary>
        private BufferedStream __bootLoaderStream;
        private BufferedStream __applicationStream;
        private BufferedStream __fileSystemStream;

        public BufferedStream BootLoaderStream
        {
            get { return __bootLoaderStream; }
            private set { __bootLoaderStream = value; }
        }

        public BufferedStream ApplicationStream
        {
            get { return __applicationStream; }
            private set { __applicationStream = value; }
        }

        public BufferedStream FileSystemStream
        {
            get { return __fileSystemStream; }
            private set { __fileSystemStream = value; }
        }

        private string __cbzFilePath;
        private string CbzFilePath
        {
            get { return __cbzFilePath; }
            set { __cbzFilePath = value; }
        }

        #endregion

        /// <summary>
        /// All the extraction happens here, so a bad path or a malformed archive fails at
        /// construction.
        /// </summary>
        public CbzFile(string cbzFilePath)
        {
            CbzFilePath = cbzFilePath;
            Initialize();
        }

        private void Initialize()
        {
            MemoryStream informationStream = new MemoryStream(500);
            StreamReader informationFileReader;
            string informationBuffer;
            using (ZipFile zipFile = ZipFile.Read(CbzFilePath))
            {
                // Extracts into memory and rewinds so that ReadToEnd starts at the first byte.
                zipFile[CBZ_INFORMATION_FILE].Extract(informationStream);
                informationStream.Seek(0, SeekOrigin.Begin);
                informationFileReader = new StreamReader(informationStream);
                informationBuffer = informationFileReader.ReadToEnd();
                // The three streams must be extracted inside the using block, while the archive is
                // still open.
                BootLoaderStream = GetBootloaderStream(zipFile, informationBuffer);
                ApplicationStream = GetApplicationBinStream(zipFile, informationBuffer);
                FileSystemStream = GetFileSystemBinStream(zipFile, informationBuffer);
                zipFile.Dispose();
            }
            // Needs only the index text, so it can run after the archive is closed.
            FirmwareFileNames = GetFirmwareFileNames(informationBuffer);
        }

        /// <summary>
        /// Returns an empty stream when the index has no bootloader line.
        /// </summary>
        private static BufferedStream GetBootloaderStream(ZipFile zipFile, string buffer)
        {
            // 9k should be enough buffer
            MemoryStream bootLoaderStream = new MemoryStream(9 * 1000);

            Regex tagRegex = new Regex(BOOTLOADER_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
            Match bootTagMatch = tagRegex.Match(buffer);
            if (bootTagMatch != Match.Empty)
            {
                // The index value is used as the entry name exactly as written, including any
                // spaces after the colon.
                zipFile[bootTagMatch.Groups[1].Value].Extract(bootLoaderStream);
                bootLoaderStream.Seek(0, SeekOrigin.Begin);
            }
            // The wrapper reads from position 0, because the inner stream was rewound after
            // extraction.
            return new BufferedStream(bootLoaderStream);
        }

        private static BufferedStream GetApplicationBinStream(ZipFile zipFile, string buffer)
        {
            MemoryStream _stream = new MemoryStream(122880); // 120k should be enough buffer

            Regex tagRegex = new Regex(APPLICATION_BIN_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
            Match appTagMatch = tagRegex.Match(buffer);
            if (appTagMatch != Match.Empty)
            {
                zipFile[appTagMatch.Groups[1].Value].Extract(_stream);
                _stream.Seek(0, SeekOrigin.Begin);
            }
            return new BufferedStream(_stream);
        }

        /// <summary>
        /// When an index has both tags, a bgwfirmware line takes precedence over filesystem_bin.
        /// </summary>
        private static BufferedStream GetFileSystemBinStream(ZipFile zipFile, string buffer)
        {
            MemoryStream _stream = new MemoryStream(225280); // 220k should be enough buffer

            Regex tagRegex = new Regex(BGW_FIRMWARE_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
            Match fileTagMatch = tagRegex.Match(buffer);
            if (fileTagMatch != Match.Empty)
            {
                zipFile[fileTagMatch.Groups[1].Value].Extract(_stream);
                _stream.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                // filesystem_bin is tried only when no bgwfirmware line exists, and at most one
                // entry is ever extracted.
                tagRegex = new Regex(FILESYSTEM_BIN_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                fileTagMatch = tagRegex.Match(buffer);
                if (fileTagMatch != Match.Empty)
                {
                    zipFile[fileTagMatch.Groups[1].Value].Extract(_stream);
                    _stream.Seek(0, SeekOrigin.Begin);
                }
            }
            return new BufferedStream(_stream);
        }

        /// <summary>
        /// On a missing tag, the failed match's group 1 is the empty string, so each key is still
        /// added with "" as its value.
        /// </summary>
        private static Dictionary<string, string> GetFirmwareFileNames(string buffer)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            Regex tagRegex = new Regex(BOOTLOADER_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
            Match match = tagRegex.Match(buffer);
            list.Add(CBZ_BOOTLOADER_TAG, match.Groups[1].Value);

            tagRegex = new Regex(APPLICATION_BIN_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
            match = tagRegex.Match(buffer);
            list.Add(CBZ_APPLICATION_BIN_TAG, match.Groups[1].Value);

            tagRegex = new Regex(BGW_FIRMWARE_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
            match = tagRegex.Match(buffer);
            if (match != Match.Empty)
            {
                // A bgwfirmware entry name is stored under the filesystem_bin key, which matches
                // the precedence used by GetFileSystemBinStream.
                list.Add(CBZ_FILESYSTEM_BIN_TAG, match.Groups[1].Value);
            }
            else
            {
                tagRegex = new Regex(FILESYSTEM_BIN_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                match = tagRegex.Match(buffer);
                list.Add(CBZ_FILESYSTEM_BIN_TAG, match.Groups[1].Value);
            }
 
            return list;
        }
		
        /// <summary>
        /// Reopens the archive on every call. The result is the text after "version:" on the first
        /// such line, or "" when there is none.
        /// </summary>
        public string GetFirmwareVersion()
        {
            MemoryStream informationStream = new MemoryStream(500);
            StreamReader informationFileReader;
            string informationBuffer;
            Regex tagRegex;
            Match match;
            string version;
            using (ZipFile zipFile = ZipFile.Read(CbzFilePath))
            {
                zipFile[CBZ_INFORMATION_FILE].Extract(informationStream);
                informationStream.Seek(0, SeekOrigin.Begin);
                informationFileReader = new StreamReader(informationStream);
                informationBuffer = informationFileReader.ReadToEnd();

                tagRegex = new Regex(VERSION_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                match = tagRegex.Match(informationBuffer);
                version = match.Groups[1].Value;
                zipFile.Dispose();
            }
            return version;
        }

        /// <summary>
        /// Each "String" output receives the tag text in front of the colon, and its partner
        /// receives the entry name. All six outputs start as empty strings, so a missing tag leaves
        /// both of its outputs empty.
        /// </summary>
        public void GetContent(out string bootString, out string boot, out string firmString, out string firm, out string appString, out string app)
        {
            MemoryStream informationStream = new MemoryStream(500);
            app = string.Empty;
            firm = string.Empty;
            boot = string.Empty;
            bootString = string.Empty;
            firmString = string.Empty;
            appString = string.Empty;
            using (ZipFile zipFile = ZipFile.Read(CbzFilePath))
            {
                zipFile[CBZ_INFORMATION_FILE].Extract(informationStream);
                informationStream.Seek(0, SeekOrigin.Begin);
                StreamReader informationFileReader = new StreamReader(informationStream);
                string informationBuffer = informationFileReader.ReadToEnd();

                Regex tagRegex = new Regex(BOOTLOADER_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                Match match = tagRegex.Match(informationBuffer);
                if (match.Success)
                {
                    // Groups[0] holds the whole match, for example "bootloader:boot.bin\r", and
                    // cutting it at the first colon gives "bootloader".
                    bootString = match.Groups[0].Value;
                    bootString = bootString.Substring(0, bootString.IndexOf(":"));
                    boot = match.Groups[1].Value;
                }

                tagRegex = new Regex(BGW_FIRMWARE_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                match = tagRegex.Match(informationBuffer);
                // Same precedence as the stream extraction. Here firmString shows which tag won,
                // either "bgwfirmware" or "filesystem_bin".
                if (!match.Success)
                {
                    tagRegex = new Regex(FILESYSTEM_BIN_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                    match = tagRegex.Match(informationBuffer);
                }
                if (match.Success)
                {
                    firmString = match.Groups[0].Value;
                    firmString = firmString.Substring(0, firmString.IndexOf(":"));
                    firm = match.Groups[1].Value;
                }

                tagRegex = new Regex(APPLICATION_BIN_TAG_REGEXP, RegexOptions.Multiline | RegexOptions.Compiled);
                match = tagRegex.Match(informationBuffer);
                if (match.Success)
                {
                    appString = match.Groups[0].Value;
                    appString = appString.Substring(0, appString.IndexOf(":"));
                    app = match.Groups[1].Value;
                }
            }
        }

        /// <summary>
        /// Reads BootLoaderStream from its current position, one byte per char. Returns the text
        /// between "stellaris" plus one separator character and the next " [". For example,
        /// "xstellaris 1.2 [" gives u = 1 and v = 14, so the substring starts at 11 with length 3:
        /// "1.2". A marker counts only if it appears after the first byte and a " [" follows it;
        /// otherwise the result is empty.
        /// </summary>
        public string GetBootVersion()
        {
            string content = string.Empty, version = string.Empty;
            int i;
            // Builds the text one char per byte, so each byte value from 0 to 255 maps to the code
            // point of the same number.
            for (i = 0; i < BootLoaderStream.Length; i++)
            {
                content += (char)BootLoaderStream.ReadByte();
            }
            int u = content.IndexOf("stellaris");
            // The index of the marker must be greater than 0, so a marker starting at the very
            // first byte is ignored.
            if (u > 0)
            {
                int v = content.IndexOf(" [", u);
                if (v > u + "stellaris".Length)
                {
                    version = content.Substring(u + "stellaris".Length + 1, v - u - "stellaris".Length - 1);
                }
            }

            return version;
        }


    }
}
