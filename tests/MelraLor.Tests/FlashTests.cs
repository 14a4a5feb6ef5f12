using System.Diagnostics;
using System.IO;
using Xunit;
using static MelraLor.Tests.TestSupport;

namespace MelraLor.Tests
{
    /// <summary>
    /// The built loader, started with -s by stubs/start.sh against the stand-in device. The images are
    /// of a real size: with only a few blocks over loopback the next image's BOOTP server would be
    /// asked to start before the last one has closed, which no real download meets.
    /// </summary>
    public class FlashTests
    {
        /// <summary>
        /// With 512-byte blocks this is 293 blocks, since 150000 / 512 rounds up to 293. The
        /// application image is 235 blocks.
        /// </summary>
        private static readonly byte[] FileSystem = Image(150000, 9);
        private static readonly byte[] App = Image(120000, 10);

        private static string Package(string dir)
        {
            return MakeCbz(dir, "version:2.1.0\r\nfilesystem_bin:fs.bin\r\napplication_bin:app.bin\r\n",
                "fs.bin", FileSystem, "app.bin", App);
        }

        /// <summary>
        /// Loader options are joined with single spaces, unquoted, so no argument may contain a
        /// space. Device options reach the stub through DEVICE_OPTIONS.
        /// </summary>
        private static int Flash(string deviceOptions, params string[] loaderOptions)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(RepoRoot, "stubs", "start.sh"), string.Join(" ", loaderOptions));
            start.UseShellExecute = false;
            start.EnvironmentVariables["DEVICE_OPTIONS"] = deviceOptions;
            using (Process process = Process.Start(start))
            {
                // After 90 seconds the loader is killed, so a hung flash fails the test instead of
                // blocking the run.
                if (!process.WaitForExit(90000))
                {
                    process.Kill();
                    Assert.Fail("the flash did not end");
                }

                return process.ExitCode;
            }
        }

        [Fact]
        public void DefaultModeFlashesTheFileSystemThenTheApplication()
        {
            string dir = NewFolder();
            string received = Path.Combine(dir, "received");

            // A silent flash that finishes exits with 1, not 0. The stub writes each image it
            // receives under its own name in the -out folder.
            Assert.Equal(1, Flash("-out " + received, "-s", "-f", Package(dir)));
            Assert.Equal(FileSystem, File.ReadAllBytes(Path.Combine(received, "fs.bin")));
            Assert.Equal(App, File.ReadAllBytes(Path.Combine(received, "app.bin")));
        }

        [Fact]
        public void AdvancedModeLogsInAndFlashesOnlyTheCheckedImage()
        {
            string dir = NewFolder();
            string received = Path.Combine(dir, "received");

            // The -u password must match the device's -password. With -fs only the checked
            // filesystem image is sent, so app.bin never arrives.
            Assert.Equal(1, Flash("-password secret -out " + received, "-s", "-fs", "-u", "secret", "-f", Package(dir)));
            Assert.Equal(FileSystem, File.ReadAllBytes(Path.Combine(received, "fs.bin")));
            Assert.False(File.Exists(Path.Combine(received, "app.bin")));
        }

        [Fact]
        public void RecoverModeFlashesAPackageToADeviceRestartedByHand()
        {
            string dir = NewFolder();
            string received = Path.Combine(dir, "received");

            // Here the device runs with -rescue and asks for images without an AT command.
            Assert.Equal(1, Flash("-rescue -out " + received, "-s", "-r", "-f", Package(dir)));
            Assert.Equal(FileSystem, File.ReadAllBytes(Path.Combine(received, "fs.bin")));
            Assert.Equal(App, File.ReadAllBytes(Path.Combine(received, "app.bin")));
        }

        [Fact]
        public void AWrongAtPasswordEndsASilentFlashAsFailed()
        {
            string dir = NewFolder();

            // Mono ends with -2 as 254.
            Assert.Equal(254, Flash("-password secret", "-s", "-fs", "-u", "wrong", "-f", Package(dir)));
        }

        [Fact]
        public void RescueModeServesABinToTheBootloader()
        {
            string dir = NewFolder();
            string received = Path.Combine(dir, "received");
            string bin = Path.Combine(dir, "rescue.bin");
            File.WriteAllBytes(bin, FileSystem);

            // A file that is not a .cbz is served whole, under its own file name.
            Assert.Equal(1, Flash("-rescue -out " + received, "-s", "-f", bin));
            Assert.Equal(FileSystem, File.ReadAllBytes(Path.Combine(received, "rescue.bin")));
        }
    }
}
