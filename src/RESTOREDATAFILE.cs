/*
 * One step of a restore wizard: the user picks or confirms a backup file, then goes back to
 * RESTOREDATA or on to Restore. Each move hides this form and passes on the selected workspace
 * path and the text-box file path. The constructor reads the broker ini to find the workspace
 * folder, where the browse dialog starts, and reads the backup extension that gates Next. Closing
 * this form ends the whole application, so navigation hides the form instead of closing it.
 */
using JalbeRa.AppCode;
using JalbeRa.Structures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace JalbeRa
{
    public class RESTOREDATAFILE : Form
    {
        /// <summary>
        /// Filled by the caller. Load copies it into the text box and enables Next only when it is
        /// not blank after trimming.
        /// </summary>
        public string BackupFileName;

        private IContainer components = null;

        private Label FrameTitle;

        private Panel RESTOREFRAME;

        private Button BROWSEBACKUP;

        private TextBox BackupFile;

        private Button RESTOREPREVIOUS;

        private Button BACKUPRESTORENEXT;

        private Button helpbutton;
        /// <summary>
        /// Passed unchanged to both neighbouring forms. WorkSpacePath, by contrast, comes from the
        /// ini.
        /// </summary>
        public string WorkspacePathSelected = string.Empty;
        public string WorkSpacePath = string.Empty;
        public string BackupFileExtension = string.Empty;

        private List<BrokerContent> BrokerIniContent = new List<BrokerContent>();
        private WorkspaceEnvironment ws = new WorkspaceEnvironment();
        private ControlBackup controlback = new ControlBackup();
        private ApplicationParameters ConfigurationParameters = new ApplicationParameters();

        public RESTOREDATAFILE(string pWorkspacePathSelected, string pBackupFile)
        {
            InitializeComponent();
            BackupFileName = pBackupFile;
            WorkspacePathSelected = pWorkspacePathSelected;
            // ReadBrokerIni must fill the list before workSpacePathsString uses it to set
            // ws.WorkspaceFolder.
            controlback.ReadBrokerIni(ref BrokerIniContent);
            controlback.workSpacePathsString(BrokerIniContent, ws);
            WorkSpacePath = Path.GetFullPath(ws.WorkspaceFolder.Trim());
            BackupFileExtension = ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim();
        }

        private void BROWSEBACKUP_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Restore from";
            openFileDialog.Filter = ConfigurationParameters.EnvironmentParameter("BackupFileSelection").Trim();
            // The dialog opens in the trimmed, absolute workspace folder from the constructor.
            openFileDialog.InitialDirectory = WorkSpacePath;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                BackupFile.Text = openFileDialog.FileName;
                BACKUPRESTORENEXT.Enabled = true;
            }
            // Runs whether the user pressed OK or cancelled, so each click releases its own
            // dialog.
            openFileDialog.Dispose();
        }
        private void MovePrevious()
        {
            // Hide, not Close, because FormClosed exits the application. Passing the text-box
            // value keeps the current choice when the previous form returns here.
            Hide();
            RESTOREDATA restoreData = new RESTOREDATA(WorkspacePathSelected, BackupFile.Text);
            restoreData.Show();
        }
        private void RESTORECANCEL_Click(object sender, EventArgs e)
        {
            MovePrevious();
        }

        private void RESTOREDATAFILE_Load_1(object sender, EventArgs e)
        {
            this.Text = this.Text.Trim() + " " + ConfigurationParameters.EnvironmentParameter("Version").Trim();
            // Whitespace-only input such as "   " counts as no file, so Next stays disabled.
            if (BackupFileName.Trim().Length == 0)
            {
                BackupFile.Text = "";
                BACKUPRESTORENEXT.Enabled = false;
            }
            else
            {
                BACKUPRESTORENEXT.Enabled = true;
                BackupFile.Text = BackupFileName;
            }
        }

        private void RESTOREPREVIOUS_Click(object sender, EventArgs e)
        {
                MovePrevious();
        }

        private void BACKUPRESTORENEXT_Click(object sender, EventArgs e)
        {
            // GetExtension returns the extension with its leading dot, so BackupFileExtension must
            // hold the dot too; letter case is not compared.
            if(BackupFileExtension.ToUpper() != Path.GetExtension(BackupFile.Text).ToUpper()) 
            { 
                // Next can also be enabled from Load, and the text box can be edited by hand, so
                // this check is the only extension gate. If the setting were ".bak", "x.BAK"
                // passes and "x.zip" lands here, and the form stays shown.
                MessageBox.Show("Please select one Backup File", "Error");
                return;
            }
            Hide();
            Restore restore = new Restore(WorkspacePathSelected, BackupFile.Text);
            restore.Show();
        }

        private void RESTOREDATAFILE_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Any exception raised while exiting is swallowed.
                Application.Exit();
            }
            catch
            { }
        }

        private void RESTOREDATAFILE_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            loadHelp();
        }

        private void helpbutton_Click(object sender, EventArgs e)
        {
            loadHelp();
        }
        private void loadHelp()
        {
            string helpFile = @"Help\backupandrestore.chm";
            try
            {
                // GetFullPath resolves against the current directory, so from C:\App\bin this
                // becomes C:\App\Help\backupandrestore.chm.
                helpFile = @"..\" + helpFile;
                helpFile = Path.GetFullPath(helpFile);
                if (File.Exists(helpFile))
                {
                    Help.ShowHelp(this, helpFile);
                }
                else
                {
                    MessageBox.Show("The help is not available", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Load help error " + ex.Message, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Next starts disabled. Only Load or a successful browse enables it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RESTOREDATAFILE));
            this.FrameTitle = new System.Windows.Forms.Label();
            this.RESTOREFRAME = new System.Windows.Forms.Panel();
            this.BROWSEBACKUP = new System.Windows.Forms.Button();
            this.BackupFile = new System.Windows.Forms.TextBox();
            this.RESTOREPREVIOUS = new System.Windows.Forms.Button();
            this.BACKUPRESTORENEXT = new System.Windows.Forms.Button();
            this.helpbutton = new System.Windows.Forms.Button();
            this.RESTOREFRAME.SuspendLayout();
            this.SuspendLayout();
            // 
            // FrameTitle
            // 
            this.FrameTitle.AutoSize = true;
            this.FrameTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FrameTitle.Location = new System.Drawing.Point(8, -2);
            this.FrameTitle.Name = "FrameTitle";
            this.FrameTitle.Size = new System.Drawing.Size(63, 13);
            this.FrameTitle.TabIndex = 11;
            this.FrameTitle.Text = "Backup File";
            // 
            // RESTOREFRAME
            // 
            this.RESTOREFRAME.Controls.Add(this.FrameTitle);
            this.RESTOREFRAME.Controls.Add(this.BROWSEBACKUP);
            this.RESTOREFRAME.Controls.Add(this.BackupFile);
            this.RESTOREFRAME.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREFRAME.Location = new System.Drawing.Point(5, 20);
            this.RESTOREFRAME.Name = "RESTOREFRAME";
            this.RESTOREFRAME.Size = new System.Drawing.Size(340, 90);
            this.RESTOREFRAME.TabIndex = 10;
            this.RESTOREFRAME.Tag = "";
            // 
            // BROWSEBACKUP
            // 
            this.BROWSEBACKUP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BROWSEBACKUP.Location = new System.Drawing.Point(262, 29);
            this.BROWSEBACKUP.Name = "BROWSEBACKUP";
            this.BROWSEBACKUP.Size = new System.Drawing.Size(75, 23);
            this.BROWSEBACKUP.TabIndex = 8;
            this.BROWSEBACKUP.Text = "Browse...";
            this.BROWSEBACKUP.UseVisualStyleBackColor = true;
            this.BROWSEBACKUP.Click += new System.EventHandler(this.BROWSEBACKUP_Click);
            // 
            // BackupFile
            // 
            this.BackupFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BackupFile.Location = new System.Drawing.Point(11, 31);
            this.BackupFile.Name = "BackupFile";
            this.BackupFile.Size = new System.Drawing.Size(245, 20);
            this.BackupFile.TabIndex = 0;
            // 
            // RESTOREPREVIOUS
            // 
            this.RESTOREPREVIOUS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREPREVIOUS.Location = new System.Drawing.Point(186, 126);
            this.RESTOREPREVIOUS.Name = "RESTOREPREVIOUS";
            this.RESTOREPREVIOUS.Size = new System.Drawing.Size(75, 23);
            this.RESTOREPREVIOUS.TabIndex = 14;
            this.RESTOREPREVIOUS.Text = "< Previous";
            this.RESTOREPREVIOUS.UseVisualStyleBackColor = true;
            this.RESTOREPREVIOUS.Click += new System.EventHandler(this.RESTOREPREVIOUS_Click);
            // 
            // BACKUPRESTORENEXT
            // 
            this.BACKUPRESTORENEXT.Enabled = false;
            this.BACKUPRESTORENEXT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BACKUPRESTORENEXT.Location = new System.Drawing.Point(267, 126);
            this.BACKUPRESTORENEXT.Name = "BACKUPRESTORENEXT";
            this.BACKUPRESTORENEXT.Size = new System.Drawing.Size(80, 23);
            this.BACKUPRESTORENEXT.TabIndex = 12;
            this.BACKUPRESTORENEXT.Text = "Next >";
            this.BACKUPRESTORENEXT.UseVisualStyleBackColor = true;
            this.BACKUPRESTORENEXT.Click += new System.EventHandler(this.BACKUPRESTORENEXT_Click);
            // 
            // helpbutton
            // 
            this.helpbutton.BackColor = System.Drawing.Color.Transparent;
            this.helpbutton.FlatAppearance.BorderSize = 0;
            this.helpbutton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.helpbutton.Image = global::JalbeRa.Properties.Resources.HelpIcon;
            this.helpbutton.Location = new System.Drawing.Point(325, 0);
            this.helpbutton.Name = "helpbutton";
            this.helpbutton.Size = new System.Drawing.Size(35, 25);
            this.helpbutton.TabIndex = 15;
            this.helpbutton.UseVisualStyleBackColor = false;
            this.helpbutton.Click += new System.EventHandler(this.helpbutton_Click);
            // 
            // RESTOREDATAFILE
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(354, 151);
            this.Controls.Add(this.helpbutton);
            this.Controls.Add(this.RESTOREFRAME);
            this.Controls.Add(this.RESTOREPREVIOUS);
            this.Controls.Add(this.BACKUPRESTORENEXT);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RESTOREDATAFILE";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup & Restore Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RESTOREDATAFILE_FormClosed);
            this.Load += new System.EventHandler(this.RESTOREDATAFILE_Load_1);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.RESTOREDATAFILE_HelpRequested);
            this.RESTOREFRAME.ResumeLayout(false);
            this.RESTOREFRAME.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
