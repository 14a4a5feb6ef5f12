using MelraLor.Properties;

using MelneDex;

using Ionic.Zip;

using ionic.utils.zip;

using OWSPALoaderCli;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MelraLor
{
    public class MainWindow : System.Windows.Forms.Form
    {
        private const int NOT_FOUND = -1;
        private const int MAX_HISTORY_ENTRIES_TO_STORE = 10;
        private const string DEFAULT_SAVED_HOST_IP_ADDR = "0.0.0.0";

        private const string A_CLASS_NETWORK = "10.";
        private const string B_CLASS_NETWORK = "172.16.";
        private const string C_CLASS_NETWORK = "192.168.";
        private const string IXDEZO_DEFAULT_A_CLASS_NETWORK_IP_ADDR = "10.0.0.99";
        private const string IXDEZO_TEMP_DEFAULT_A_CLASS_NETWORK_IP_ADDR = "10.0.0.99";
        private const string IXDEZO_DEFAULT_C_CLASS_NETWORK_IP_ADDR = "192.168.0.99";
        private const string IXDEZO_TEMP_DEFAULT_C_CLASS_NETWORK_IP_ADDR = "192.168.0.99";

        public const int EXIT_CODE_FLASH_FAILED = -2;
        public const int EXIT_CODE_INIT_FAILED = -1;
        public const int EXIT_CODE_OK = 0;
        public const int EXIT_CODE_FLASH_SUCCEEDED = 1;

        private bool __advancedFileMode;
        private static FirmwareLoadStates __currentState;
        private bool __shouldAbort;
        private bool __manualReboot;
        private bool __ignoreBootloader;
        private bool __ignoreFileSystem;
        private bool __ignoreApplication;
        private static FirmwareLoadingModes __currentFlashMode;
        private bool __tftpServerRunning;
        private bool __isCbzFileMode;
        private readonly IXDEZO ixdezo = new IXDEZO();
        private BootPServer bootpServer;
        private Thread bootpServerThread;
        private CbzFile cbzFile;
        private FileInfo fileInfo;
        private int cbzVersion;
        private string firmString = "";
        private TftpServer tftpServer;
        private Thread tftpServerThread;
        private string appString = "";
        private string bootString = "";
        private OWSPALoaderCli.Arguments args;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxFileSelect;
        private System.Windows.Forms.Button buttonChooseFile;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ProgressBar progressBarFirmwareDownload;
        private System.Windows.Forms.GroupBox groupBoxSerialSettings;
        private System.Windows.Forms.Label labelIxdezoIpAddress;
        private System.Windows.Forms.Button buttonLoad;
        private System.Windows.Forms.PictureBox pictureBoxLogo;
        private System.Windows.Forms.Label labelFileInformation;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        private System.Windows.Forms.TextBox textBoxIxdezoIp;
        private System.Windows.Forms.TextBox textBoxIxdezoPort;
        private System.Windows.Forms.Label labelHostIpAddress;
        private System.Windows.Forms.ComboBox comboBoxHostIP;
        private System.Windows.Forms.Label labelIxdezoPort;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem advancedFileModeToolStripMenuItem;
        private System.Windows.Forms.CheckedListBox checkedListBoxFiles;
        private System.Windows.Forms.ToolStripMenuItem defaultATCommandsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recoverToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.Button buttonAbort;
        private System.Windows.Forms.ComboBox comboBoxFileName;
        private System.Windows.Forms.Label labelATPasswd;
        private System.Windows.Forms.TextBox textBoxATPasswd;

        private static readonly object locker = new object();

        public MainWindow()
        {
            this.InitializeComponent();
        }

        public MainWindow(OWSPALoaderCli.Arguments args)
        {
            this.args = args;
            this.InitializeComponent();
        }

        private bool AdvancedFileMode
        {
            get
            {
                return this.__advancedFileMode;
            }
            set
            {
                this.__advancedFileMode = value;
            }
        }

        public static FirmwareLoadStates CurrentState
        {
            get
            {
                return MainWindow.__currentState;
            }
            set
            {
                MainWindow.__currentState = value;
            }
        }

        public bool Stop
        {
            get
            {
                return this.__shouldAbort;
            }
            set
            {
                this.__shouldAbort = value;
            }
        }

        public bool ManualReboot
        {
            get
            {
                return this.__manualReboot;
            }
            set
            {
                this.__manualReboot = value;
            }
        }

        public bool IgnoreBootloader
        {
            get
            {
                return this.__ignoreBootloader;
            }
            set
            {
                this.__ignoreBootloader = value;
            }
        }

        public bool IgnoreFileSystem
        {
            get
            {
                return this.__ignoreFileSystem;
            }
            set
            {
                this.__ignoreFileSystem = value;
            }
        }

        public bool IgnoreApplication
        {
            get
            {
                return this.__ignoreApplication;
            }
            set
            {
                this.__ignoreApplication = value;
            }
        }

        public FirmwareLoadingModes CurrentFlashMode
        {
            get
            {
                return MainWindow.__currentFlashMode;
            }
            set
            {
                MainWindow.__currentFlashMode = value;
            }
        }

        public bool TftpServerRunning
        {
            get
            {
                return this.__tftpServerRunning;
            }
            set
            {
                this.__tftpServerRunning = value;
            }
        }

        public bool IsCbzFileMode
        {
            get
            {
                return this.__isCbzFileMode;
            }
            set
            {
                this.__isCbzFileMode = value;
            }
        }

        private void Initialize()
        {
            try
            {
                this.InitializeOpenFileDialog();
                this.InitializeGuiHostIpAddress();

                // Check for host IP on command line
                if (this.args["h"] != null)
                {
                    this.comboBoxHostIP.Text = this.args["h"];
                }

                this.UpdateGuiDeviceIpAddresses();

                this.AdvancedFileMode = false;
                MinimumSize = Size;

                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                this.Text += string.Format(" {0}.{1}", version.Major, version.Minor);

                this.menuStrip1.Renderer = new ToolStripProfessionalRenderer(new TanColorTable());
                toolStripStatusLabel1.Text = string.Empty;

                // Check for file on command line
                if (this.args["f"] != null)
                {
                    this.comboBoxFileName.Text = this.args["f"];
                }

                this.ValidateSelectedFirmwareFile(this.comboBoxFileName.Text);
                this.InitializeTftpserver();
                this.StartTftpServer();

                // Check for advanced load and files to load on command line
                bool ldBoot = false;
                bool ldFS = false;
                bool ldApp = false;
                if (this.args["b"] != null)
                {
                    ldBoot = true;
                }

                if (this.args["fs"] != null)
                {
                    ldFS = true;
                }

                if (this.args["a"] != null)
                {
                    ldApp = true;
                }

                if (ldBoot == true || ldFS == true || ldApp == true)
                {
                    this.advancedFileModeToolStripMenuItem.Checked = this.AdvancedFileMode = true;
                    this.defaultATCommandsToolStripMenuItem.Checked = false;

                    this.UpdateGuiForAdvancedFileMode(ldBoot, ldFS, ldApp);
                }

                // Check for recovery mode on command line
                if (this.args["r"] != null)
                {
                    this.advancedFileModeToolStripMenuItem.Checked = true;
                    if (this.IsCbzFileMode && !this.AdvancedFileMode)
                    {
                        this.ToggleAdvancedFileMode();
                    }

                    this.defaultATCommandsToolStripMenuItem.Checked = false;
                    this.recoverToolStripMenuItem.Checked = true;
                }

                // Check for IXDEZO IP Address on command line
                if (this.args["e"] != null)
                {
                    this.textBoxIxdezoIp.Text = this.args["e"];
                }

                // Check for port number on command line
                if (this.args["p"] != null)
                {
                    this.textBoxIxdezoPort.Text = this.args["p"];
                }

                // Check for AT password on command line
                if (this.args["u"] != null)
                {
                    this.textBoxATPasswd.Text = this.args["u"];
                }

                // Simulate user selecting flash command
                if (this.args["s"] != null)
                {
                    this.buttonLoad_Click(null, null);
                }
        
                // upgrade the settings
                Assembly asm = Assembly.GetExecutingAssembly();
                Version ver = asm.GetName().Version;
                string currentApplicationVersion = ver.ToString();
                if (Settings.Default.ApplicationVersion != ver.ToString())
                {
                    Settings.Default.Upgrade();
                    Settings.Default.ApplicationVersion = currentApplicationVersion;
                }

                this.LoadAndApplyApplicationSettings();
            }
            catch (Exception err)
            {
                if (this.args["s"] == null)
                {
                    MessageBox.Show(err.Message + "Terminating!");
                }
            	Environment.Exit(EXIT_CODE_INIT_FAILED);
            }
        }

        private void LoadAndApplyApplicationSettings()
        {
            if (this.comboBoxHostIP.Text == string.Empty)
            {
                this.comboBoxHostIP.Text = Settings.Default.HostIP;
            }

            if (this.textBoxIxdezoIp.Text == string.Empty)
            {
                this.textBoxIxdezoIp.Text = Settings.Default.IxdezoIP;
            }

            if (this.textBoxIxdezoPort.Text == string.Empty)
            {
                this.textBoxIxdezoPort.Text = Settings.Default.IxdezoPort;
            }

            if (Settings.Default.FilenameHistoryList.Length > 0)
            {
                string[] filenames = Settings.Default.FilenameHistoryList.Split(new char[] { ';' });
                this.comboBoxFileName.Items.AddRange(filenames);
                if (this.comboBoxFileName.Text == string.Empty)
                {
                    this.comboBoxFileName.SelectedIndex = 0;
                }
            }
        }

        private void SaveApplicationSettings()
        {
            Settings.Default.HostIP = this.comboBoxHostIP.Text;
            Settings.Default.IxdezoIP = this.textBoxIxdezoIp.Text;
            Settings.Default.IxdezoPort = this.textBoxIxdezoPort.Text;

            // Get number of items to store (whichever number is smaller, MAX_HISTORY_ENTRIES_TO_STORE or the comboBox itemlist count)
            int numFileNamesHistoryToSave = (this.comboBoxFileName.Items.Count < MAX_HISTORY_ENTRIES_TO_STORE) ? this.comboBoxFileName.Items.Count : MAX_HISTORY_ENTRIES_TO_STORE;
            string listOfFilenames = string.Empty;
            if (numFileNamesHistoryToSave == 0)
            {
                if (this.comboBoxFileName.Text != "")
                {
                    listOfFilenames = this.comboBoxFileName.Text;
                }
            }
            else
            {
                // Create new file name history
                for (int i = 0; i < numFileNamesHistoryToSave; ++i)
                {
                    listOfFilenames += this.comboBoxFileName.Items[i] + ((i < (numFileNamesHistoryToSave - 1)) ? ";" : "");
                }
            }

            Settings.Default.FilenameHistoryList = listOfFilenames;

            // Save the current version number
            Assembly asm = Assembly.GetExecutingAssembly();
            Version ver = asm.GetName().Version;
            Settings.Default.ApplicationVersion = ver.ToString();

            Settings.Default.Save();
        }

        private void InitializeOpenFileDialog()
        {
            this.openFileDialog1.Filter = "IXDEZO firmware files (*.cbz)|*.cbz|Firmware files (*.bin)|*.bin";
            this.openFileDialog1.FileName = string.Empty;
            this.openFileDialog1.CheckFileExists = true;
            this.openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        private void InitializeGuiHostIpAddress()
        {
            string ip = Settings.Default.HostIP;
            foreach (IPAddress ipaddr in GetLocalIpAddresses())
            {
                if (ipaddr != null)
                {
                    this.comboBoxHostIP.Items.Add(ipaddr.ToString());
                    if ((ip == DEFAULT_SAVED_HOST_IP_ADDR) && (ipaddr.ToString().IndexOf("192.168") != NOT_FOUND))
                    {
                        ip = ipaddr.ToString();
                    }
                }
            }

            this.comboBoxHostIP.Text = ip;
        }

        private void InitializeTftpserver()
        {
            this.tftpServer = new TftpServer();
            this.tftpServer.GetFileStream = this.FileHandler;
            this.tftpServer.TftpDownloadStart += this.TftpDownloadStart;
            this.tftpServer.TftpDownloadStop += this.TftpDownloadStop;
            this.tftpServer.TftpDownloading += this.TftpDownloading;
            this.tftpServer.TftpDownloadStatus += this.TftpDownloadStatus;
            this.tftpServer.TftpDownloadComplete += this.TftpDownloadComplete;
        }

        private void StartTftpServer()
        {
            this.tftpServerThread = new Thread(this.tftpServer.Start);
            this.tftpServerThread.Start();
            this.TftpServerRunning = true;
        }

        private void StopTftpServer()
        {
            try
            {
                TftpServer.RequestStop();
                this.tftpServerThread.Join();
            }
            catch
            {
            }
            finally
            {
                this.TftpServerRunning = false;
            }
        }

        private void StartBootpServer(string fileName)
        {
            if (!BootPServer.Running)
            {
                this.bootpServer = new BootPServer(this.textBoxIxdezoIp.Text, this.comboBoxHostIP.Text);
                this.setBLLimit();
                this.bootpServer.BootPStatus += this.BootPStatus;
                this.bootpServerThread = new Thread(this.bootpServer.Start);
                this.bootpServerThread.Start(fileName);
            }
        }

        private void StopBootpServer()
        {
            try
            {
                if (BootPServer.Running)
                {
                    BootPServer.RequestStop();
                    this.bootpServerThread.Join();
                }
            }
            catch
            {
            }
        }

    private Stream FileHandler(string filename, string mode)
    {
        if (this.InvokeRequired)
        {
            TftpServer.GetFileStreamDelegate d = this.FileHandler;
            this.BeginInvoke(d, new object[] { filename, mode });
        }

        lock (locker)
        {
            Stream stream = null;
            try
            {
                if (mode == "octet")
                {
                    stream = this.GetFileStream(filename);
                }
            }
            catch (Exception)
            {
            }

            return stream;
        }
    }

    private Stream GetFileStream(string fileName)
    {
        Stream stream = null;

        switch (CurrentState)
        {
            case FirmwareLoadStates.Idle:
            case FirmwareLoadStates.Rescue:
                string file;
                if (this.fileInfo != null)
                {
                    file = ResolveInFolder(this.fileInfo.DirectoryName, fileName);
                    if (file == null || !File.Exists(file))
                    {
                        file = ResolveInFolder(Application.StartupPath + "\\bin", fileName);
                    }
                }
                else
                {
                    file = ResolveInFolder(Application.StartupPath + "\\bin", fileName);
                }

                if (file != null && File.Exists(file))
                {
                    stream = File.OpenRead(file);
                }

                break;
            case FirmwareLoadStates.Boot:
                stream = this.cbzFile.BootLoaderStream;
                break;
            case FirmwareLoadStates.FileSystem:
                stream = this.cbzFile.FileSystemStream;
                break;
            case FirmwareLoadStates.Application:
                stream = this.cbzFile.ApplicationStream;
                break;
            default:
                throw new Exception("Invalid state!");
        }

        return stream;
    }

    private static string ResolveInFolder(string folder, string fileName)
    {
        string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(Path.Combine(baseDir, fileName));
        return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? full : null;
    }

        private static IEnumerable<IPAddress> GetLocalIpAddresses()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress[] addresses = new IPAddress[host.AddressList.Length];
            for (int i = 0; i < host.AddressList.Length; i++)
            {
                IPAddress address = host.AddressList[i];
                if (address.ToString().IndexOf("::") == NOT_FOUND)
                {
                    addresses[i] = address;
                }
            }

            return addresses;
        }

        private static bool IsValidCbzFile(string fileName)
        {
            return fileName.EndsWith(".cbz") && IsValidCbzFormat(fileName);
        }

        private static bool IsValidCbzFormat(string fileName)
        {
            try
            {
                using (ZipFile.Read(fileName))
                {
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void ValidateSelectedFirmwareFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName) || (fileName == string.Empty))
                {
                    throw new Exception();
                }

                this.fileInfo = new FileInfo(fileName);
                if (IsValidCbzFile(fileName))
                {
                    this.IsCbzFileMode = true;
                    this.cbzFile = new CbzFile(fileName);
                    string version = this.cbzFile.GetFirmwareVersion();
                    this.cbzVersion = int.Parse(version.TrimStart().Substring(0, 1));
                    this.setBLLimit();
                    this.UpdateGuiFileInformationLabel(true, SystemColors.ControlText, "Version: " + version + "\nSize: " + this.fileInfo.Length + " bytes");
                    this.advancedFileModeToolStripMenuItem.Enabled = true;
                    this.buttonLoad.Enabled = true;
                    this.buttonLoad.Focus();
                }
                else
                {
                    this.setBLLimit();
                    this.IsCbzFileMode = false;
                    this.UpdateGuiFileInformationLabel(true, Color.Red, "Rescue mode:  " + this.fileInfo.Name + "\nSize: " + this.fileInfo.Length + " bytes");
                    this.buttonLoad.Enabled = true;
                    this.advancedFileModeToolStripMenuItem.Enabled = false;
                    if (this.AdvancedFileMode)
                    {
                        this.ToggleAdvancedFileMode();
                    }
                }
            }
            catch
            {
                this.buttonLoad.Enabled = false;
                this.advancedFileModeToolStripMenuItem.Enabled = false;
                this.UpdateGuiFileInformationLabel(true, Color.Red, "Invalid path or .cbz file!");
            }
        }

        private void setBLLimit()
        {
            if (this.IsCbzFileMode == false)
            {
                BootPServer.SetBLLimit(0, 1000000);
                return;
            }

            switch (this.cbzVersion)
            {
                case 1: BootPServer.SetBLLimit(1, 1);
                    break;

                case 2: BootPServer.SetBLLimit(2, 2);
                    break;

                default:
                    break;
            }
        }

        private void buttonChooseFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (File.Exists(this.comboBoxFileName.Text))
                {
                    this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(this.comboBoxFileName.Text);
                }

                DialogResult result = this.openFileDialog1.ShowDialog();
                if (result == DialogResult.OK)
                {
                    this.comboBoxFileName.Text = this.openFileDialog1.FileName;
                    if (!this.comboBoxFileName.Items.Contains(this.comboBoxFileName.Text))
                    {
                        this.comboBoxFileName.Items.Insert(0, this.comboBoxFileName.Text);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            if (!this.comboBoxFileName.Items.Contains(this.comboBoxFileName.Text))
            {
                this.comboBoxFileName.Items.Insert(0, this.comboBoxFileName.Text);
            }

            try
            {
                this.PrepareToLoadFirmware();
                this.LoadFirmware();
            }
            catch (Exception ex)
            {
                if (this.args["s"] == null)
                {
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    Environment.Exit(EXIT_CODE_FLASH_FAILED);
                }
            }
        }

        private FirmwareLoadStates GetNextState()
        {
            switch (CurrentState)
            {
                case FirmwareLoadStates.Boot:
                    return this.IgnoreFileSystem ?
                        (this.IgnoreApplication ? FirmwareLoadStates.Idle :
                        FirmwareLoadStates.Application) :
                        FirmwareLoadStates.FileSystem;

                case FirmwareLoadStates.FileSystem:
                    return this.IgnoreApplication ?
                        FirmwareLoadStates.Idle :
                        FirmwareLoadStates.Application;

                default:
                    return FirmwareLoadStates.Idle;
            }
        }

        private static string GetAtCommand()
        {
            string atCommand;
            switch (CurrentState)
            {
                case FirmwareLoadStates.Boot:
                    atCommand = "AT*AMRFWU=4\r";
                    break;
                case FirmwareLoadStates.FileSystem:
                    atCommand = "AT*AMRFWU=2\r";
                    break;
                case FirmwareLoadStates.Application:
                    atCommand = "AT*AMRFWU=1\r";
                    break;
                default:
                    atCommand = string.Empty;
                    break;
            }

            return atCommand;
        }

        private string GetFirmwareFileName()
        {
            string fileName = string.Empty;
            switch (CurrentState)
            {
                case FirmwareLoadStates.Rescue:
                    FileInfo info = new FileInfo(this.comboBoxFileName.Text);
                    fileName = info.Name + "\0";
                    break;
                case FirmwareLoadStates.Boot:
                    fileName = this.cbzFile.FirmwareFileNames[CbzFile.CBZ_BOOTLOADER_TAG] + "\0";
                    break;
                case FirmwareLoadStates.FileSystem:
                    fileName = this.cbzFile.FirmwareFileNames[CbzFile.CBZ_FILESYSTEM_BIN_TAG] + "\0";
                    break;
                case FirmwareLoadStates.Application:
                    fileName = this.cbzFile.FirmwareFileNames[CbzFile.CBZ_APPLICATION_BIN_TAG] + "\0";
                    break;
            }

            return fileName;
        }

        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) &&
                IsValidCbzFile(GetFilenameFromDragEvent(e))) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            comboBoxFileName.Text = GetFilenameFromDragEvent(e);
        }

        private static string GetFilenameFromDragEvent(DragEventArgs e)
        {
            string fileName = string.Empty;
            Array data = e.Data.GetData(DataFormats.FileDrop) as Array;
            if ((data != null) && (data.Length > 0))
            {
                fileName = data.GetValue(0).ToString();
            }

            return fileName;
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            this.ShowAboutBox();
        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.ShowAboutBox();
        }

        private void ShowAboutBox()
        {
            using (var ab = new AboutBox())
            {
                ab.ShowDialog(this);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Environment.Exit(EXIT_CODE_OK);
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.SaveApplicationSettings();
            this.StopTftpServer();
            this.StopBootpServer();
        }

        private void advancedFileModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ToggleAdvancedFileMode();
        }

        private void ToggleAdvancedFileMode()
        {
            this.advancedFileModeToolStripMenuItem.Checked = this.AdvancedFileMode = !this.AdvancedFileMode;
            if (this.AdvancedFileMode)
            {
                this.UpdateGuiForAdvancedFileMode();
            }
            else
            {
                this.UpdateGuiForNormalFileMode();
            }
        }

        private void defaultATCommandsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ToggleFlashMode();
        }

        private void recoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ToggleFlashMode();
        }

        private void ToggleFlashMode()
        {
            this.defaultATCommandsToolStripMenuItem.Checked = !this.defaultATCommandsToolStripMenuItem.Checked;
            this.recoverToolStripMenuItem.Checked = !this.recoverToolStripMenuItem.Checked;
            this.UpdateCurrentFlashMode();
        }

        private void UpdateCurrentFlashMode()
        {
            if (this.recoverToolStripMenuItem.Checked)
            {
                CurrentFlashMode = this.IsCbzFileMode ? FirmwareLoadingModes.RescueCbz : FirmwareLoadingModes.RescueBin;
            }
            else
            {
                CurrentFlashMode = this.IsCbzFileMode ? FirmwareLoadingModes.Normal : FirmwareLoadingModes.RescueBin;
            }

            this.ManualReboot = !(CurrentFlashMode == FirmwareLoadingModes.Normal);
        }

        private void buttonAbort_Click(object sender, EventArgs e)
        {
            this.Abort();
        }

        private void Abort()
        {
            this.StopBootpServer();
            this.EnableUi();
            this.TftpDownloadStatus(
                this,
                new TftpDownloadStatusEventArgs(StatusMode.Info, "Aborted!"));
            if (this.args["s"] != null)
            {
                Environment.Exit(EXIT_CODE_FLASH_FAILED);
            }
        }

        private void comboBoxHostIP_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateGuiDeviceIpAddresses();
        }

        private void textBoxIxdezoIP_Validated(object sender, EventArgs e)
        {
        }

        private void comboBoxFileName_TextChanged(object sender, EventArgs e)
        {
            try
            {
                this.ValidateSelectedFirmwareFile(this.comboBoxFileName.Text);
            }
            catch
            {
                this.UpdateGuiFileInformationLabel(true, Color.Red, "Invalid path or .cbz file!");
            }
        }

        private void comboBoxFileName_DropDown(object sender, EventArgs e)
        {
            try
            {
                if (this.comboBoxFileName.Items.Count > 0)
                {
                    AdjustComboBoxDropDownListWidth(sender, e);
                }
            }
            catch (Exception)
            {
                // don't crash over this, just continue.
            }
        }

        private static void AdjustComboBoxDropDownListWidth(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            int width = comboBox.DropDownWidth;
            using (Graphics g = comboBox.CreateGraphics())
            {
                Font font = comboBox.Font;
                int vertScrollBarWidth = (comboBox.Items.Count > comboBox.MaxDropDownItems) ? SystemInformation.VerticalScrollBarWidth : 0;

                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    string s = comboBox.Items[i] as string;
                    SizeF newWidth = g.MeasureString(s, font);
                    int newWidthWithScroll = (int)newWidth.Width + vertScrollBarWidth;

                    if (width < newWidthWithScroll)
                    {
                        width = newWidthWithScroll;
                    }
                }
            }

            comboBox.DropDownWidth = width;
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            this.Initialize();
            this.Icon = Resources.cb;
        }

        private void UpdateGuiForAdvancedFileMode()
        {
            this.UpdateGuiForAdvancedFileMode(false, true, true);
        }

        private void UpdateGuiForAdvancedFileMode(bool useBoot, bool useFilesystem, bool useApp)
        {
            // Resize the main window, and move/resize controls as necessary
            this.Height += (this.checkedListBoxFiles.Height - this.comboBoxFileName.Height) + this.textBoxIxdezoPort.Height + this.textBoxATPasswd.Height + 12;
            this.checkedListBoxFiles.BringToFront();
            this.checkedListBoxFiles.Visible = true;
            this.groupBoxSerialSettings.Height += this.textBoxIxdezoPort.Height + this.textBoxATPasswd.Height + 12;
            this.groupBoxSerialSettings.Top += this.checkedListBoxFiles.Height - this.comboBoxFileName.Height;
            this.groupBoxFileSelect.Height += this.checkedListBoxFiles.Height - this.comboBoxFileName.Height;
            this.labelFileInformation.Top += this.checkedListBoxFiles.Height - this.comboBoxFileName.Height;
            this.textBoxIxdezoPort.Visible = true;
            labelIxdezoPort.Visible = true;
            this.textBoxATPasswd.Visible = true;
            this.labelATPasswd.Visible = true;

            // Update the listbox so user can deselect files for flashing
            this.checkedListBoxFiles.Items.Clear();

            this.cbzFile.GetContent(out this.bootString, out string bootFile, out this.firmString, out string firmFile, out this.appString, out string appFile);
            this.checkedListBoxFiles.Items.Clear();
            if (bootFile != "")
            {
                this.checkedListBoxFiles.Items.Add(bootFile + " (" + this.bootString + ")");
                this.checkedListBoxFiles.SetItemChecked(this.checkedListBoxFiles.Items.Count - 1, useBoot);
            }
            if (firmFile != "")
            {
                this.checkedListBoxFiles.Items.Add(firmFile + " (" + this.firmString + ")");
                this.checkedListBoxFiles.SetItemChecked(this.checkedListBoxFiles.Items.Count - 1, useFilesystem);
            }
            if (appFile != "")
            {
                this.checkedListBoxFiles.Items.Add(appFile + " (" + this.appString + ")");
                this.checkedListBoxFiles.SetItemChecked(this.checkedListBoxFiles.Items.Count - 1, useApp);
            }
        }

        private void UpdateGuiForNormalFileMode()
        {
            // Resize the main window, and move/resize controls as necessary
            this.Height -= (this.checkedListBoxFiles.Height - this.comboBoxFileName.Height) + this.textBoxIxdezoPort.Height + this.textBoxATPasswd.Height + 12;
            this.checkedListBoxFiles.Visible = false;
            this.advancedFileModeToolStripMenuItem.Checked = false;
            this.groupBoxSerialSettings.Height -= this.textBoxIxdezoPort.Height + this.textBoxATPasswd.Height + 12;
            this.groupBoxSerialSettings.Top -= this.checkedListBoxFiles.Height - this.comboBoxFileName.Height;
            this.groupBoxFileSelect.Height -= this.checkedListBoxFiles.Height - this.comboBoxFileName.Height;
            this.labelFileInformation.Top -= this.checkedListBoxFiles.Height - this.comboBoxFileName.Height;
            this.textBoxIxdezoPort.Visible = false;
            labelIxdezoPort.Visible = false;
            this.textBoxATPasswd.Visible = false;
            this.labelATPasswd.Visible = false;
        }

        private void UpdateGuiDeviceIpAddresses()
        {
            if (this.comboBoxHostIP.Text.IndexOf(C_CLASS_NETWORK) != NOT_FOUND)
            {
                this.textBoxIxdezoIp.Text = IXDEZO_DEFAULT_C_CLASS_NETWORK_IP_ADDR;
            }
            else if (this.comboBoxHostIP.Text.IndexOf(A_CLASS_NETWORK) != NOT_FOUND)
            {
                this.textBoxIxdezoIp.Text = IXDEZO_DEFAULT_A_CLASS_NETWORK_IP_ADDR;
            }
        }

        private void UpdateGuiFileInformationLabel(bool visible, Color foreColor, string message)
        {
            this.labelFileInformation.Visible = visible;
            this.labelFileInformation.ForeColor = foreColor;
            if (message != string.Empty)
            {
                this.labelFileInformation.Text = message;
            }
        }

        private void DisableUi()
        {
            this.groupBoxFileSelect.Enabled = false;
            this.groupBoxSerialSettings.Enabled = false;
            this.buttonAbort.Visible = true;
            this.buttonAbort.Enabled = true;
            this.buttonLoad.Enabled = false;
            this.buttonLoad.Visible = false;
        }

        private void EnableUi()
        {
            this.groupBoxFileSelect.Enabled = true;
            this.groupBoxSerialSettings.Enabled = true;
            this.buttonLoad.Enabled = true;
            this.buttonLoad.Visible = true;
            this.buttonAbort.Visible = false;
            this.buttonAbort.Enabled = false;
        }

        private void TftpDownloadStart(object sender, TftpDownloadStartEventArgs args)
        {
            if (this.InvokeRequired)
            {
                TftpServer.TftpDownloadStartEventHandler d = this.TftpDownloadStart;
                this.BeginInvoke(d, new object[] { sender, args });
            }
            else
            {
                this.buttonAbort.Enabled = false;
                this.progressBarFirmwareDownload.Style = ProgressBarStyle.Blocks;
                this.progressBarFirmwareDownload.Maximum = args.fwSize;
                this.StopBootpServer();
            }
        }

        private void TftpDownloadStop(object sender, EventArgs args)
        {
            if (this.InvokeRequired)
            {
                EventHandler d = this.TftpDownloadStop;
                this.BeginInvoke(d, new object[] { sender, args });
            }
            else
            {
                if (CurrentState != FirmwareLoadStates.Idle)
                {
                    this.EnableUi();
                }
            }
        }

        private void TftpDownloading(object sender, TftpDownloadingEventArgs args)
        {
            if (this.InvokeRequired)
            {
                TftpServer.TftpDownloadingEventHandler d = this.TftpDownloading;
                this.BeginInvoke(d, new object[] { sender, args });
            }
            else
            {
                this.progressBarFirmwareDownload.Value = args.stepSize;
            }
        }

        private void TftpDownloadComplete(object sender, TftpDownloadStatusEventArgs args)
        {
            if (this.InvokeRequired)
            {
                TftpServer.TftpDownloadCompleteEventHandler d = this.TftpDownloadComplete;
                this.BeginInvoke(d, new object[] { sender, args });
            }
            else
            {
                FirmwareLoadStates prev = CurrentState;

                CurrentState = args.status == StatusMode.Failed ? FirmwareLoadStates.Idle : this.GetNextState();

                if (CurrentState == FirmwareLoadStates.Idle)
                {
                    IPAddress ixdezoAddress;
                    if (IPAddress.TryParse(this.textBoxIxdezoIp.Text, out ixdezoAddress))
                    {
                        ProcessStartInfo pInfo = new ProcessStartInfo();
                        pInfo.FileName = "arp.exe";
                        pInfo.Arguments = "-d " + ixdezoAddress;
                        pInfo.CreateNoWindow = true;
                        pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        Process.Start(pInfo)?.Dispose();
                    }

                    if (prev != FirmwareLoadStates.Idle)
	                {
                        this.EnableUi();
                    }

                    this.TftpDownloadStatus(this, new TftpDownloadStatusEventArgs(args.status, args.statusMsg));

                    if (this.args["s"] != null)
                    {
                        Environment.Exit(args.status == StatusMode.Failed ? EXIT_CODE_FLASH_FAILED : EXIT_CODE_FLASH_SUCCEEDED);
                    }
                }
                else
                {
                    if (!this.ManualReboot)
                    {
                        this.toolStripStatusLabel1.Text = "Waiting for restart";
                        this.toolStripStatusLabel1.Invalidate();
                        Application.DoEvents();
                        Thread.Sleep(7000);
                    }

                    this.LoadFirmware();
                }
            }
        }

        private void TftpDownloadStatus(object sender, TftpDownloadStatusEventArgs args)
        {
            if (this.InvokeRequired)
            {
                TftpServer.TftpDownloadStatusEventHandler d = this.TftpDownloadStatus;
                this.BeginInvoke(d, new object[] { sender, args });
            }
            else
            {
                this.toolStripStatusLabel1.Text = args.statusMsg;
                if (args.status == StatusMode.Failed)
                {
                    this.toolStripStatusLabel1.ForeColor = Color.Red;
                    this.progressBarFirmwareDownload.Style = ProgressBarStyle.Blocks;
                    this.progressBarFirmwareDownload.Value = 0;
                }
                else
                {
                    this.toolStripStatusLabel1.ForeColor = Color.Black;
                }

                Application.DoEvents();
            }
        }

        private void BootPStatus(object sender, BootPStatusEventArgs args)
        {
            if (this.InvokeRequired)
            {
                BootPServer.BootPStatusEventHandler d = this.BootPStatus;
                this.BeginInvoke(d, new object[] { sender, args });
            }
            else
            {
                this.toolStripStatusLabel1.Text = args.statusMsg;
                if (args.status == StatusMode.Failed)
                {
                    this.toolStripStatusLabel1.ForeColor = Color.Red;
                    this.progressBarFirmwareDownload.Style = ProgressBarStyle.Blocks;
                    this.progressBarFirmwareDownload.Value = 0;
                }
                else
                {
                    this.toolStripStatusLabel1.ForeColor = Color.Black;
                }

                Application.DoEvents();
            }
        }

        private void PrepareToLoadFirmware()
        {
            this.DisableUi();
            this.progressBarFirmwareDownload.Value = 0;

            if (this.cbzFile != null)
            {
                this.IgnoreBootloader = true;
                this.IgnoreFileSystem = this.cbzFile.FirmwareFileNames[CbzFile.CBZ_FILESYSTEM_BIN_TAG] == string.Empty;
                this.IgnoreApplication = this.cbzFile.FirmwareFileNames[CbzFile.CBZ_APPLICATION_BIN_TAG] == string.Empty;
            }

            try
            {
                this.ValidateSelectedFirmwareFile(this.comboBoxFileName.Text);
            }
            catch
            {
                throw;
            }

            this.UpdateCurrentFlashMode();

            // If in normal mode use the flashing scheme
            if ((CurrentFlashMode == FirmwareLoadingModes.Normal) || (CurrentFlashMode == FirmwareLoadingModes.RescueCbz))
            {
                // If in advanced file mode use items checked in checkedlistbox
                if (this.advancedFileModeToolStripMenuItem.Checked == true)
                {
                    this.IgnoreBootloader = true;
                    this.IgnoreFileSystem = true;
                    this.IgnoreApplication = true;
                    foreach (object item in this.checkedListBoxFiles.CheckedItems)
                    {
                        // Look for boot, file or app name in items
                        if ((bootString != string.Empty) && (item.ToString().IndexOf(bootString) != NOT_FOUND)) this.IgnoreBootloader = false;
                        if ((firmString != string.Empty) && (item.ToString().IndexOf(firmString) != NOT_FOUND)) this.IgnoreFileSystem = false;
                        if ((appString != string.Empty) && (item.ToString().IndexOf(appString) != NOT_FOUND)) this.IgnoreApplication = false;
                    }
                }

                if (!this.IgnoreBootloader)
                {
                    CurrentState = FirmwareLoadStates.Boot;
                }
                else if (!this.IgnoreFileSystem)
                {
                    CurrentState = FirmwareLoadStates.FileSystem;
                }
                else if (!this.IgnoreApplication)
                {
                    CurrentState = FirmwareLoadStates.Application;
                }
                else
                {
                    this.Abort();
                    throw new Exception("No files selected");
                }
            }
            else
            {
                // Use the rescue scheme
                CurrentState = FirmwareLoadStates.Rescue;
            }
        }

        private void LoadFirmware()
        {
            string updateFailedMessage = "Failed, try Advanced or Recover Flash Mode!";
            string loginFailedMessage = "Failed to login, verify AT Password";
            try
            {
                this.buttonAbort.Enabled = true;

                if (this.ManualReboot)
                {
                    this.TftpDownloadStatus(this, new TftpDownloadStatusEventArgs(StatusMode.Info, "Press and Hold 'Smart Button', then power cycle..."));
                }
                else
                {
                    this.TftpDownloadStatus(this, new TftpDownloadStatusEventArgs(StatusMode.Info, "Started...connecting..."));

                    bool connected = false;
                    int port = 0;
                    if (this.textBoxIxdezoPort.Text.Length > 0)
                    {
                        port = Convert.ToInt32(this.textBoxIxdezoPort.Text, 10);
                    }

                    if (port <= 0)
                    {
                        port = 8080;
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        connected = this.ixdezo.Connect(this.textBoxIxdezoIp.Text, port);
                        if (connected)
                        {
                            break;
                        }
                    }

                    if (connected)
                    {
                        this.TftpDownloadStatus(this, new TftpDownloadStatusEventArgs(StatusMode.Info, "IXDEZO Connected. Preparing download..."));
                        // Check if password specified, if so issue login command
                        if ((this.textBoxATPasswd.Visible) && (this.textBoxATPasswd.Text != ""))
                        {
                            if (this.ixdezo.SendAtCommand("AT*AMLI=" + this.textBoxATPasswd.Text + "\r", false))
                            {
                                if (!this.ixdezo.SendAtCommand(GetAtCommand()))
                                {
                                    this.Abort();
                                    this.toolStripStatusLabel1.Text = updateFailedMessage;
                                    return;
                                }
                            }
                            else
                            {
                                this.Abort();
                                this.toolStripStatusLabel1.Text = loginFailedMessage;
                                this.textBoxATPasswd.Focus();
                                this.textBoxATPasswd.SelectAll();
                                return;
                            }
                        }
                        else if (!this.ixdezo.SendAtCommand(GetAtCommand()))
                        {
                            this.Abort();
                            this.toolStripStatusLabel1.Text = updateFailedMessage;
                            return;
                        }
                    }
                    else
                    {
                        this.TftpDownloadStatus(this, new TftpDownloadStatusEventArgs(StatusMode.Info, "Press and Hold 'Smart Button', then power cycle..."));
                    }
                }

                string firmwareFileName = this.GetFirmwareFileName();
                this.StartBootpServer(firmwareFileName);
            }
            catch (Exception ex)
            {
                if (this.args["s"] == null)
                {
                    MessageBox.Show(ex.Message);
                    this.StopBootpServer();
                }
                else
                {
                    Environment.Exit(EXIT_CODE_FLASH_FAILED);
                }
            }
        }

        private void comboBoxFileName_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBoxFileSelect = new System.Windows.Forms.GroupBox();
            this.comboBoxFileName = new System.Windows.Forms.ComboBox();
            this.labelFileInformation = new System.Windows.Forms.Label();
            this.buttonChooseFile = new System.Windows.Forms.Button();
            this.checkedListBoxFiles = new System.Windows.Forms.CheckedListBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.progressBarFirmwareDownload = new System.Windows.Forms.ProgressBar();
            this.groupBoxSerialSettings = new System.Windows.Forms.GroupBox();
            this.textBoxATPasswd = new System.Windows.Forms.TextBox();
            this.labelATPasswd = new System.Windows.Forms.Label();
            this.labelIxdezoPort = new System.Windows.Forms.Label();
            this.comboBoxHostIP = new System.Windows.Forms.ComboBox();
            this.labelHostIpAddress = new System.Windows.Forms.Label();
            this.textBoxIxdezoPort = new System.Windows.Forms.TextBox();
            this.textBoxIxdezoIp = new System.Windows.Forms.TextBox();
            this.labelIxdezoIpAddress = new System.Windows.Forms.Label();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedFileModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.defaultATCommandsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.groupBoxFileSelect.SuspendLayout();
            this.groupBoxSerialSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBoxFileSelect
            //
            this.groupBoxFileSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxFileSelect.Controls.Add(this.comboBoxFileName);
            this.groupBoxFileSelect.Controls.Add(this.labelFileInformation);
            this.groupBoxFileSelect.Controls.Add(this.buttonChooseFile);
            this.groupBoxFileSelect.Controls.Add(this.checkedListBoxFiles);
            this.groupBoxFileSelect.Location = new System.Drawing.Point(12, 28);
            this.groupBoxFileSelect.Name = "groupBoxFileSelect";
            this.groupBoxFileSelect.Size = new System.Drawing.Size(288, 73);
            this.groupBoxFileSelect.TabIndex = 0;
            this.groupBoxFileSelect.TabStop = false;
            this.groupBoxFileSelect.Text = "Select IXDEZO firmware file";
            //
            // comboBoxFileName
            //
            this.comboBoxFileName.FormattingEnabled = true;
            this.comboBoxFileName.Location = new System.Drawing.Point(6, 18);
            this.comboBoxFileName.Name = "comboBoxFileName";
            this.comboBoxFileName.Size = new System.Drawing.Size(237, 21);
            this.comboBoxFileName.TabIndex = 10;
            this.comboBoxFileName.DropDown += new System.EventHandler(this.comboBoxFileName_DropDown);
            this.comboBoxFileName.TextChanged += new System.EventHandler(this.comboBoxFileName_TextChanged);
            //
            // labelFileInformation
            //
            this.labelFileInformation.AutoSize = true;
            this.labelFileInformation.ForeColor = System.Drawing.Color.Red;
            this.labelFileInformation.Location = new System.Drawing.Point(6, 42);
            this.labelFileInformation.Name = "labelFileInformation";
            this.labelFileInformation.Size = new System.Drawing.Size(121, 13);
            this.labelFileInformation.TabIndex = 7;
            this.labelFileInformation.Text = "Invalid path or .cbz file!";
            this.labelFileInformation.Visible = false;
            //
            // buttonChooseFile
            //
            this.buttonChooseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonChooseFile.Location = new System.Drawing.Point(249, 19);
            this.buttonChooseFile.Name = "buttonChooseFile";
            this.buttonChooseFile.Size = new System.Drawing.Size(33, 20);
            this.buttonChooseFile.TabIndex = 1;
            this.buttonChooseFile.Text = "...";
            this.buttonChooseFile.UseVisualStyleBackColor = true;
            this.buttonChooseFile.Click += new System.EventHandler(this.buttonChooseFile_Click);
            //
            // checkedListBoxFiles
            //
            this.checkedListBoxFiles.CheckOnClick = true;
            this.checkedListBoxFiles.FormattingEnabled = true;
            this.checkedListBoxFiles.Items.AddRange(new object[] {
            "1",
            "2",
            "3"});
            this.checkedListBoxFiles.Location = new System.Drawing.Point(6, 19);
            this.checkedListBoxFiles.Name = "checkedListBoxFiles";
            this.checkedListBoxFiles.Size = new System.Drawing.Size(237, 52);
            this.checkedListBoxFiles.TabIndex = 9;
            this.checkedListBoxFiles.Visible = false;
            //
            // openFileDialog1
            //
            this.openFileDialog1.FileName = "openFileDialog1";
            //
            // progressBarFirmwareDownload
            //
            this.progressBarFirmwareDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.progressBarFirmwareDownload.Location = new System.Drawing.Point(12, 227);
            this.progressBarFirmwareDownload.Name = "progressBarFirmwareDownload";
            this.progressBarFirmwareDownload.Size = new System.Drawing.Size(288, 16);
            this.progressBarFirmwareDownload.TabIndex = 3;
            //
            // groupBoxSerialSettings
            //
            this.groupBoxSerialSettings.Controls.Add(this.textBoxATPasswd);
            this.groupBoxSerialSettings.Controls.Add(this.labelATPasswd);
            this.groupBoxSerialSettings.Controls.Add(this.labelIxdezoPort);
            this.groupBoxSerialSettings.Controls.Add(this.comboBoxHostIP);
            this.groupBoxSerialSettings.Controls.Add(this.labelHostIpAddress);
            this.groupBoxSerialSettings.Controls.Add(this.textBoxIxdezoPort);
            this.groupBoxSerialSettings.Controls.Add(this.textBoxIxdezoIp);
            this.groupBoxSerialSettings.Controls.Add(this.labelIxdezoIpAddress);
            this.groupBoxSerialSettings.Location = new System.Drawing.Point(12, 108);
            this.groupBoxSerialSettings.Name = "groupBoxSerialSettings";
            this.groupBoxSerialSettings.Size = new System.Drawing.Size(288, 75);
            this.groupBoxSerialSettings.TabIndex = 4;
            this.groupBoxSerialSettings.TabStop = false;
            this.groupBoxSerialSettings.Text = "IP Settings";
            //
            // textBoxATPasswd
            //
            this.textBoxATPasswd.Location = new System.Drawing.Point(135, 101);
            this.textBoxATPasswd.Name = "textBoxATPasswd";
            this.textBoxATPasswd.Size = new System.Drawing.Size(108, 21);
            this.textBoxATPasswd.TabIndex = 10;
            this.textBoxATPasswd.UseSystemPasswordChar = true;
            this.textBoxATPasswd.Visible = false;
            //
            // labelATPasswd
            //
            this.labelATPasswd.AutoSize = true;
            this.labelATPasswd.Location = new System.Drawing.Point(56, 104);
            this.labelATPasswd.Name = "labelATPasswd";
            this.labelATPasswd.Size = new System.Drawing.Size(73, 13);
            this.labelATPasswd.TabIndex = 9;
            this.labelATPasswd.Text = "AT Password:";
            this.labelATPasswd.Visible = false;
            this.labelATPasswd.Click += new System.EventHandler(this.label1_Click);
            //
            // labelIxdezoPort
            //
            this.labelIxdezoPort.AutoSize = true;
            this.labelIxdezoPort.Location = new System.Drawing.Point(52, 77);
            this.labelIxdezoPort.Name = "labelIxdezoPort";
            this.labelIxdezoPort.Size = new System.Drawing.Size(75, 13);
            this.labelIxdezoPort.TabIndex = 8;
            this.labelIxdezoPort.Text = "IXDEZO TCP Port:";
            this.labelIxdezoPort.Visible = false;
            //
            // comboBoxHostIP
            //
            this.comboBoxHostIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHostIP.FormattingEnabled = true;
            this.comboBoxHostIP.Location = new System.Drawing.Point(133, 20);
            this.comboBoxHostIP.Name = "comboBoxHostIP";
            this.comboBoxHostIP.Size = new System.Drawing.Size(110, 21);
            this.comboBoxHostIP.TabIndex = 0;
            this.comboBoxHostIP.SelectedIndexChanged += new System.EventHandler(this.comboBoxHostIP_SelectedIndexChanged);
            //
            // labelHostIpAddress
            //
            this.labelHostIpAddress.AutoSize = true;
            this.labelHostIpAddress.Location = new System.Drawing.Point(40, 23);
            this.labelHostIpAddress.Name = "labelHostIpAddress";
            this.labelHostIpAddress.Size = new System.Drawing.Size(87, 13);
            this.labelHostIpAddress.TabIndex = 6;
            this.labelHostIpAddress.Text = "Host IP address:";
            //
            // textBoxIxdezoPort
            //
            this.textBoxIxdezoPort.Location = new System.Drawing.Point(135, 74);
            this.textBoxIxdezoPort.Name = "textBoxIxdezoPort";
            this.textBoxIxdezoPort.Size = new System.Drawing.Size(108, 21);
            this.textBoxIxdezoPort.TabIndex = 2;
            this.textBoxIxdezoPort.Visible = false;
            //
            // textBoxIxdezoIp
            //
            this.textBoxIxdezoIp.Location = new System.Drawing.Point(134, 47);
            this.textBoxIxdezoIp.Name = "textBoxIxdezoIp";
            this.textBoxIxdezoIp.Size = new System.Drawing.Size(109, 21);
            this.textBoxIxdezoIp.TabIndex = 1;
            this.textBoxIxdezoIp.Validated += new System.EventHandler(this.textBoxIxdezoIP_Validated);
            //
            // labelIxdezoIpAddress
            //
            this.labelIxdezoIpAddress.AutoSize = true;
            this.labelIxdezoIpAddress.Location = new System.Drawing.Point(44, 50);
            this.labelIxdezoIpAddress.Name = "labelIxdezoIpAddress";
            this.labelIxdezoIpAddress.Size = new System.Drawing.Size(84, 13);
            this.labelIxdezoIpAddress.TabIndex = 2;
            this.labelIxdezoIpAddress.Text = "IXDEZO IP address:";
            //
            // buttonLoad
            //
            this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonLoad.Location = new System.Drawing.Point(232, 198);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(68, 23);
            this.buttonLoad.TabIndex = 0;
            this.buttonLoad.Text = "Flash";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // pictureBoxLogo
            //
            this.pictureBoxLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBoxLogo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxLogo.Image = global::MelraLor.Properties.Resources.eltaTo_logo;
            this.pictureBoxLogo.Location = new System.Drawing.Point(12, 209);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new System.Drawing.Size(87, 12);
            this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxLogo.TabIndex = 6;
            this.pictureBoxLogo.TabStop = false;
            this.pictureBoxLogo.Click += new System.EventHandler(this.pictureBox1_Click);
            //
            // statusStrip1
            //
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 256);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(312, 22);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            //
            // toolStripStatusLabel1
            //
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            //
            // menuStrip1
            //
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.menuStrip1.Size = new System.Drawing.Size(312, 23);
            this.menuStrip1.TabIndex = 8;
            this.menuStrip1.Text = "menuStrip1";
            //
            // fileToolStripMenuItem
            //
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 19);
            this.fileToolStripMenuItem.Text = "&File";
            //
            // exitToolStripMenuItem
            //
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem.Text = "&Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            //
            // settingsToolStripMenuItem
            //
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.advancedFileModeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.defaultATCommandsToolStripMenuItem,
            this.recoverToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 19);
            this.settingsToolStripMenuItem.Text = "Settings";
            //
            // advancedFileModeToolStripMenuItem
            //
            this.advancedFileModeToolStripMenuItem.Name = "advancedFileModeToolStripMenuItem";
            this.advancedFileModeToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.advancedFileModeToolStripMenuItem.Text = "Advanced Mode";
            this.advancedFileModeToolStripMenuItem.ToolTipText = "Select file to flash in Cbz-file";
            this.advancedFileModeToolStripMenuItem.Click += new System.EventHandler(this.advancedFileModeToolStripMenuItem_Click);
            //
            // toolStripMenuItem1
            //
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(177, 6);
            //
            // defaultATCommandsToolStripMenuItem
            //
            this.defaultATCommandsToolStripMenuItem.Checked = true;
            this.defaultATCommandsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.defaultATCommandsToolStripMenuItem.Name = "defaultATCommandsToolStripMenuItem";
            this.defaultATCommandsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.defaultATCommandsToolStripMenuItem.Text = "Default Flash Mode";
            this.defaultATCommandsToolStripMenuItem.ToolTipText = "AT Commands on port 8080";
            this.defaultATCommandsToolStripMenuItem.Click += new System.EventHandler(this.defaultATCommandsToolStripMenuItem_Click);
            //
            // recoverToolStripMenuItem
            //
            this.recoverToolStripMenuItem.Name = "recoverToolStripMenuItem";
            this.recoverToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.recoverToolStripMenuItem.Text = "Recover Flash Mode";
            this.recoverToolStripMenuItem.ToolTipText = "Smart Button and Power Cycle";
            this.recoverToolStripMenuItem.Click += new System.EventHandler(this.recoverToolStripMenuItem_Click);
            //
            // helpToolStripMenuItem
            //
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem1});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 19);
            this.helpToolStripMenuItem.Text = "&Help";
            //
            // aboutToolStripMenuItem1
            //
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem1.Text = "&About";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            //
            // buttonAbort
            //
            this.buttonAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAbort.Location = new System.Drawing.Point(232, 198);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(68, 23);
            this.buttonAbort.TabIndex = 9;
            this.buttonAbort.Text = "Abort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Visible = false;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            //
            // MainWindow
            //
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 278);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.pictureBoxLogo);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.groupBoxSerialSettings);
            this.Controls.Add(this.progressBarFirmwareDownload);
            this.Controls.Add(this.groupBoxFileSelect);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.Name = "MainWindow";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IXDEZO Flash Loader";
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.groupBoxFileSelect.ResumeLayout(false);
            this.groupBoxFileSelect.PerformLayout();
            this.groupBoxSerialSettings.ResumeLayout(false);
            this.groupBoxSerialSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
