using System.IO;
using MelneDex;
using Xunit;
using static MelraLor.Tests.TestSupport;

namespace MelraLor.Tests
{
    public class CbzFileTests
    {
        /// <summary>
        /// The test expects GetBootVersion to return the "2.4" that follows "stellaris" in this
        /// image, and not any manifest value.
        /// </summary>
        private static readonly byte[] Boot = System.Text.Encoding.ASCII.GetBytes("xxstellaris 2.4 [build]");
        private static readonly byte[] FileSystem = Image(3000, 4);
        private static readonly byte[] Bgw = Image(2500, 5);
        private static readonly byte[] App = Image(1500, 6);

        [Fact]
        public void ImagesAreReadUnderTheirTagKeys()
        {
            // Lines end in \r\n here and in \n in the next test, so both line endings must parse.
            CbzFile cbz = new CbzFile(MakeCbz(NewFolder(),
                "version:2.3.1\r\nbootloader:boot.bin\r\nfilesystem_bin:fs.bin\r\napplication_bin:app.bin\r\n",
                "boot.bin", Boot, "fs.bin", FileSystem, "app.bin", App));

            Assert.Equal("boot.bin", cbz.FirmwareFileNames[CbzFile.CBZ_BOOTLOADER_TAG]);
            Assert.Equal("fs.bin", cbz.FirmwareFileNames[CbzFile.CBZ_FILESYSTEM_BIN_TAG]);
            Assert.Equal("app.bin", cbz.FirmwareFileNames[CbzFile.CBZ_APPLICATION_BIN_TAG]);
            Assert.Equal(FileSystem, Read(cbz.FileSystemStream));
            Assert.Equal(App, Read(cbz.ApplicationStream));
            Assert.Equal("2.3.1", cbz.GetFirmwareVersion());
            Assert.Equal("2.4", cbz.GetBootVersion());
        }

        [Fact]
        public void BgwFirmwareIsPreferredToTheFileSystemImage()
        {
            CbzFile cbz = new CbzFile(MakeCbz(NewFolder(),
                "version:1.0\nfilesystem_bin:fs.bin\nbgwfirmware:bgw.bin\napplication_bin:app.bin\n",
                "fs.bin", FileSystem, "bgw.bin", Bgw, "app.bin", App));

            // When both are present, bgwfirmware takes the filesystem key and its stream.
            Assert.Equal("bgw.bin", cbz.FirmwareFileNames[CbzFile.CBZ_FILESYSTEM_BIN_TAG]);
            Assert.Equal(Bgw, Read(cbz.FileSystemStream));

            cbz.GetContent(out string bootString, out string boot, out string firmString, out string firm,
                out string appString, out string app);
            // An absent bootloader gives two empty strings, and the reported tag is bgwfirmware,
            // not filesystem_bin.
            Assert.Equal(new[] { "", "", "bgwfirmware", "bgw.bin", "application_bin", "app.bin" },
                new[] { bootString, boot, firmString, firm, appString, app });
        }

        [Fact]
        public void AMissingTagGivesAnEmptyNameAndStream()
        {
            CbzFile cbz = new CbzFile(MakeCbz(NewFolder(), "version:2.0\r\napplication_bin:app.bin\r\n", "app.bin", App));

            // A missing tag still has its key, holding an empty name. Its stream is empty rather
            // than null.
            Assert.Equal(string.Empty, cbz.FirmwareFileNames[CbzFile.CBZ_BOOTLOADER_TAG]);
            Assert.Equal(string.Empty, cbz.FirmwareFileNames[CbzFile.CBZ_FILESYSTEM_BIN_TAG]);
            Assert.Empty(Read(cbz.FileSystemStream));
            Assert.Equal(string.Empty, cbz.GetBootVersion());
        }

        /// <summary>
        /// The copy starts at the stream's current position.
        /// </summary>
        private static byte[] Read(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
