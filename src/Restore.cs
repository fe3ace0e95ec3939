/*
 * A Windows Forms step that restores a workspace database from a zipped backup and writes its
 * progress into a log text box. Clicking Restore reads Broker.ini, opens a SQL Server connection
 * to the workspace, checks how many sessions are active and asks for confirmation before calling
 * RestoreFromFile. RestoreFromFile opens its own connection, unzips the backup into a temporary
 * folder, and then, for each of five tables, deletes its rows and reloads them from the matching
 * backup file. Text tables go through RestoreToDatabase, which builds batched SQL by reflection,
 * and the blob table goes through RestoreToDatabaseByte. Result, ErrorMessage and FieldValue are
 * shared fields that the DataBase helper methods fill by ref, and every step reads them
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlClient;
using JalbeRa.AppCode;
using JalbeRa.Structures;

namespace JalbeRa
{
	/// <summary>
	/// Summary description for Restore.
	/// </summary>
	public class Restore : Form
	{
		/// <summary>
		/// Status code that the DataBase helper calls set through ref: 0 means success and any
		/// other value means failure. Each branch in this form tests it right after the call that
		/// set it.
		/// </summary>
		int Result = 0;
		private System.ComponentModel.IContainer components;
		private Button RESTOREPREVIOUS;
		private Button RESTORECANCEL;
		private Button EXECUTERESTORE;
		private TextBox TXTLOG;
		private Button CLEARTRACE;
		private Button COPYTRACE;

		/// <summary>
		/// Set once by the constructor and passed on unchanged to RESTOREDATAFILE when the user
		/// steps back.
		/// </summary>
		public string WorkspacePathSelected = string.Empty;
        public string BackupFileName = string.Empty;
        
        string WorkSpaceName = string.Empty;
        string ConnectionText = string.Empty;
        /// <summary>
        /// Scratch slot for single-value query results, reused for the active-login count and the
        /// server version string, so its content depends on which query ran last.
        /// </summary>
        string FieldValue = string.Empty;
        string ErrorMessage = string.Empty;

        ApplicationParameters ConfigurationParameters = new ApplicationParameters();
        DataBase RestoreDatabase = new DataBase();
        SQLSentences RestoreSentences = new SQLSentences();
        ControlBackup RestoreOperations = new ControlBackup();
        /// <summary>
        /// Filled by ControlBackup.ReadBrokerIni through ref, then searched by workspace name to
        /// build connection strings.
        /// </summary>
        List<BrokerContent> BrokerIniContent = new List<BrokerContent>();
        private ProgressBar progressBar1;
        private Button helpbutton;

        public Restore(string pWorkspacePathSelected, string pBackupFileName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            this.BackupFileName = pBackupFileName;
            this.WorkspacePathSelected = pWorkspacePathSelected;
            // The workspace name is the last segment of the selected folder, e.g. "C:\Work\Alpha\"
            // trims to "C:\Work\Alpha" and yields "Alpha"; without the TrimEnd a trailing
            // backslash would give an empty name.
            this.WorkSpaceName = Path.GetFileName(pWorkspacePathSelected.TrimEnd('\\'));
		}

        private void Restore_Load(object sender, EventArgs e)
        {
            // Appends the configured Version value to the designer title, e.g. "Backup & Restore
            // Utility" plus " " plus the version text.
            this.Text = this.Text.Trim() + " " + ConfigurationParameters.EnvironmentParameter("Version").Trim();
        }

        private void RESTOREPREVIOUS_Click(object sender, EventArgs e)
        {
            // The form is only hidden, not closed, so it stays alive behind the previous step;
            // closing it would fire Restore_FormClosed and shut the whole application.
            this.Hide();

            RESTOREDATAFILE FormOpen = new RESTOREDATAFILE(this.WorkspacePathSelected, this.BackupFileName);
            FormOpen.Show();
        }

        private void EXECUTERESTORE_Click(object sender, EventArgs e)
        {
            //Read Broker.ini
            try
            {
                // A failure to read Broker.ini is logged and ends the click before any connection
                // is attempted, and the Restore button stays enabled.
                RestoreOperations.ReadBrokerIni(ref BrokerIniContent);
            }
            catch (Exception ex)
            {
                this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error " + ex.Message + Environment.NewLine + "===============================================================================";
                return;
            }

            // An empty result means Broker.ini has no usable entry for this workspace, which
            // routes to the error branch at the end of this handler.
            ConnectionText = RestoreOperations.GetConnectionText(BrokerIniContent, WorkSpaceName);
            // From here on the button stays disabled; no code in this form enables it again, so
            // one restore attempt is allowed per form instance.
            EXECUTERESTORE.Enabled = false;

            if (ConnectionText != string.Empty)
            {
                // Connect to WorkSpace
                SqlConnection SourceConnection = new SqlConnection(ConnectionText);

                // This connection is used only for the login check and stays open until the
                // confirmation branch closes it; RestoreFromFile opens a separate one of its own.
                this.RestoreDatabase.OpenDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
                if (this.Result != 0)
                {
                    // Retry with the Workspace.udl connection
                    this.TXTLOG.Text = "Workspace to restore = " + this.WorkSpaceName + Environment.NewLine
                                     + "DBMS info: Name = " + this.FieldValue + Environment.NewLine
                                     + "===============================================================================" + Environment.NewLine
                                     + "Connection to DB with Broker.ini configuration failed. Retrying with Workspace.udl configuration. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine
                                     + "===============================================================================" + Environment.NewLine;
                    // Refresh forces a repaint because all of this runs on the UI thread and the
                    // message loop is not pumped until the handler returns.
                    this.Refresh();

                    // The fallback builds a second connection string from the same Broker.ini
                    // content and is used only when the first open fails.
                    ConnectionText = RestoreOperations.ReadSpecificConnectionAttributes(BrokerIniContent, WorkSpaceName);
                    if (ConnectionText != string.Empty)
                    {
                        SourceConnection.ConnectionString = ConnectionText;

                        this.RestoreDatabase.OpenDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
                    }
                    else
                    {
                        // Forcing Result to 1 here marks the connection as failed, but the handler
                        // still goes on to the login check below.
                        this.Result = 1;
                        this.ErrorMessage = "Connection to DB with Broker.ini and Workspace.udl configuration failed.";
                    }
                }

                string SQLString = string.Empty;
                DialogResult Confirmation = DialogResult.Yes;

                SQLString = this.RestoreSentences.CheckActiveLogIns(BrokerIniContent, WorkSpaceName);
                try
                {
                    // Any exception from the count query is swallowed, so an unusable connection
                    // leaves FieldValue at its previous content instead of aborting.
                    this.RestoreDatabase.GetOneValue(ref SourceConnection, SQLString, ref this.FieldValue, ref this.ErrorMessage, ref this.Result);
                }
                catch { }

                // A blank count is treated as zero sessions, so Convert.ToInt32 gets a number.
                if (string.IsNullOrEmpty(FieldValue.Trim()))
                {
                    FieldValue = "0";
                }
                // Only more than one session triggers the warning: a count of 1 passes straight to
                // the overwrite confirmation, while 2 or more asks first.
                if (Convert.ToInt32(this.FieldValue) > 1)
                {
                    // Message decision Yes No
                    Confirmation = MessageBox.Show("You have " + this.FieldValue + " connections to current workspace, " +
                                                   "disconnect them to restore. Do you want to continue?",
                                                   ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(),
                                                   MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                }
                // Confirmation starts as Yes, so when no warning was shown the flow goes straight
                // on to the second, mandatory confirmation.
                if (Confirmation == DialogResult.Yes)
                {
                    // Message decision Yes No
                    DialogResult ConfirmationRestore = MessageBox.Show("Any data in the specified workspace will be overwritten." + Environment.NewLine + Environment.NewLine +
                                                                       "You should ensure that no users are currently logged on to" + Environment.NewLine +
                                                                       "the specified workspace",
                                                                       ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    try
                    {
                        // If YES then continue
                        if (ConfirmationRestore == DialogResult.Yes)
                        {
                            // Any exception escaping RestoreFromFile is appended to the log, and
                            // the finally block then closes this handler's connection.
                            this.RestoreFromFile();
                        }
                    }
                    catch(Exception ex)
                    {
                        this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error " + ex.Message + Environment.NewLine + "===============================================================================";
                    }
                    finally
                    {
                        // Runs whether the user confirmed the overwrite or declined the second
                        // prompt, so the login-check connection is always released on this path.
                        this.RestoreDatabase.CloseDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
                        SourceConnection.Dispose();
                    }
                }
                else
                {
                    // Declining the session warning closes the connection before the cancellation
                    // message is shown.
                    this.RestoreDatabase.CloseDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
                    SourceConnection.Dispose();
                    MessageBox.Show("Restore was cancelled by user.",
                                    ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // Reached when neither Broker.ini lookup produced a connection string; nothing is
                // opened and the message is only logged.
                this.ErrorMessage = "Missing information to connect to Workspace database for writting restore information";
                this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error " + this.ErrorMessage + Environment.NewLine + "===============================================================================";
            }
        }

        /// <summary>
        /// Builds a processor affinity mask that selects only the highest-numbered core when there
        /// are more than two, e.g. 8 cores gives binary "10000000", which is 128, meaning core 7
        /// alone.
        /// </summary>
        public long SelectCores()
        {
            long BinString = 1;
            int NumberOfCores = Environment.ProcessorCount;
            
            // With one or two cores the mask stays 1, which selects core 0 only.
            if( NumberOfCores > 2)
            {
                //2^(NumberOfCores - 1)
                BinString = Convert.ToInt64("1" + new String('0', NumberOfCores - 1), 2);
                
            }
            return BinString;
        }

		/// <summary>
		/// Performs the actual restore: it reconnects, unzips the backup and reloads five tables in
		/// a fixed order, then cleans up the temporary folder on every path through its try/finally
		/// or else branch.
		/// </summary>
		private void RestoreFromFile()
		{
			string InsertionSQL = string.Empty;
			string DeleteSQL = string.Empty;
            string InputDir = string.Empty;
            string TemporaryRestoreDir = ConfigurationParameters.EnvironmentParameter("TemporaryRestorePath").Trim();
            string TemporaryLibrary = ConfigurationParameters.EnvironmentParameter("TemporaryRestoreLibraries").Trim();
            string WorkSpaceLibrary = ConfigurationParameters.EnvironmentParameter("WorkSpaceLibraries").Trim();
            string WorkSpaceToRestore = WorkSpaceLibrary + "\\" + this.WorkSpaceName;
            string OriginalPath = WorkSpaceLibrary + ConfigurationParameters.EnvironmentParameter("OriginalCfg").Trim();
            string ToBeRestoredPath = WorkSpaceLibrary + "\\" + this.WorkSpaceName + ".cfg";
            string TableLibrarySets = ConfigurationParameters.EnvironmentParameter("LibrarySets").Trim();
            string TableClassStore = ConfigurationParameters.EnvironmentParameter("ClassStore").Trim();
            string TableTemplates = ConfigurationParameters.EnvironmentParameter("Templates").Trim();
            string TableKnowledgeBases = ConfigurationParameters.EnvironmentParameter("KBS").Trim();
            string TableEnumerationMappings = ConfigurationParameters.EnvironmentParameter("EnumerationMappings").Trim();
            string TableDescriptiveText = ConfigurationParameters.EnvironmentParameter("DescriptiveText").Trim();
            string TablePackages = ConfigurationParameters.EnvironmentParameter("Packages").Trim();
            string TableStockpileView = ConfigurationParameters.EnvironmentParameter("StockpileViewTabs").Trim();
            string TableBridge = ConfigurationParameters.EnvironmentParameter("Bridge").Trim();
            string TableSymbols = ConfigurationParameters.EnvironmentParameter("Symbols").Trim();
            string TableDataSheet = ConfigurationParameters.EnvironmentParameter("Datasheets").Trim();
			
			ManageFiles Controller = new ManageFiles();

            //Read Broker.ini
            RestoreOperations.ReadBrokerIni(ref BrokerIniContent);
            // Broker.ini is read again here outside any try block, so a read failure throws
            // straight to the caller's catch in EXECUTERESTORE_Click.
            ConnectionText = RestoreOperations.GetConnectionText(BrokerIniContent, WorkSpaceName);

            // Connect to WorkSpace
            SqlConnection SourceConnection = new SqlConnection(ConnectionText);
            
            // The same two-step connection attempt as in the click handler, repeated because this
            // method owns a separate connection.
            this.RestoreDatabase.OpenDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
            if (this.Result != 0)
            {
                // Retry with the Workspace.udl connection
                this.TXTLOG.Text = "Workspace to restore = " + this.WorkSpaceName + Environment.NewLine
                                 + "DBMS info: Name = " + this.FieldValue + Environment.NewLine
                                 + "===============================================================================" + Environment.NewLine
                                 + "Connection to DB with Broker.ini configuration failed. Retrying with Workspace.udl configuration. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine
                                 + "===============================================================================" + Environment.NewLine;
                this.Refresh();

                ConnectionText = RestoreOperations.ReadSpecificConnectionAttributes(BrokerIniContent, WorkSpaceName);
                if (ConnectionText != string.Empty)
                {
                    SourceConnection.ConnectionString = ConnectionText;

                    this.RestoreDatabase.OpenDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
                }
                else
                {
                    this.Result = 1;
                    this.ErrorMessage = "Connection to DB with Broker.ini and Workspace.udl configuration failed.";
                }
            }

			// Restore
			if (this.Result == 0)
			{
                // Everything from the version query to the last table load sits in one try, so the
                // finally below always closes the connection and deletes the temporary folder.
                try
                {
                    string SQLString = string.Empty;

                    SQLString = this.RestoreSentences.SelectSQLServerVersion();
                    this.RestoreDatabase.GetOneValue(ref SourceConnection, SQLString, ref this.FieldValue, ref this.ErrorMessage, ref this.Result);
                    // Keeps the version text up to and including the first ")", e.g. "Name (X)
                    // rest" becomes "Name (X)"; when there is no ")" IndexOf returns -1 and the
                    // result is an empty string.
                    this.FieldValue = this.FieldValue.Substring(0, this.FieldValue.IndexOf(")", 0) + 1);

					this.TXTLOG.Text = "Filename = " + System.IO.Path.GetFileNameWithoutExtension(this.BackupFileName) + Environment.NewLine
									 + "DBMS info: Name = " + this.FieldValue + Environment.NewLine
									 + "Restore on workspace  = " + this.WorkSpaceName + Environment.NewLine
                                     + "================================================================================" + Environment.NewLine
							         + "Starting Restore of workspace. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"); 
					// Repaints the log before the long unzip and load steps block the UI thread.
					this.Refresh();

                    // Deleting and recreating the folder gives ZipFile.ExtractToDirectory an empty
                    // target, because that method throws when an entry's file already exists.
                    Controller.DeleteDirectory(TemporaryRestoreDir);
                    Controller.CreateDirectory(TemporaryRestoreDir);

                    //Unzip in temporary folder
                    progressBar1.Visible = true;
                    this.progressBar1.Value = 10;

                    long OriginalAffinity = 1;
                    Process myProc = Process.GetCurrentProcess();
                    OriginalAffinity = (long)myProc.ProcessorAffinity;
                    // The original affinity is saved first and the process is pinned to the mask
                    // from SelectCores for the extract and load steps; the original is set back
                    // only after the attributes table has loaded.
                    myProc.ProcessorAffinity = (IntPtr)SelectCores();

                    // Extracts every backup table file and every blob binary into the temporary
                    // folder; RestoreToDatabaseByte later reads the binaries from the
                    // TemporaryRestorePath setting, which is this same folder.
                    ZipFile.ExtractToDirectory(BackupFileName, TemporaryRestoreDir);
                    this.progressBar1.Value = 20;

					// At this point Result still holds the outcome of the version query, because
					// the directory and unzip steps do not set it.
					if (this.Result == 0)
					{
                        // Each table follows the same pattern: delete all rows, then reload from
                        // "<table setting><extension>" only if that delete succeeded and the file
                        // exists, so a table with no backup file stays empty.
                        DeleteSQL = RestoreSentences.DeleteABEDisplayNameToOid();
                        this.RestoreDatabase.ExecuteInstruction(ref SourceConnection, DeleteSQL, ref this.ErrorMessage, ref this.Result);
                        
                        if (this.Result == 0 && (Controller.FileExist(TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))) 
                        {
                            // The indicator letter selects both the SQLSentences builder and the
                            // batch settings used in RestoreToDatabase.
                            this.RestoreToDatabase(ref SourceConnection, TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "D");
                        }
                        this.progressBar1.Value = 30;

                        DeleteSQL = RestoreSentences.DeleteABEOidToClassNames();
                        this.RestoreDatabase.ExecuteInstruction(ref SourceConnection, DeleteSQL, ref this.ErrorMessage, ref this.Result);
                        
                        if (this.Result == 0 && (Controller.FileExist(TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))) 
                        {
                            this.RestoreToDatabase(ref SourceConnection, TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "N");
                        }
                        this.progressBar1.Value = 40;

						DeleteSQL = RestoreSentences.DeleteABEDatumOverflow();
						this.RestoreDatabase.ExecuteInstruction(ref SourceConnection, DeleteSQL, ref this.ErrorMessage, ref this.Result);
						
						if (this.Result == 0 && (Controller.FileExist(TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim())))
						{
                            this.RestoreToDatabase(ref SourceConnection, TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "O");
						}
                        this.progressBar1.Value = 50;

						DeleteSQL = RestoreSentences.DeleteABEDatumBlob();
						this.RestoreDatabase.ExecuteInstruction(ref SourceConnection, DeleteSQL, ref this.ErrorMessage, ref this.Result);
						
						if (this.Result == 0 && (Controller.FileExist(TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim())))
						{
							// Blob rows are loaded one parameterised insert at a time instead of
							// as text batches, because the data comes from separate binary files.
							this.RestoreToDatabaseByte(ref SourceConnection, TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences);
						}
                        this.progressBar1.Value = 60;

						DeleteSQL = RestoreSentences.DeleteABEAttributes();
						this.RestoreDatabase.ExecuteInstruction(ref SourceConnection, DeleteSQL, ref this.ErrorMessage, ref this.Result);
						
						if (this.Result == 0 && (Controller.FileExist(TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim())))
						{
                            this.RestoreToDatabase(ref SourceConnection, TemporaryRestoreDir + "\\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "A");
						}
                       
                        //Revert to original number of cores
                        myProc.ProcessorAffinity = (IntPtr)OriginalAffinity;

                        // This success line is written whenever the branch finishes, because each
                        // later step looks only at the delete directly before it and a skipped
                        // load does not stop the sequence.
                        this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "The Workspace Restore has successfully completed " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine + "================================================================================";
                        this.Refresh();
                        this.progressBar1.Value = 100;
                        // The sleeps block the UI thread so the full progress bar stays visible
                        // for a moment before it is hidden.
                        Thread.Sleep(1000);
                        progressBar1.Visible = false;
                        Thread.Sleep(1000);

                        MessageBox.Show("Please close JalbeRa tool before opening the restored Workspace",
                                        ConfigurationParameters.EnvironmentParameter("HeaderQuestionRestore").Trim(),
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);

                        progressBar1.Visible = false;
                    }
					else
					{
                        this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error " + this.ErrorMessage + Environment.NewLine + "================================================================================";
                        this.progressBar1.Visible = false;
                        this.Result = 1;
					}
				}
				catch(Exception ex)
				{
					// Logs the exception and hides the progress bar; the finally below still
					// closes the connection and removes the extracted files.
					this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "The Workspace Restore fail. " + Environment.NewLine  + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine + "Error " + ex.Message + Environment.NewLine + "================================================================================";
                    this.progressBar1.Visible = false;
				}
				finally
				{
                    // Closing and disposing the connection here also releases the server session
                    // used by the batch loads.
                    this.RestoreDatabase.CloseDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
					SourceConnection.Dispose();

                    Controller.DeleteDirectory(TemporaryRestoreDir);
					Controller.Dispose();
				}
			}
			else
			{
                // Reached when neither connection string could be opened; it logs the error and
                // performs the same cleanup as the finally block.
                this.TXTLOG.Text = this.TXTLOG.Text + Environment.NewLine + "Error: " + this.ErrorMessage + Environment.NewLine + "===============================================================================";
                this.progressBar1.Visible = false;
                this.RestoreDatabase.CloseDBConnection(ref SourceConnection, ref this.ErrorMessage, ref this.Result);
				SourceConnection.Dispose();
                Controller.DeleteDirectory(TemporaryRestoreDir);
				Controller.Dispose();
			}
		}

		/// <summary>
		/// Streams a backup text file line by line, turns each line into SQL through an
		/// SQLSentences method found by reflection, and sends the SQL in batches inside
		/// transactions that are committed periodically.
		/// </summary>
		private void RestoreToDatabase(ref SqlConnection SQLConnection, string fileInputPath, SQLSentences pRestoreSentences, string pIndicator)
		{
            int LoopCounter = 0;
            string ReadLine = string.Empty;
            string QueryString = string.Empty;
            string CompleteSQL = string.Empty;
            // The default batch settings apply to indicator "A"; "O" and "D"/"N" replace them
            // below with their own configured values.
            int InsertionLines = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("InsertionLines"));
            int TransactionLines = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionLines"));
            int TransactionWait = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionWait"));

            // The connection holds this local transaction, so every command on the connection must
            // carry it until it is committed.
            SqlTransaction transaction = SQLConnection.BeginTransaction();
            SqlCommand Command = SQLConnection.CreateCommand();
            Command.Transaction = transaction;

            string sqlType = string.Empty;
            // Only A, D, N and O map to a builder method name; any other indicator leaves sqlType
            // empty and no builder is found.
            switch (pIndicator.ToUpper())
			{
                case "A":
                        sqlType = "BulkInsertAttributes";
				break;
				case "D":
                        sqlType = "BulkInsertDisplayNameToOid";
				break;
				case "N":
                        sqlType = "BulkInsertOidToClassNames";
				break;
                case "O":
                        sqlType = "BulkInsertOverflow";
                break;
			}
            
			if(pIndicator.ToUpper() == "O")
			{
                InsertionLines = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("InsertionLinesLongText"));
                TransactionLines = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionLinesLongText"));
                TransactionWait = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionWaitLongText"));
			}
			
			if(pIndicator.ToUpper() == "D" || pIndicator.ToUpper() == "N")
			{
                InsertionLines = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("InsertionLinesSimple"));
				TransactionLines = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionLinesSimple"));
				TransactionWait = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionWaitSimple"));
			}

            try
            {
                using (StreamReader sr = new StreamReader(fileInputPath))
                {
                    // The builder method is looked up by name for each line and called with that
                    // single line, so its output is the SQL for one row.
                    while ((ReadLine = sr.ReadLine()) != null)
                    {
                        Type t = typeof(SQLSentences);
                        MethodInfo mi = t.GetMethod(sqlType);

                        QueryString = Convert.ToString(mi.Invoke(pRestoreSentences, new object[] { ReadLine }));
                        // The builder returns the marker "ErrorTransaction" for a line it cannot
                        // convert, and the load stops with a corrupted-file error.
                        if (QueryString.Trim() == "ErrorTransaction")
                        {
                            throw new System.Exception("The abebkp file is corrupted.");                            
                        }
                        CompleteSQL = CompleteSQL + QueryString;
                        LoopCounter = LoopCounter + 1;

                        //Insertion Lines per batch
                        if (LoopCounter % InsertionLines == 0)
                        {
                            Command.CommandText = CompleteSQL;
                            Command.CommandTimeout = TransactionWait;
                            Command.ExecuteNonQuery();
                            CompleteSQL = string.Empty;
                            QueryString = string.Empty;
                        }

                        //Transactions per grouped insertion lines
                        if (LoopCounter == TransactionLines)
                        {
                            // The batch text is not cleared here, so when TransactionLines is not
                            // a multiple of InsertionLines the pending statements are sent under
                            // the new transaction.
                            LoopCounter = 0;
                            transaction.Commit();
                            transaction = SQLConnection.BeginTransaction();
                            Command = SQLConnection.CreateCommand();
                            Command.Transaction = transaction;
                        }
                    }
                }
                // Sends whatever is left after the last full batch and commits; when nothing is
                // left, the open transaction is committed empty.
                if (CompleteSQL.Trim().Length > 0)
                {
                    Command.CommandText = CompleteSQL;
                    Command.CommandTimeout = TransactionWait;
                    Command.ExecuteNonQuery();
                    transaction.Commit();
                }
                else if (QueryString.Trim().Length > 0)
                {
                    Command.CommandText = QueryString;
                    Command.CommandTimeout = TransactionWait;
                    Command.ExecuteNonQuery();
                    transaction.Commit();
                }
                else
                {
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // The original error is wrapped with a prefix and rethrown so RestoreFromFile's
                // catch logs it.
                throw new System.Exception("Restoring on Database " + ex.Message);
            }
            finally
            {
                // Disposing a transaction that was never committed rolls it back, so after a
                // failure only the chunks already committed stay in the table.
                transaction.Dispose();
            }
		}

		/// <summary>
		/// Reads a list file of blob id and in-use flag pairs, loads each matching binary file and
		/// inserts it with one parameterised command per row, with no explicit transaction.
		/// </summary>
		private void RestoreToDatabaseByte(ref SqlConnection SQLConnection, string fileInputPath, SQLSentences pRestoreSentences)
		{

			byte[] Datum = null;
			
            string FieldName1 = "@BlobID";
			string FieldName2 = "@InUse";
			string FieldName3 = "@Datum";
			string ReadLine = string.Empty;
			string SQLSentence = string.Empty;
			string BinaryName = string.Empty;
			string BulkInsertSentenceBlob = string.Empty;
            string BinaryFileExtension = ConfigurationParameters.EnvironmentParameter("BinaryFileExtension");
            string TemporaryRestorePath = ConfigurationParameters.EnvironmentParameter("TemporaryRestorePath");
			// The separator setting is a character code: it is parsed as a number and cast to
			// char, so the configuration holds digits, not the character itself.
			string BinaryASCIIFieldSeparator = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("ASCIIFieldSeparatorBlob")));

			BulkInsertSentenceBlob = pRestoreSentences.BulkInsertBlobData();

            try
            {
                using (StreamReader sr = new StreamReader(fileInputPath))
                {
                    while ((ReadLine = sr.ReadLine()) != null)
                    {
                        // Each line must have at least two fields: words[0] is the blob id and
                        // words[1] the in-use flag, both parsed with Convert below.
                        string[] words = ReadLine.Split(Convert.ToChar(BinaryASCIIFieldSeparator.Trim()));

                        // The file name is rebuilt from both fields, e.g. id 12 and flag 1 give
                        // "Binary12_1" followed by the configured extension.
                        BinaryName = "Binary" + words[0].Trim() + "_" + words[1].Trim() + BinaryFileExtension;
                        ReadBinaryFile(TemporaryRestorePath + "\\" + BinaryName, ref Datum);

                        // The command runs without a Transaction, which works only because the
                        // earlier RestoreToDatabase calls leave no transaction open on this
                        // connection.
                        SqlCommand Command = new SqlCommand(BulkInsertSentenceBlob, SQLConnection);
                        Command.CommandType = CommandType.Text;
                        Command.Parameters.Add(FieldName1, System.Data.SqlDbType.Int, FieldName1.Length).Value = Convert.ToInt32(words[0]);
                        Command.Parameters.Add(FieldName2, System.Data.SqlDbType.Bit, FieldName2.Length).Value = Convert.ToInt16(words[1]);
                        Command.Parameters.Add(FieldName3, System.Data.SqlDbType.VarBinary, Datum.Length).Value = Datum;
                        Command.ExecuteNonQuery();
                        Command.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new System.Exception("Error on RestoreToDatabaseByte " + ex);
            }
		}

		/// <summary>
		/// Loads a whole file into a newly allocated buffer that replaces the caller's reference;
		/// any I/O error is rethrown wrapped with a prefix.
		/// </summary>
		public void ReadBinaryFile(string pFullBinaryPath, ref byte[] Buffer)
		{
            try
            {
                using (FileStream fileStream = System.IO.File.Open(pFullBinaryPath, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized to the file length, and the length is cast to int for
                    // the read, which limits it to int.MaxValue bytes.
                    Buffer = new byte[fileStream.Length];

                    fileStream.Read(Buffer, 0, (int)fileStream.Length);
                }
            }
            catch (Exception ex)
            {
                throw new System.Exception("Error reading binary file " + ex);
            }
		}

		private void CLEARTRACE_Click(object sender, EventArgs e)
		{
			this.TXTLOG.Text = string.Empty;
			this.Refresh();
		}

		private void COPYTRACE_Click(object sender, EventArgs e)
		{
            // Clipboard.SetText rejects null or empty text, so an empty log clears the clipboard
            // instead.
            if (this.TXTLOG.Text != null && this.TXTLOG.Text != "")
            {
                System.Windows.Forms.Clipboard.SetText(this.TXTLOG.Text);
            }
            else
            {
                System.Windows.Forms.Clipboard.Clear();
            }
		}

		private void Restore_FormClosed(object sender, FormClosedEventArgs e)
		{
            try
            {
                // ToList takes a copy because closing a form removes it from Application.OpenForms
                // while the loop runs.
                foreach (Form Frm in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {

                    // Forms are matched by Name, so every form other than this one, including
                    // hidden earlier steps, is closed.
                    if (!Frm.Name.Equals(this.Name))
                    {
                        Frm.Close();
                    }
                }
            }
            catch { }
            finally
            {
                // Closing this form always ends the application, whichever way the exit is
                // reached.
                if (System.Windows.Forms.Application.MessageLoop)
                {
                    // WinForms app
                    System.Windows.Forms.Application.ExitThread();
                }
                else
                {
                    // Console app
                    System.Windows.Forms.Application.Exit();
                }
            }
            
		}

		private void RESTOREEXIT_Click(object sender, EventArgs e)
		{
            try
            {
                // Application.Exit closes every open form, which also raises Restore_FormClosed on
                // this one.
                System.Windows.Forms.Application.Exit();
            }
            catch { }
		}

        private void Restore_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            this.loadHelp();
        }

        private void helpbutton_Click(object sender, EventArgs e)
        {
            this.loadHelp();
        }

        private void loadHelp()
        {
            string pathCHM = @"Help\backupandrestore.chm";
            try
            {
                pathCHM = @"..\" + pathCHM;
                // The help path is resolved against the current working directory, so it points to
                // a Help folder one level above it.
                pathCHM = Path.GetFullPath(pathCHM);

                if (File.Exists(pathCHM))
                {
                    System.Windows.Forms.Help.ShowHelp(this, pathCHM);
                }
                else
                {
                    MessageBox.Show("The help is not available", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Load help error " + ex.Message, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        #region Código generado por el Diseñador de Windows Forms
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true for an explicit Dispose call; only then are the designer
			// components released.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base Form disposal releases the child controls and the window handle.
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Restore));
            this.RESTOREPREVIOUS = new System.Windows.Forms.Button();
            this.RESTORECANCEL = new System.Windows.Forms.Button();
            this.EXECUTERESTORE = new System.Windows.Forms.Button();
            this.TXTLOG = new System.Windows.Forms.TextBox();
            this.CLEARTRACE = new System.Windows.Forms.Button();
            this.COPYTRACE = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.helpbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RESTOREPREVIOUS
            // 
            this.RESTOREPREVIOUS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREPREVIOUS.Location = new System.Drawing.Point(193, 210);
            this.RESTOREPREVIOUS.Name = "RESTOREPREVIOUS";
            this.RESTOREPREVIOUS.Size = new System.Drawing.Size(75, 23);
            this.RESTOREPREVIOUS.TabIndex = 18;
            this.RESTOREPREVIOUS.Text = "< Previous";
            this.RESTOREPREVIOUS.UseVisualStyleBackColor = true;
            this.RESTOREPREVIOUS.Click += new System.EventHandler(this.RESTOREPREVIOUS_Click);
            // 
            // RESTORECANCEL
            // 
            this.RESTORECANCEL.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTORECANCEL.Location = new System.Drawing.Point(359, 210);
            this.RESTORECANCEL.Name = "RESTORECANCEL";
            this.RESTORECANCEL.Size = new System.Drawing.Size(75, 23);
            this.RESTORECANCEL.TabIndex = 17;
            this.RESTORECANCEL.Text = "Exit";
            this.RESTORECANCEL.UseVisualStyleBackColor = true;
            this.RESTORECANCEL.Click += new System.EventHandler(this.RESTOREEXIT_Click);
            // 
            // EXECUTERESTORE
            // 
            this.EXECUTERESTORE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EXECUTERESTORE.Location = new System.Drawing.Point(274, 210);
            this.EXECUTERESTORE.Name = "EXECUTERESTORE";
            this.EXECUTERESTORE.Size = new System.Drawing.Size(80, 23);
            this.EXECUTERESTORE.TabIndex = 16;
            this.EXECUTERESTORE.Text = "Restore";
            this.EXECUTERESTORE.UseVisualStyleBackColor = true;
            this.EXECUTERESTORE.Click += new System.EventHandler(this.EXECUTERESTORE_Click);
            // 
            // TXTLOG
            // 
            this.TXTLOG.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TXTLOG.Location = new System.Drawing.Point(12, 40);
            this.TXTLOG.Multiline = true;
            this.TXTLOG.Name = "TXTLOG";
            this.TXTLOG.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.TXTLOG.Size = new System.Drawing.Size(425, 135);
            this.TXTLOG.TabIndex = 19;
            // 
            // CLEARTRACE
            // 
            this.CLEARTRACE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CLEARTRACE.Location = new System.Drawing.Point(12, 12);
            this.CLEARTRACE.Name = "CLEARTRACE";
            this.CLEARTRACE.Size = new System.Drawing.Size(80, 23);
            this.CLEARTRACE.TabIndex = 20;
            this.CLEARTRACE.Text = "Clear Log";
            this.CLEARTRACE.UseVisualStyleBackColor = true;
            this.CLEARTRACE.Click += new System.EventHandler(this.CLEARTRACE_Click);
            // 
            // COPYTRACE
            // 
            this.COPYTRACE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.COPYTRACE.Location = new System.Drawing.Point(98, 12);
            this.COPYTRACE.Name = "COPYTRACE";
            this.COPYTRACE.Size = new System.Drawing.Size(80, 23);
            this.COPYTRACE.TabIndex = 21;
            this.COPYTRACE.Text = "Copy Log";
            this.COPYTRACE.UseVisualStyleBackColor = true;
            this.COPYTRACE.Click += new System.EventHandler(this.COPYTRACE_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 180);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(425, 20);
            this.progressBar1.TabIndex = 22;
            this.progressBar1.Visible = false;
            // 
            // helpbutton
            // 
            this.helpbutton.BackColor = System.Drawing.Color.Transparent;
            this.helpbutton.FlatAppearance.BorderSize = 0;
            this.helpbutton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.helpbutton.Image = global::JalbeRa.Properties.Resources.HelpIcon;
            this.helpbutton.Location = new System.Drawing.Point(415, 0);
            this.helpbutton.Name = "helpbutton";
            this.helpbutton.Size = new System.Drawing.Size(35, 25);
            this.helpbutton.TabIndex = 23;
            this.helpbutton.UseVisualStyleBackColor = false;
            this.helpbutton.Click += new System.EventHandler(this.helpbutton_Click);
            // 
            // Restore
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(444, 241);
            this.Controls.Add(this.helpbutton);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.COPYTRACE);
            this.Controls.Add(this.CLEARTRACE);
            this.Controls.Add(this.TXTLOG);
            this.Controls.Add(this.RESTOREPREVIOUS);
            this.Controls.Add(this.RESTORECANCEL);
            this.Controls.Add(this.EXECUTERESTORE);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Restore";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup & Restore Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Restore_FormClosed);
            this.Load += new System.EventHandler(this.Restore_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Restore_HelpRequested);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
