/*
 * Starts a restore wizard: the constructor reads Broker.ini through ControlBackup to find the
 * workspace folder, which becomes the folder browser's starting point, while the text box starts
 * with the path passed in. Next hides this form and opens RESTOREDATAFILE with the trimmed folder
 * and the backup file name; Previous hides it and opens AZBACKUPRESTORE. Closing this form exits
 * the whole application, so the wizard moves between screens by hiding forms, not closing them.
 * Help, from F1 or the button, opens a .chm file one folder above the current directory.
 */
using JalbeRa.AppCode;
using JalbeRa.Structures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace JalbeRa
{
    /// <summary>
    /// First step of the restore wizard: the workspace folder to restore into, handed on with the
    /// backup file to RESTOREDATAFILE.
    /// </summary>
    public class RESTOREDATA : Form
    {
        public string BackupFileName;

        private IContainer components = null;

        private Label FrameTitle;

        private Panel RESTOREFRAME;

        private Button BROWSEWORKSPACE;

        private TextBox WorkspaceFolder;

        private Button RESTOREPREVIOUS;

        private Button BACKUPRESTORENEXT;

        private Button helpbutton;
        public string WorkspacePathSelected = string.Empty;
        public string WorkSpacePath = string.Empty;

        private List<BrokerContent> BrokerIniContent = new List<BrokerContent>();
        private WorkspaceEnvironment ws = new WorkspaceEnvironment();
        private ControlBackup controlback = new ControlBackup();
        private ApplicationParameters ConfigurationParameters = new ApplicationParameters();

        public RESTOREDATA(string pWorkspacePathSelected, string pBackupFile)
        {
            InitializeComponent();
            BackupFileName = pBackupFile;
            WorkspacePathSelected = pWorkspacePathSelected;
            // workSpacePathsString is handed the list that ReadBrokerIni received by reference, so
            // the two calls must keep this order.
            controlback.ReadBrokerIni(ref BrokerIniContent);
            controlback.workSpacePathsString(BrokerIniContent, ws);
            // GetFullPath makes a relative folder from Broker.ini absolute against the current
            // directory; a null WorkspaceFolder makes Trim throw here.
            WorkSpacePath = Path.GetFullPath(ws.WorkspaceFolder.Trim());
        }

        private void BROWSEWORKSPACE_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Restore to";
            // The browser opens at the Broker.ini workspace folder, not at the text box's current
            // value.
            folderDialog.SelectedPath = WorkSpacePath;
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                WorkspaceFolder.Text = folderDialog.SelectedPath;
            }
        }

        private void WorkspaceFolder_TextChanged(object sender, EventArgs e)
        {
            // Next is enabled only while a folder is given.
            BACKUPRESTORENEXT.Enabled = WorkspaceFolder.Text.Trim().Length > 0;
        }

        private void RESTOREDATA_Load(object sender, EventArgs e)
        {
            // A missing Version setting gives null from AppSettings, and Trim then throws.
            this.Text = this.Text.Trim() + " " + ConfigurationParameters.EnvironmentParameter("Version").Trim();
            WorkspaceFolder.Text = WorkspacePathSelected;
            // Sets Next's state even when the assignment above raised no TextChanged, as when the
            // path is empty and the box was already empty.
            WorkspaceFolder_TextChanged(sender, e);
        }

        private void RESTOREPREVIOUS_Click(object sender, EventArgs e)
        {
            // Hide rather than Close, because closing runs RESTOREDATA_FormClosed, which ends the
            // application.
            Hide();
            AZBACKUPRESTORE firstStep = new AZBACKUPRESTORE();
            firstStep.Show();
        }

        private void BACKUPRESTORENEXT_Click(object sender, EventArgs e)
        {
            Hide();
            RESTOREDATAFILE restoreDataFile = new RESTOREDATAFILE(WorkspaceFolder.Text.Trim(), BackupFileName);
            restoreDataFile.Show();
        }

        private void RESTOREDATA_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                Application.Exit();
            }
            catch
            { }
        }

        private void RESTOREDATA_HelpRequested(object sender, HelpEventArgs hlpevent)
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
                // The file is looked for one folder above the current directory: a working
                // directory C:\App\bin gives C:\App\Help\backupandrestore.chm.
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RESTOREDATA));
            this.FrameTitle = new System.Windows.Forms.Label();
            this.RESTOREFRAME = new System.Windows.Forms.Panel();
            this.BROWSEWORKSPACE = new System.Windows.Forms.Button();
            this.WorkspaceFolder = new System.Windows.Forms.TextBox();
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
            this.FrameTitle.Size = new System.Drawing.Size(111, 13);
            this.FrameTitle.TabIndex = 11;
            this.FrameTitle.Text = "Workspace to Restore";
            // 
            // RESTOREFRAME
            // 
            this.RESTOREFRAME.Controls.Add(this.FrameTitle);
            this.RESTOREFRAME.Controls.Add(this.BROWSEWORKSPACE);
            this.RESTOREFRAME.Controls.Add(this.WorkspaceFolder);
            this.RESTOREFRAME.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREFRAME.Location = new System.Drawing.Point(5, 20);
            this.RESTOREFRAME.Name = "RESTOREFRAME";
            this.RESTOREFRAME.Size = new System.Drawing.Size(340, 90);
            this.RESTOREFRAME.TabIndex = 10;
            this.RESTOREFRAME.Tag = "";
            // 
            // BROWSEWORKSPACE
            // 
            this.BROWSEWORKSPACE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BROWSEWORKSPACE.Location = new System.Drawing.Point(262, 29);
            this.BROWSEWORKSPACE.Name = "BROWSEWORKSPACE";
            this.BROWSEWORKSPACE.Size = new System.Drawing.Size(75, 23);
            this.BROWSEWORKSPACE.TabIndex = 8;
            this.BROWSEWORKSPACE.Text = "Browse...";
            this.BROWSEWORKSPACE.UseVisualStyleBackColor = true;
            this.BROWSEWORKSPACE.Click += new System.EventHandler(this.BROWSEWORKSPACE_Click);
            // 
            // WorkspaceFolder
            // 
            this.WorkspaceFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkspaceFolder.Location = new System.Drawing.Point(11, 31);
            this.WorkspaceFolder.Name = "WorkspaceFolder";
            this.WorkspaceFolder.Size = new System.Drawing.Size(245, 20);
            this.WorkspaceFolder.TabIndex = 0;
            this.WorkspaceFolder.TextChanged += new System.EventHandler(this.WorkspaceFolder_TextChanged);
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
            // RESTOREDATA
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
            this.Name = "RESTOREDATA";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup & Restore Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RESTOREDATA_FormClosed);
            this.Load += new System.EventHandler(this.RESTOREDATA_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.RESTOREDATA_HelpRequested);
            this.RESTOREFRAME.ResumeLayout(false);
            this.RESTOREFRAME.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
