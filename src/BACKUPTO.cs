/*
 * Second step of a backup wizard, used to pick the file a workspace is backed up to. The
 * constructor resolves the workspace root folder from the broker ini content and the backup
 * extension from configuration. Load then proposes a default path, which Browse can replace
 * through a save dialog. Next checks the path and hands the workspace name and path to a new
 * Backup form, while Previous or the title-bar close reopens BackupWorkspace. Both moves hide this
 * form rather than close it, because FormClosed ends the whole application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace JalbeRa
{
    public partial class BACKUPTO : Form
    {
        /// <summary>
        /// Path passed in by the caller; when it is blank, Load builds a default path instead.
        /// </summary>
        public string BackupFileSelected = string.Empty;
        public string WorkspaceSelected = string.Empty;
        public string WorkSpacePath = string.Empty;
        public string BackupFileExtension = string.Empty;
        JalbeRa.AppCode.ApplicationParameters ConfigurationParameters = new JalbeRa.AppCode.ApplicationParameters();
        AppCode.ControlBackup controlback = new AppCode.ControlBackup();
        List<Structures.BrokerContent> BrokerIniContent = new List<Structures.BrokerContent>();
        Structures.WorkspaceEnvironment ws = new Structures.WorkspaceEnvironment();
        public BACKUPTO(string pWorkspaceSelected, string pBackupFileSelected)
        {
            InitializeComponent();
            WorkspaceSelected = pWorkspaceSelected;
            BackupFileSelected = pBackupFileSelected;
            // The ini content must be read first, because workSpacePathsString fills ws from it;
            // WorkSpacePath and the Browse dialog both depend on ws.WorkspaceFolder.
            controlback.ReadBrokerIni(ref BrokerIniContent);
            controlback.workSpacePathsString(BrokerIniContent, ws);
            WorkSpacePath = ws.WorkspaceFolder.Trim();
            BackupFileExtension = ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim();
        }

        private void BACKUPTO_Load(object sender, EventArgs e)
        {
            string Version = ConfigurationParameters.EnvironmentParameter("Version").Trim();
            this.Text = this.Text.Trim() + " " + Version.Trim();
            try
            {
                if (BackupFileSelected.Trim().Length == 0)
                {
                    BACKUPRESTORENEXT.Enabled = true;
                    // The default path is the workspace folder, then a subfolder named after the
                    // workspace, then a file with the same name. For example, root C:\WS,
                    // workspace Alpha and extension .bak give C:\WS\Alpha\Alpha.bak. The backslash
                    // check keeps the separator from being doubled.
                    if (WorkSpacePath.EndsWith(@"\"))
                        BackupFile.Text = WorkSpacePath + WorkspaceSelected + @"\" + WorkspaceSelected + BackupFileExtension;
                    else
                        BackupFile.Text = WorkSpacePath + @"\" + WorkspaceSelected + @"\" + WorkspaceSelected + BackupFileExtension;
                }
                else
                {
                    BackupFile.Text = BackupFileSelected;
                    BACKUPRESTORENEXT.Enabled = true;
                }
            }
            catch (System.Exception Ex)
            {
                MessageBox.Show("The Broker or Workspace list can't open, " + Ex.Message);
            }
        }
        private void MovePrevious()
        {
            this.Hide();
            // A new BackupWorkspace is created each time and given the current workspace name;
            // this form stays hidden and is not disposed.
            BackupWorkspace backupWorkspace = new BackupWorkspace(WorkspaceSelected);
            backupWorkspace.Show();
        }
        /// <summary>
        /// The user closing this step reopens the previous wizard step; this form is hidden, not
        /// closed, because FormClosed exits the application. Other closes go through as usual.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && Visible)
            {
                e.Cancel = true;
                MovePrevious();
            }
            base.OnFormClosing(e);
        }

        private void BACKUPPREVIOUS_Click(object sender, EventArgs e)
        {
            MovePrevious();
        }

        private void BACKUPCANCEL_Click(object sender, EventArgs e)
        {
            MovePrevious();
        }

        private void BROWSEBACKUP_Click(object sender, EventArgs e)
        {
            SaveFileDialog SaveDialog = new SaveFileDialog();
            SaveDialog.Title = "Backup to";
            // The filter comes from the BackupFileSelection setting, so that setting must be a
            // valid SaveFileDialog filter string, or assigning Filter throws.
            string BackupFileSelection = ConfigurationParameters.EnvironmentParameter("BackupFileSelection").Trim();
            SaveDialog.Filter = BackupFileSelection;
            SaveDialog.FileName = WorkspaceSelected + BackupFileExtension;
            // Starts in the same folder that Load's default path uses.
            if (ws.WorkspaceFolder.EndsWith(@"\"))
                SaveDialog.InitialDirectory = ws.WorkspaceFolder + WorkspaceSelected + @"\";
            else
                SaveDialog.InitialDirectory = ws.WorkspaceFolder + @"\" + WorkspaceSelected + @"\";
            // Cancelling the dialog leaves the current path unchanged.
            if (SaveDialog.ShowDialog() == DialogResult.OK)
            {
                BackupFile.Text = SaveDialog.FileName;
                BACKUPRESTORENEXT.Enabled = true;
            }
            SaveDialog.Dispose();
        }

        private void BACKUPRESTORENEXT_Click(object sender, EventArgs e)
        {
            string BackupFilePath = BackupFile.Text;
            if (BackupFilePath.Trim().Length == 0)
            {
                MessageBox.Show("Please select a Backup FileName", "Error");
                return;
            }
            // Also rejects a path that is only the workspace root folder, comparing without case
            // and surrounding spaces; the untrimmed text in the box is still what Backup receives.
            if (BackupFilePath.Trim().ToUpper() == WorkSpacePath.Trim().ToUpper())
            {
                MessageBox.Show("Please select a Backup FileName", "Error");
                return;
            }

            // Hide rather than Close: closing runs FormClosed, which exits the application.
            this.Hide();
            Backup backup = new Backup(WorkspaceSelected, BackupFilePath);
            backup.Show();
        }
        private void BACKUPTO_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Any exception from Exit is swallowed.
            try
            {
                Application.Exit();
            }
            catch
            {
            }

        }
        private void helpbutton_Click(object sender, EventArgs e)
        {
            loadHelp();
        }
        /// <summary>
        /// Pressing F1 and clicking the help button both end up in loadHelp.
        /// </summary>
        private void BACKUPTO_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            loadHelp();
        }
        private void loadHelp()
        {
            string localHelpFile = @"Help\backupandrestore.chm";
            string errorMessage = "The help is not available";
            string caption = "Help Error";

            try
            {
                // The relative path is resolved against the process's current directory, one level
                // up. For example, running from C:\App\bin gives C:\App\Help\backupandrestore.chm.
                localHelpFile = @"..\" + localHelpFile;
                localHelpFile = System.IO.Path.GetFullPath(localHelpFile);
                
                // A missing file shows a warning captioned Error. Failures while resolving the
                // path or opening help show the exception text under the caption Help Error.
                if (File.Exists(localHelpFile))
                    Help.ShowHelp(this, localHelpFile);
                else
                    MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                errorMessage = "Load help error " + ex.Message;
                MessageBox.Show(errorMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
