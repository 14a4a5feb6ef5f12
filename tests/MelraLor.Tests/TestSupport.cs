using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ionic.Zip;
using OWSPALoaderCli;
using Xunit;

// The tests share the loader's fixed ports (67, 69) and its static servers, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelraLor.Tests
{
    internal static class TestSupport
    {
        public static readonly string RepoRoot = FindRepoRoot();

        private static string FindRepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "start.sh")))
            {
                dir = dir.Parent;
            }

            return dir.FullName;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melralor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static byte[] Image(int size, int seed)
        {
            byte[] data = new byte[size];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>Writes a .cbz holding files.txt and the given entries (name, bytes, name, bytes...).</summary>
        public static string MakeCbz(string dir, string filesTxt, params object[] entries)
        {
            string path = Path.Combine(dir, "fw.cbz");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("files.txt", filesTxt);
                for (int i = 0; i < entries.Length; i += 2)
                {
                    zip.AddEntry((string)entries[i], (byte[])entries[i + 1]);
                }

                zip.Save(path);
            }

            return path;
        }

        /// <summary>The loader's saved settings, which a new window reads.</summary>
        public static System.Configuration.ApplicationSettingsBase Settings
        {
            get
            {
                return (System.Configuration.ApplicationSettingsBase)typeof(MainWindow).Assembly
                    .GetType("MelraLor.Properties.Settings").GetProperty("Default").GetValue(null);
            }
        }

        /// <summary>Shows a new window with the given command line, with no settings saved before.</summary>
        public static MainWindow Show(params string[] args)
        {
            foreach (System.Configuration.SettingsProperty property in Settings.Properties)
            {
                Settings[property.Name] = property.DefaultValue;
            }

            Settings.Save();
            return Reopen(args);
        }

        /// <summary>Reads the saved settings back from the disk and shows a new window, as a new start does.</summary>
        public static MainWindow Reopen(params string[] args)
        {
            Settings.Reload();
            MainWindow window = new MainWindow(new Arguments(args));
            window.Show();
            Application.DoEvents();
            return window;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static ToolStripStatusLabel Status(MainWindow window)
        {
            return (ToolStripStatusLabel)Find<StatusStrip>(window, "statusStrip1").Items["toolStripStatusLabel1"];
        }

        /// <summary>
        /// A device on 127.0.0.1 that answers the first command of one connection with the reply,
        /// then stops listening. The task gives the command it read.
        /// </summary>
        public static Task<string> AnswerOneCommand(string reply, out int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    listener.Stop();
                    byte[] buffer = new byte[64];
                    int count = client.GetStream().Read(buffer, 0, buffer.Length);
                    byte[] answer = Encoding.ASCII.GetBytes(reply);
                    client.GetStream().Write(answer, 0, answer.Length);
                    return Encoding.ASCII.GetString(buffer, 0, count);
                }
            });
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            return condition();
        }
    }
}
