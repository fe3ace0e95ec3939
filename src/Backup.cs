/*
 * Exports one workspace's database tables to files in a temporary folder and zips that folder into
 * the chosen backup file. The constructor takes the workspace and target file. The backup button
 * builds a connection string from Broker.ini entries, trying a second source if the first
 * connection fails. It then queries five tables in turn, each on its own connection, and the
 * shared lerror code decides whether later steps run and whether the archive is built. Progress
 * and errors go to a text log, and Previous, Exit and closing the form change screens or end the
 * application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading; // For sleep
using System.Runtime;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using JalbeRa.AppCode;
using JalbeRa.Properties;
using JalbeRa.Structures;

namespace JalbeRa
{
    /// <summary>
    /// Dialog that runs the backup and holds the log of the run; every control is created and wired
    /// in InitializeComponent.
    /// </summary>
    public class Backup : Form
    {
        /// <summary>
        /// Designer component container; released in Dispose when not null.
        /// </summary>
        IContainer components;

        private Button COPYTRACE;

        private Button CLEARTRACE;

        /// <summary>
        /// Multiline log. The backup handler appends to it, CLEARTRACE empties it and COPYTRACE
        /// copies it to the clipboard.
        /// </summary>
        private TextBox TXTLOG;

        private Button RESTOREPREVIOUS;

        private Button RESTOREEXIT;

        /// <summary>
        /// Starts the backup, whatever its name says; its handler disables it on the first click.
        /// </summary>
        private Button EXECUTERESTORE;

        /// <summary>
        /// Hidden until a backup starts, then set to 10 and 70, and to 100 on success, before being
        /// hidden again.
        /// </summary>
        private ProgressBar progressBar1;

        private Button helpbutton;

        private HelpProvider helpProvider1;

        /// <summary>
        /// Full path of the zip to create. Set by the constructor and handed on to BACKUPTO when
        /// going back.
        /// </summary>
        public string BackupFileSelected = string.Empty;

        /// <summary>
        /// Workspace whose connection text is looked up among the Broker.ini entries.
        /// </summary>
        public string WorkspaceSelected = string.Empty;
        /// <summary>
        /// Source of the title version, temporary folder, table file names, extension and message
        /// caption, each read by key and trimmed.
        /// </summary>
        ApplicationParameters ConfigurationParameters = new ApplicationParameters();

        /// <summary>
        /// Controls must exist before the form is shown, so InitializeComponent runs first; the two
        /// selections are only stored here.
        /// </summary>
        public Backup(string pWorkspaceSelected, string pBackupFileSelected)
        {
            this.InitializeComponent();
            this.WorkspaceSelected = pWorkspaceSelected;
            this.BackupFileSelected = pBackupFileSelected;
        }

        /// <summary>
        /// Hide rather than Close, because closing raises FormClosed, whose handler exits the whole
        /// application. Each click builds a new BACKUPTO with the same selections.
        /// </summary>
        private void RESTOREPREVIOUS_Click(object sender, EventArgs e)
        {
            this.Hide();
            BACKUPTO backupTo = new BACKUPTO(this.WorkspaceSelected, this.BackupFileSelected);
            backupTo.Show();
        }

        private void Backup_Load(object sender, EventArgs e)
        {
            // Appends the configured Version to the designer title, for example "Backup & Restore
            // Utility 1.2".
            this.Text = this.Text.Trim() + " " + ConfigurationParameters.EnvironmentParameter("Version").Trim();
        }

        public long SelectCores()
        {
            // Default mask 1 pins the process to processor 0, the value used on machines with one
            // or two processors.
            long result = 1L;
            int processorCount = Environment.ProcessorCount;
            if (processorCount > 2)
            {
                // The mask is parsed as Int64, so it holds up to 64 processors.
                result = Convert.ToInt64("1" + new string('0', processorCount - 1), 2);
            }
            // With 4 processors the string is "1000", which parses to 8, so only the
            // highest-numbered processor is allowed.
            return result;
        }

        private void EXECUTERESTORE_Click(object sender, EventArgs e)
        {
            // Zero means success. The DataBase calls take it by ref, so every open, query and
            // close overwrites it.
            int lerror = 0;
            string errormessage = string.Empty;
            string connectionText = string.Empty;
            string sentence = string.Empty;
            string txtVersion = string.Empty;
            List<string> filesToZip = new List<string>();
            DataBase dataBase = new DataBase();
            SQLSentences sqlSentences = new SQLSentences();
            ControlBackup controlBackup = new ControlBackup();
            List<BrokerContent> brokerContents = new List<BrokerContent>();
            // Temporary folder for the exported table files; it is deleted and recreated before
            // export and deleted again afterwards.
            string folderPath = ConfigurationParameters.EnvironmentParameter("TemporaryBackupPath").Trim();
            WorkspaceEnvironment workspaceEnvironment = new WorkspaceEnvironment();
            ManageFiles manageFiles = new ManageFiles();
            // Nothing in this class enables the button again, so one form instance runs at most
            // one backup.
            this.EXECUTERESTORE.Enabled = false;
            try
            {
                // If reading Broker.ini throws, the application exits and this handler stops.
                controlBackup.ReadBrokerIni(ref brokerContents);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Application.Exit();
                return;
            }
            controlBackup.workSpacePathsString(brokerContents, workspaceEnvironment);
            // An empty result means the workspace has no usable connection data, which leads to
            // the message box branch.
            connectionText = controlBackup.GetConnectionText(brokerContents, this.WorkspaceSelected);
            if (connectionText != string.Empty)
            {
                SqlConnection conn = new SqlConnection(connectionText);
                // Opening the connection also tests the Broker.ini connection text before any work
                // starts.
                dataBase.OpenDBConnection(ref conn, ref errormessage, ref lerror);
                if (lerror != 0)
                {
                    // txtVersion is still empty at this point, so the DBMS name in this first log
                    // block is blank.
                    this.TXTLOG.Text = "Filename = " + Path.GetFileNameWithoutExtension(this.BackupFileSelected) + Environment.NewLine + "DBMS info: Name = " + txtVersion + Environment.NewLine + "===============================================================================" + Environment.NewLine + "Connection to DB with Broker.ini configuration failed. Retrying with Workspace.udl configuration. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine + "===============================================================================" + Environment.NewLine;
                    // Refresh repaints the log now, because the handler keeps the UI thread busy
                    // until it returns.
                    this.Refresh();
                    // Second source of connection text. If it is also empty, the code sets lerror
                    // to 1 with its own message instead of trying a connection.
                    connectionText = controlBackup.ReadSpecificConnectionAttributes(brokerContents, this.WorkspaceSelected);
                    if (connectionText != string.Empty)
                    {
                        conn.ConnectionString = connectionText;
                        dataBase.OpenDBConnection(ref conn, ref errormessage, ref lerror);
                    }
                    else
                    {
                        lerror = 1;
                        errormessage = "Connection to DB with Broker.ini and Workspace.udl configuration failed.";
                    }
                }
                // Reached with lerror 0 only if the first or the fallback connection opened.
                if (lerror == 0)
                {
                    try
                    {

                        // The folder is emptied first because the whole folder, not filesToZip, is
                        // zipped, so leftover files would end up in the archive.
                        manageFiles.DeleteDirectory(folderPath);
                        manageFiles.CreateDirectory(folderPath);
                        sentence = sqlSentences.SelectSQLServerVersion();
                        // Version text is read on the connection that proved usable and is trimmed
                        // below.
                        dataBase.GetOneValue(ref conn, sentence, ref txtVersion, ref errormessage, ref lerror);
                        // Keeps text up to and including the first ")". If there is none, IndexOf
                        // gives -1 and the result is empty.
                        txtVersion = txtVersion.Substring(0, txtVersion.IndexOf(")", 0) + 1);
                        this.TXTLOG.Text = TXTLOG.Text + "Filename = " + Path.GetFileNameWithoutExtension(this.BackupFileSelected) + Environment.NewLine + "DBMS info: Name = " + txtVersion + Environment.NewLine + "===============================================================================" + Environment.NewLine + "Starting backup of workspace. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");
                        this.Refresh();
                        // Each table below opens its own connection from connectionText, which by
                        // now holds whichever string connected: the Broker.ini one or the
                        // Workspace.udl fallback.
                        dataBase.CloseDBConnection(ref conn, ref errormessage, ref lerror);
                        // Progress 10 marks the connection and version check as done.
                        this.progressBar1.Visible = true;
                        this.progressBar1.Value = 10;
                        long affinityBackup = 1L;
                        Process currentProcess = Process.GetCurrentProcess();
                        // Saves the current affinity so it can be set back after the export.
                        affinityBackup = (long)currentProcess.ProcessorAffinity;
                        currentProcess.ProcessorAffinity = (IntPtr)this.SelectCores();
                        // The close just before can change lerror, so this test also covers that
                        // close.
                        if (lerror == 0)
                        {

                            // Pattern for each table: open a fresh connection and fill a DataTable
                            // from one SELECT. On lerror 0, record the file path and write the
                            // table to folderPath under its configured name plus extension, then
                            // close and dispose.
                            SqlConnection conn2 = new SqlConnection(connectionText);
                            dataBase.OpenDBConnection(ref conn2, ref errormessage, ref lerror);
                            DataTable dataTable2 = new DataTable();
                            sentence = sqlSentences.SelectDisplayNameToOid();
                            dataBase.GetDBData(ref conn2, ref dataTable2, sentence, ref errormessage, ref lerror);
                            if (lerror == 0)
                            {
                                filesToZip.Add(folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(dataTable2, folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }
                            dataBase.CloseDBConnection(ref conn2, ref errormessage, ref lerror);
                            conn2.Dispose();
                        }
                        // Each later table runs when lerror is 0 or 9. Any other code skips this
                        // table and, since lerror then stays unchanged, every later one as well.
                        if (lerror == 0 || lerror == 9)
                        {
                            SqlConnection conn3 = new SqlConnection(connectionText);
                            dataBase.OpenDBConnection(ref conn3, ref errormessage, ref lerror);
                            DataTable dataTable3 = new DataTable();
                            sentence = sqlSentences.SelectOidToClassNames();
                            dataBase.GetDBData(ref conn3, ref dataTable3, sentence, ref errormessage, ref lerror);
                            if (lerror == 0)
                            {
                                filesToZip.Add(folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(dataTable3, folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }
                            dataBase.CloseDBConnection(ref conn3, ref errormessage, ref lerror);
                            conn3.Dispose();
                        }
                        if (lerror == 0 || lerror == 9)
                        {
                            SqlConnection conn4 = new SqlConnection(connectionText);
                            dataBase.OpenDBConnection(ref conn4, ref errormessage, ref lerror);
                            DataTable dataTable4 = new DataTable();
                            sentence = sqlSentences.SelectABEAttributes();
                            dataBase.GetDBData(ref conn4, ref dataTable4, sentence, ref errormessage, ref lerror);
                            if (lerror == 0)
                            {
                                filesToZip.Add(folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(dataTable4, folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }
                            dataBase.CloseDBConnection(ref conn4, ref errormessage, ref lerror);
                            conn4.Dispose();
                        }
                        if (lerror == 0 || lerror == 9)
                        {
                            SqlConnection conn5 = new SqlConnection(connectionText);
                            dataBase.OpenDBConnection(ref conn5, ref errormessage, ref lerror);
                            DataTable dataTable5 = new DataTable();
                            sentence = sqlSentences.SelectABEDatumOverflow();
                            dataBase.GetDBData(ref conn5, ref dataTable5, sentence, ref errormessage, ref lerror);
                            if (lerror == 0)
                            {
                                filesToZip.Add(folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(dataTable5, folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }
                            dataBase.CloseDBConnection(ref conn5, ref errormessage, ref lerror);
                            conn5.Dispose();
                        }
                        if (lerror == 0 || lerror == 9)
                        {
                            SqlConnection conn6 = new SqlConnection(connectionText);
                            dataBase.OpenDBConnection(ref conn6, ref errormessage, ref lerror);
                            DataTable dataTable6 = new DataTable();
                            sentence = sqlSentences.SelectABEDatumBlob();
                            dataBase.GetDBData(ref conn6, ref dataTable6, sentence, ref errormessage, ref lerror);
                            if (lerror == 0)
                            {
                                filesToZip.Add(folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                // Binary table: WriteToFileByte also gets the folder and the
                                // still-open connection, so the close comes after it.
                                controlBackup.WriteToFileByte(dataTable6, folderPath + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), folderPath + "\\", ref conn6);
                            }
                            dataBase.CloseDBConnection(ref conn6, ref errormessage, ref lerror);
                            conn6.Dispose();
                        }
                        // Progress 70 after all table steps, whether or not they succeeded.
                        this.progressBar1.Value = 70;
                        // The archive is built only if the last open, query or close left lerror
                        // at 0; a code of 9 here goes to the error branch.
                        if (lerror == 0)
                        {
                            // ZipFile.CreateFromDirectory throws IOException when the destination
                            // already exists, so an earlier backup at that path is removed first.
                            if (manageFiles.FileExist(this.BackupFileSelected))
                            {
                                manageFiles.FileDelete(this.BackupFileSelected);
                            }
                            // Zips everything in folderPath, not just filesToZip. With
                            // includeBaseDirectory false, entries sit at the archive root.
                            ZipFile.CreateFromDirectory(folderPath, this.BackupFileSelected, CompressionLevel.Optimal, false);
                            this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "The Workspace Backup has successfully completed " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine + "===============================================================================";
                            this.Refresh();
                            this.progressBar1.Value = 100;
                            // Blocks the UI thread for three seconds with the bar at 100 before
                            // hiding it.
                            Thread.Sleep(3000);
                            this.progressBar1.Visible = false;
                        }
                        else
                        {
                            // errormessage holds the text from whichever DataBase call last
                            // failed.
                            this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error " + errormessage + Environment.NewLine + "===============================================================================";
                            this.progressBar1.Visible = false;
                        }
                        // Sets the saved affinity back on both the success and the error branch.
                        currentProcess.ProcessorAffinity = (IntPtr)affinityBackup;
                        manageFiles.ChangeAttributeNormal(folderPath);
                        // Removes the temporary export after its attributes are set to normal.
                        manageFiles.DeleteDirectory(folderPath);
                    }
                    catch (Exception ex)
                    {
                        // Catches exceptions thrown in the try block, such as failures deleting or
                        // creating folders, writing files or zipping, and logs their message with
                        // a timestamp.
                        this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "The backup failed! " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine + "Error: " + ex.Message + Environment.NewLine + "================================================================================";
                        this.progressBar1.Visible = false;
                    }
                }
                else
                {
                    // Both connection attempts failed, or no fallback connection text was found.
                    this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error " + errormessage + Environment.NewLine + "===============================================================================";
                    this.progressBar1.Visible = false;
                }
                // Runs after both the connected and the failed path; the missing-connection branch
                // returns without reaching it.
                conn.Dispose();
                manageFiles.Dispose();
            }
            else
            {
                // Shown when GetConnectionText returned an empty string; the caption comes from
                // the HeaderQuestionRestore parameter.
                MessageBox.Show("Error: Missing information to connect to the Database, please contact your support team",ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                errormessage = "Missing information to connect to database Workspace.";
                this.TXTLOG.Text = TXTLOG.Text + Environment.NewLine + "Error " + errormessage + Environment.NewLine + "===============================================================================";
                this.progressBar1.Visible = false;
                return;
            }
        }

        private void CLEARTRACE_Click(object sender, EventArgs e)
        {
            // Empties the log only; files already written and the backup file are not touched.
            this.TXTLOG.Text = string.Empty;
            this.Refresh();
        }

        private void COPYTRACE_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on null or empty text, so an empty log clears the clipboard
            // instead.
            if (this.TXTLOG.Text != null && this.TXTLOG.Text != "")
            {
                Clipboard.SetText(this.TXTLOG.Text);
                return;
            }
            Clipboard.Clear();
        }

        private void Backup_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this dialog ends the whole application, which is why going back uses Hide.
            Application.Exit();
        }

        private void RESTOREEXIT_Click(object sender, EventArgs e)
        {
            // Exit ends the application directly, without a confirmation.
            Application.Exit();
        }

        private void helpbutton_Click(object sender, EventArgs e)
        {
            // The help button and the form's HelpRequested event share the same loader.
            this.loadHelp();
        }

        private void Backup_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            this.loadHelp();
        }

        private void loadHelp()
        {
            // Relative path. Adding "..\\" and calling GetFullPath resolves it against the
            // process's current directory, one level up.
            string text = "Help\\backupandrestore.chm";
            try
            {
                text = "..\\" + text;
                text = Path.GetFullPath(text);
                // A missing file gives a message box instead of an exception; other failures, such
                // as a bad path, are caught below.
                if (File.Exists(text))
                {
                    Help.ShowHelp(this, text);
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
            // The components container is released only when disposing from code, not from a
            // finalizer.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed-size dialog with no maximize or minimize box, centered on screen. It
        /// connects each button's Click and the form's Load, FormClosed and HelpRequested events to
        /// the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Backup));
            this.COPYTRACE = new System.Windows.Forms.Button();
            this.CLEARTRACE = new System.Windows.Forms.Button();
            this.TXTLOG = new System.Windows.Forms.TextBox();
            this.RESTOREPREVIOUS = new System.Windows.Forms.Button();
            this.RESTOREEXIT = new System.Windows.Forms.Button();
            this.EXECUTERESTORE = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.helpbutton = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.SuspendLayout();
            this.COPYTRACE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.COPYTRACE.Location = new System.Drawing.Point(98, 12);
            this.COPYTRACE.Name = "COPYTRACE";
            this.COPYTRACE.Size = new System.Drawing.Size(80, 23);
            this.COPYTRACE.TabIndex = 28;
            this.COPYTRACE.Text = "Copy Log";
            this.COPYTRACE.UseVisualStyleBackColor = true;
            this.COPYTRACE.Click += new System.EventHandler(this.COPYTRACE_Click);
            this.CLEARTRACE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.CLEARTRACE.Location = new System.Drawing.Point(12, 12);
            this.CLEARTRACE.Name = "CLEARTRACE";
            this.CLEARTRACE.Size = new System.Drawing.Size(80, 23);
            this.CLEARTRACE.TabIndex = 27;
            this.CLEARTRACE.Text = "Clear Log";
            this.CLEARTRACE.UseVisualStyleBackColor = true;
            this.CLEARTRACE.Click += new System.EventHandler(this.CLEARTRACE_Click);
            this.TXTLOG.Font = new System.Drawing.Font("Arial Narrow", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TXTLOG.Location = new System.Drawing.Point(12, 40);
            this.TXTLOG.Multiline = true;
            this.TXTLOG.Name = "TXTLOG";
            this.TXTLOG.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TXTLOG.Size = new System.Drawing.Size(425, 135);
            this.TXTLOG.TabIndex = 26;
            this.RESTOREPREVIOUS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.RESTOREPREVIOUS.Location = new System.Drawing.Point(194, 210);
            this.RESTOREPREVIOUS.Name = "RESTOREPREVIOUS";
            this.RESTOREPREVIOUS.Size = new System.Drawing.Size(75, 23);
            this.RESTOREPREVIOUS.TabIndex = 25;
            this.RESTOREPREVIOUS.Text = "< Previous";
            this.RESTOREPREVIOUS.UseVisualStyleBackColor = true;
            this.RESTOREPREVIOUS.Click += new System.EventHandler(this.RESTOREPREVIOUS_Click);
            this.RESTOREEXIT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.RESTOREEXIT.Location = new System.Drawing.Point(360, 210);
            this.RESTOREEXIT.Name = "RESTOREEXIT";
            this.RESTOREEXIT.Size = new System.Drawing.Size(75, 23);
            this.RESTOREEXIT.TabIndex = 24;
            this.RESTOREEXIT.Text = "Exit";
            this.RESTOREEXIT.UseVisualStyleBackColor = true;
            this.RESTOREEXIT.Click += new System.EventHandler(this.RESTOREEXIT_Click);
            this.EXECUTERESTORE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.EXECUTERESTORE.Location = new System.Drawing.Point(275, 210);
            this.EXECUTERESTORE.Name = "EXECUTERESTORE";
            this.EXECUTERESTORE.Size = new System.Drawing.Size(80, 23);
            this.EXECUTERESTORE.TabIndex = 23;
            this.EXECUTERESTORE.Text = "Backup";
            this.EXECUTERESTORE.UseVisualStyleBackColor = true;
            this.EXECUTERESTORE.Click += new System.EventHandler(this.EXECUTERESTORE_Click);
            this.progressBar1.Location = new System.Drawing.Point(12, 180);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(425, 20);
            this.progressBar1.TabIndex = 29;
            this.progressBar1.Visible = false;
            this.helpbutton.BackColor = System.Drawing.Color.Transparent;
            this.helpbutton.FlatAppearance.BorderSize = 0;
            this.helpbutton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.helpbutton.Image = JalbeRa.Properties.Resources.HelpIcon;
            this.helpbutton.Location = new System.Drawing.Point(415, 0);
            this.helpbutton.Name = "helpbutton";
            this.helpbutton.Size = new System.Drawing.Size(35, 25);
            this.helpbutton.TabIndex = 30;
            this.helpbutton.UseVisualStyleBackColor = false;
            this.helpbutton.Click += new System.EventHandler(this.helpbutton_Click);
            this.helpProvider1.HelpNamespace = "C:\\ABEDesktopCode\\DesignSuite\\Trunk\\Source\\DataServices\\JalbeRa\\Resources\\backupandrestore.chm";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(444, 241);
            this.Controls.Add(this.helpbutton);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.COPYTRACE);
            this.Controls.Add(this.CLEARTRACE);
            this.Controls.Add(this.TXTLOG);
            this.Controls.Add(this.RESTOREPREVIOUS);
            this.Controls.Add(this.RESTOREEXIT);
            this.Controls.Add(this.EXECUTERESTORE);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Backup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup & Restore Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Backup_FormClosed);
            this.Load += new System.EventHandler(this.Backup_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Backup_HelpRequested);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
