using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelneDex;
using Xunit;
using static MelraLor.Tests.TestSupport;

namespace MelraLor.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// A single folder and package are shared by every test in this class.
        /// </summary>
        private static readonly string Dir = NewFolder();
        private static readonly string Cbz = MakeCbz(Dir, "version:2.1.0\r\nfilesystem_bin:fs.bin\r\napplication_bin:app.bin\r\n",
            "fs.bin", Image(2000, 1), "app.bin", Image(1000, 2));

        [Fact]
        public void StartsWithTitleLogoHostsAndThePackage()
        {
            MainWindow window = Show("-f", Cbz);
            try
            {
                Assert.Equal("IXDEZO Flash Loader 1.0", window.Text);
                // The logo is expected at its stored size of 87 by 12 pixels.
                Assert.Equal(new Size(87, 12), Find<PictureBox>(window, "pictureBoxLogo").Image.Size);
                Assert.NotEmpty(Find<ComboBox>(window, "comboBoxHostIP").Items);
                // The size is the .cbz file's own length in bytes, not the images' total.
                Assert.Equal("Version: 2.1.0\nSize: " + new FileInfo(Cbz).Length + " bytes",
                    Find<Label>(window, "labelFileInformation").Text);
                Assert.True(Find<Button>(window, "buttonLoad").Enabled);
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void ABinIsRescueModeAndAMissingFileDisablesFlash()
        {
            string bin = Path.Combine(Dir, "rescue.bin");
            File.WriteAllBytes(bin, Image(700, 3));
            MainWindow window = Show("-f", Cbz);
            try
            {
                ComboBox fileName = Find<ComboBox>(window, "comboBoxFileName");
                Label info = Find<Label>(window, "labelFileInformation");
                Button flash = Find<Button>(window, "buttonLoad");

                // Setting the text updates the label and the button at once, with no event loop
                // needed. Two spaces follow "Rescue mode:".
                fileName.Text = bin;
                Assert.Equal("Rescue mode:  rescue.bin\nSize: 700 bytes", info.Text);
                Assert.True(flash.Enabled);

                // A path that does not exist turns the label red and disables flashing.
                fileName.Text = Path.Combine(Dir, "missing.cbz");
                Assert.Equal("Invalid path or .cbz file!", info.Text);
                Assert.Equal(Color.Red, info.ForeColor);
                Assert.False(flash.Enabled);
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void HelpAboutOpensTheAboutBoxAndOkClosesIt()
        {
            MainWindow window = Show("-f", Cbz);
            AboutBox shown = null;
            // The about box is modal, so PerformClick does not return until it closes. This idle
            // handler runs inside its message loop and clicks OK, so the test does not hang.
            void CloseAbout(object sender, System.EventArgs e)
            {
                shown = Application.OpenForms.OfType<AboutBox>().FirstOrDefault();
                if (shown != null)
                {
                    Find<Button>(shown, "okButton").PerformClick();
                }
            }

            Application.Idle += CloseAbout;
            try
            {
                MenuStrip menu = Find<MenuStrip>(window, "menuStrip1");
                ToolStripMenuItem help = (ToolStripMenuItem)menu.Items["helpToolStripMenuItem"];
                help.DropDownItems["aboutToolStripMenuItem1"].PerformClick();

                Assert.NotNull(shown);
                // A dialog closed by OK is only hidden, so this shows that the menu handler
                // disposes it.
                Assert.True(shown.IsDisposed);
            }
            finally
            {
                // This must be unhooked, or idle time in later tests would keep looking for about
                // boxes.
                Application.Idle -= CloseAbout;
                window.Close();
            }
        }

        [Fact]
        public void ClosingSavesTheSettingsThatTheNextStartShows()
        {
            MainWindow first = Show("-f", Cbz, "-h", "127.0.0.1", "-e", "127.0.0.5", "-p", "8081");
            // Closing saves the host, the IXDEZO address and port, and the file history. Reopen
            // must start from those saved settings.
            first.Close();

            MainWindow next = Reopen();
            try
            {
                Assert.Equal("127.0.0.1", Find<ComboBox>(next, "comboBoxHostIP").Text);
                Assert.Equal("127.0.0.5", Find<TextBox>(next, "textBoxIxdezoIp").Text);
                Assert.Equal("8081", Find<TextBox>(next, "textBoxIxdezoPort").Text);
                Assert.Equal(Cbz, Find<ComboBox>(next, "comboBoxFileName").Items[0]);
            }
            finally
            {
                next.Close();
            }
        }

        [Fact]
        public void AFileGivenWithFOutranksTheSavedHistory()
        {
            string bin = Path.Combine(Dir, "history.bin");
            File.WriteAllBytes(bin, Image(700, 4));
            // This puts the .bin at the head of the saved history before the next start.
            Show("-f", bin).Close();

            MainWindow next = Reopen("-f", Cbz);
            try
            {
                Assert.Equal(Cbz, Find<ComboBox>(next, "comboBoxFileName").Text);
                Assert.Equal("Version: 2.1.0\nSize: " + new FileInfo(Cbz).Length + " bytes",
                    Find<Label>(next, "labelFileInformation").Text);
            }
            finally
            {
                next.Close();
            }
        }

        [Fact]
        public void AbortDuringAFlashEnablesTheUiAgain()
        {
            // Nothing answers on the AT port, so the loader waits for the bootloader's request.
            MainWindow window = Show("-f", Cbz, "-h", "127.0.0.1", "-e", "127.0.0.1", "-p", "1");
            try
            {
                Button flash = Find<Button>(window, "buttonLoad");
                Button abort = Find<Button>(window, "buttonAbort");
                // The flash runs in the background, so the click returns with Abort already
                // showing.
                flash.PerformClick();
                Assert.True(abort.Visible);
                // Waiting for the server makes the abort land in the middle of a flash.
                Assert.True(WaitFor(() => BootPServer.Running, 5000));

                abort.PerformClick();

                Assert.Equal("Aborted!", Status(window).Text);
                Assert.True(flash.Visible && flash.Enabled);
                Assert.False(abort.Visible);
                Assert.True(Find<GroupBox>(window, "groupBoxFileSelect").Enabled);
                // Abort must also stop the server within 5 seconds, or its port stays taken.
                Assert.True(WaitFor(() => !BootPServer.Running, 5000));
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void AdvancedModeFromTheCommandLineIsTurnedOffByItsMenu()
        {
            // The -fs option starts in advanced mode with only the filesystem image checked. Items
            // read "name (tag)".
            MainWindow window = Show("-f", Cbz, "-fs");
            try
            {
                CheckedListBox files = Find<CheckedListBox>(window, "checkedListBoxFiles");
                ToolStripMenuItem settings = (ToolStripMenuItem)Find<MenuStrip>(window, "menuStrip1").Items["settingsToolStripMenuItem"];
                ToolStripMenuItem advanced = (ToolStripMenuItem)settings.DropDownItems["advancedFileModeToolStripMenuItem"];
                Assert.True(files.Visible);
                Assert.Equal(new object[] { "fs.bin (filesystem_bin)" }, files.CheckedItems.Cast<object>());

                // Clicking the checked menu item turns advanced mode off and hides the list.
                advanced.PerformClick();

                Assert.False(files.Visible);
                Assert.False(advanced.Checked);
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void AWrongAtPasswordStopsTheFlash()
        {
            Task<string> refuse = AnswerOneCommand("ERROR\r\n", out int port);
            MainWindow window = Show("-f", Cbz, "-fs", "-u", "wrong", "-h", "127.0.0.1", "-e", "127.0.0.1", "-p", port.ToString());
            try
            {
                Find<Button>(window, "buttonLoad").PerformClick();

                // This waits until the device has actually received the login command.
                Assert.True(refuse.Wait(5000));
                Assert.Equal("Failed to login, verify AT Password", Status(window).Text);
                Assert.True(Find<Button>(window, "buttonLoad").Enabled);
                // After a failed login the server must not start, even a second later.
                Assert.False(WaitFor(() => BootPServer.Running, 1000));
            }
            finally
            {
                // A bootloader server left waiting would hold its port for the next tests.
                if (BootPServer.Running)
                {
                    BootPServer.RequestStop();
                    WaitFor(() => !BootPServer.Running, 5000);
                }

                window.Close();
            }
        }

        [Fact]
        public void ChoosingAPrivateHostAddressFillsTheDevicesDefault()
        {
            // The window is never shown; the selection handler runs without it.
            MainWindow window = new MainWindow();
            ComboBox host = Find<ComboBox>(window, "comboBoxHostIP");
            TextBox device = Find<TextBox>(window, "textBoxIxdezoIp");
            host.Items.AddRange(new object[] { "192.168.1.20", "10.1.2.3" });

            host.SelectedIndex = 0;
            Assert.Equal("192.168.0.99", device.Text);
            host.SelectedIndex = 1;
            Assert.Equal("10.0.0.99", device.Text);
            window.Dispose();
        }
    }
}
