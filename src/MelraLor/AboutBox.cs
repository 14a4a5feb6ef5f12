using System;
using System.Reflection;
using System.Windows.Forms;

namespace MelraLor
{
    /// <summary>
    /// Shows the program's name and version; OK closes it.
    /// </summary>
    public class AboutBox : Form
    {
        private Label labelProductName;
        private Label labelVersion;
        private Button okButton;

        public AboutBox()
        {
            this.InitializeComponent();
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            this.labelVersion.Text = string.Format("Version {0}.{1}", version.Major, version.Minor);
        }

        private void InitializeComponent()
        {
            this.labelProductName = new Label();
            this.labelVersion = new Label();
            this.okButton = new Button();
            this.SuspendLayout();
            //
            // labelProductName
            //
            this.labelProductName.AutoSize = true;
            this.labelProductName.Location = new System.Drawing.Point(12, 15);
            this.labelProductName.Name = "labelProductName";
            this.labelProductName.Text = "IXDEZO Flash Loader";
            //
            // labelVersion
            //
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(12, 38);
            this.labelVersion.Name = "labelVersion";
            //
            // okButton
            //
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(147, 68);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "&OK";
            //
            // AboutBox
            //
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(234, 103);
            this.Controls.Add(this.labelProductName);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About IXDEZO Flash Loader";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
