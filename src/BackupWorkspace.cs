/*
 * Second backup step: lists the workspaces named in a Workspaces.lst file and passes the chosen
 * name to BACKUPTO. The constructor first reads the broker ini entries through ControlBackup, then
 * passes them with ws to workSpacePathsString and builds the list path from ws.WorkspaceFolder.
 * The Load handler reads that file through ManageFiles and fills the dropdown. Previous and the
 * user's title-bar close hide this form and show a new first screen, while a real close of this
 * form exits the whole application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JalbeRa.Structures;

namespace JalbeRa
{
    public class BackupWorkspace : Form
    {
        public string ActiveWorkspaces = string.Empty;
        /// <summary>
        /// Name to preselect, matched against list entries ignoring case and surrounding spaces;
        /// empty means no match.
        /// </summary>
        public string SelectedWorkspace = string.Empty;
        /// <summary>
        /// Stays 0 unless a match is found, so the first dropdown entry is selected by default.
        /// </summary>
        public int WorkspaceIndex;
        
        private Structures.WorkspaceEnvironment ws = new Structures.WorkspaceEnvironment();
        private AppCode.ApplicationParameters ConfigurationParameters = new AppCode.ApplicationParameters();
        IContainer components = null;
        Button RESTOREPREVIOUS;
        Button BACKUPRESTORENEXT;
        Panel RESTOREFRAME;
        ComboBox WORKSPACESELECTION;
        AppCode.ControlBackup controlback = new AppCode.ControlBackup();
        List<Structures.BrokerContent> BrokerIniContent = new List<Structures.BrokerContent>();
        Label FrameTitle;
        private Button helpbutton;

        public BackupWorkspace(string pSelectedWorkspace)
        {
            // BrokerIniContent must be read before workSpacePathsString uses it, and
            // SelectedWorkspace is set here before Load fires and reads it.
            this.controlback.ReadBrokerIni(ref BrokerIniContent);

            this.InitializeComponent();

            this.SelectedWorkspace = pSelectedWorkspace;
            // we need to get the Workspace path from the broker.ini
            this.controlback.workSpacePathsString(BrokerIniContent, ws);

            this.ActiveWorkspaces = ws.WorkspaceFolder;
            // Appends the file name with exactly one separator: a folder X\ gives
            // X\Workspaces.lst, and a folder X gives the same.
            if (this.ActiveWorkspaces.EndsWith("\\"))
            {
                this.ActiveWorkspaces += @"Workspaces.lst";
            }
            else
            {
                this.ActiveWorkspaces += @"\Workspaces.lst";
            }
            this.ActiveWorkspaces = this.ActiveWorkspaces.Trim();
        }

        private void BackupWorkspace_Load(object sender, EventArgs e)
        {
            this.FillComboWorkspaces();
            this.Text = this.Text.Trim() + " " + this.ConfigurationParameters.EnvironmentParameter("Version").Trim();
        }

        private void FillComboWorkspaces()
        {
            List<WorkSpaces> workspaces = new List<WorkSpaces>();
            AppCode.ManageFiles mf = new AppCode.ManageFiles();
            this.WORKSPACESELECTION.Items.Clear();
            try
            {
                workspaces = mf.GetActiveWorkspaces(this.ActiveWorkspaces);
                if (workspaces.Count > 0)
                {
                    // With duplicate names the last match sets WorkspaceIndex; the index comes
                    // from the entry's Index value and is then used as a position in the dropdown.
                    foreach (WorkSpaces ws in workspaces)
                    {
                        if (this.SelectedWorkspace.Trim().Length != 0 && this.SelectedWorkspace.Trim().ToUpper() == ws.Name.Trim().ToUpper())
                        {
                            this.WorkspaceIndex = ws.Index;
                        }
                        this.WORKSPACESELECTION.Items.Add(ws.Name);
                    }
                    // A SelectedIndex outside the item range throws ArgumentOutOfRangeException,
                    // which lands in the catch below and ends the application.
                    this.WORKSPACESELECTION.SelectedIndex = this.WorkspaceIndex;
                    workspaces.Clear();
                }
                else
                {
                    MessageBox.Show("Error: No workspaces found in the Workspace.lst file. Make sure there is a valid workspace reference to continue.", this.ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // With an empty list, this reopens the first screen and then asks the
                    // application to exit, which also closes and disposes this form once it is
                    // shown.
                    this.MovePrevious();
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable list file, or any other error while filling, shows this
                // message and asks the application to exit.
                MessageBox.Show("Could not open the active Workspaces list. Verify the Broker configuration and try again. " + Environment.NewLine + ex.Message, this.ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mf.Dispose();
                Application.Exit();
            }
            mf.Dispose();
        }

        /// <summary>
        /// A fresh AZBACKUPRESTORE is built each time, so its server check and title setup run
        /// again; this form is only hidden and stays open.
        /// </summary>
        private void MovePrevious()
        {
            this.Hide();
            AZBACKUPRESTORE NewForm = new AZBACKUPRESTORE();
            NewForm.Show();

        }

        private void RESTOREPREVIOUS_Click(object sender, EventArgs e)
        {
            this.MovePrevious();
        }

        /// <summary>
        /// The user closing this step, with the title bar button too, reopens the first screen;
        /// this form is hidden, not closed, because FormClosed exits the application. Other closes
        /// go through as usual.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A hidden form skips this redirect, so closes driven from elsewhere, such as the
            // first screen closing the other forms, go through and reach FormClosed.
            if (e.CloseReason == CloseReason.UserClosing && this.Visible)
            {
                e.Cancel = true;
                this.MovePrevious();
            }
            base.OnFormClosing(e);
        }

        private void BACKUPRESTORENEXT_Click(object sender, EventArgs e)
        {
            // The text is read before hiding; with the DropDownList style it is the selected name,
            // or empty when nothing is selected.
            string workspace = WORKSPACESELECTION.Text;
            this.Hide();
            BACKUPTO backupTo = new BACKUPTO(workspace, "");
            backupTo.Show();

        }
        private void BackupWorkspace_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Exit closes every open form, including hidden first screens left behind by
                // MovePrevious.
                Application.Exit();
            }
            catch
            {
                // going to ignore the error
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// WORKSPACESELECTION uses DropDownList, so only names loaded from the list file can be
        /// chosen; HelpRequested routes F1 to the same help as the help button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupWorkspace));
            this.RESTOREPREVIOUS = new System.Windows.Forms.Button();
            this.BACKUPRESTORENEXT = new System.Windows.Forms.Button();
            this.RESTOREFRAME = new System.Windows.Forms.Panel();
            this.FrameTitle = new System.Windows.Forms.Label();
            this.WORKSPACESELECTION = new System.Windows.Forms.ComboBox();
            this.helpbutton = new System.Windows.Forms.Button();
            this.RESTOREFRAME.SuspendLayout();
            this.SuspendLayout();
            // 
            // RESTOREPREVIOUS
            // 
            this.RESTOREPREVIOUS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREPREVIOUS.Location = new System.Drawing.Point(181, 126);
            this.RESTOREPREVIOUS.Name = "RESTOREPREVIOUS";
            this.RESTOREPREVIOUS.Size = new System.Drawing.Size(75, 23);
            this.RESTOREPREVIOUS.TabIndex = 13;
            this.RESTOREPREVIOUS.Text = "< Previous";
            this.RESTOREPREVIOUS.UseVisualStyleBackColor = true;
            this.RESTOREPREVIOUS.Click += new System.EventHandler(this.RESTOREPREVIOUS_Click);
            // 
            // BACKUPRESTORENEXT
            // 
            this.BACKUPRESTORENEXT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BACKUPRESTORENEXT.Location = new System.Drawing.Point(262, 126);
            this.BACKUPRESTORENEXT.Name = "BACKUPRESTORENEXT";
            this.BACKUPRESTORENEXT.Size = new System.Drawing.Size(80, 23);
            this.BACKUPRESTORENEXT.TabIndex = 11;
            this.BACKUPRESTORENEXT.Text = "Next >";
            this.BACKUPRESTORENEXT.UseVisualStyleBackColor = true;
            this.BACKUPRESTORENEXT.Click += new System.EventHandler(this.BACKUPRESTORENEXT_Click);
            // 
            // RESTOREFRAME
            // 
            this.RESTOREFRAME.Controls.Add(this.FrameTitle);
            this.RESTOREFRAME.Controls.Add(this.WORKSPACESELECTION);
            this.RESTOREFRAME.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREFRAME.Location = new System.Drawing.Point(5, 20);
            this.RESTOREFRAME.Name = "RESTOREFRAME";
            this.RESTOREFRAME.Size = new System.Drawing.Size(340, 90);
            this.RESTOREFRAME.TabIndex = 10;
            this.RESTOREFRAME.Tag = "";
            // 
            // FrameTitle
            // 
            this.FrameTitle.AutoSize = true;
            this.FrameTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FrameTitle.Location = new System.Drawing.Point(5, 0);
            this.FrameTitle.Name = "FrameTitle";
            this.FrameTitle.Size = new System.Drawing.Size(114, 13);
            this.FrameTitle.TabIndex = 14;
            this.FrameTitle.Text = "Workspace to Backup";
            // 
            // WORKSPACESELECTION
            // 
            this.WORKSPACESELECTION.AllowDrop = true;
            this.WORKSPACESELECTION.Cursor = System.Windows.Forms.Cursors.Default;
            this.WORKSPACESELECTION.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.WORKSPACESELECTION.FormattingEnabled = true;
            this.WORKSPACESELECTION.Location = new System.Drawing.Point(8, 27);
            this.WORKSPACESELECTION.Name = "WORKSPACESELECTION";
            this.WORKSPACESELECTION.Size = new System.Drawing.Size(329, 24);
            this.WORKSPACESELECTION.TabIndex = 1;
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
            this.helpbutton.TabIndex = 14;
            this.helpbutton.UseVisualStyleBackColor = false;
            this.helpbutton.Click += new System.EventHandler(this.helpbutton_Click);
            // 
            // BackupWorkspace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(354, 151);
            this.Controls.Add(this.helpbutton);
            this.Controls.Add(this.RESTOREPREVIOUS);
            this.Controls.Add(this.BACKUPRESTORENEXT);
            this.Controls.Add(this.RESTOREFRAME);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupWorkspace";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup & Restore Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BackupWorkspace_FormClosed);
            this.Load += new System.EventHandler(this.BackupWorkspace_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.BackupWorkspace_HelpRequested);
            this.RESTOREFRAME.ResumeLayout(false);
            this.RESTOREFRAME.PerformLayout();
            this.ResumeLayout(false);

        }

        private void BackupWorkspace_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            loadHelp();
        }
        private void helpbutton_Click(object sender, EventArgs e)
        {
            loadHelp();
        }

        private void loadHelp()
        {
            // Same lookup as the first screen: ..\Help\backupandrestore.chm resolved from the
            // current working directory, with any error shown as a warning.
            string helpfile = @"Help\backupandrestore.chm";
            try
            {
                // need to go back one directory
                helpfile = @"..\" + helpfile;
                helpfile = Path.GetFullPath(helpfile);
                if (File.Exists(helpfile))
                {
                    Help.ShowHelp(this, helpfile);
                }
                else
                {
                    MessageBox.Show("The help is not available", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Load help error " + ex.Message, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }
    }
}
