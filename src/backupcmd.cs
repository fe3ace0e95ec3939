/*
 * Runs a command-line backup of one workspace, or of every active workspace with /all, into a
 * compressed archive. The constructor does all the work: it parses the arguments, asks the user
 * before replacing a file or creating a folder, loads the Broker.ini content, and then calls
 * makeBackup or makeallBackup. makeBackup connects to the database and writes five query results
 * into a temporary folder. It zips that folder into finalPath and then deletes the temporary
 * folder. makeallBackup reuses makeBackup by setting the shared fields workspacetoBackup and
 * finalPath before each call, and errors pass from step to step through the errornumber and
 * errorBuilder values handed by ref.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Linq;
using JalbeRa.Structures;
using JalbeRa.AppCode;

namespace JalbeRa
{
    /// <summary>
    /// Each instance runs one command from start to end inside its constructor, so the fields below
    /// hold per-run state that every method reads and writes.
    /// </summary>
    class backupCmd
    {

        #region Attributes
        /// <summary>
        /// Contains the file path but doesn't contain the backup name
        /// </summary>
        private string finalPath;
        /// <summary>
        /// Read-only from outside. makeallBackup changes the field behind it once per workspace, so
        /// its value depends on which backup is running.
        /// </summary>
        public string WorkspacetoBackup
        {
            get { return workspacetoBackup; }
        }
        /// <summary>
        /// Holds either a folder or a full archive file name; in single mode makeBackup turns a
        /// folder into a file name by appending the workspace name and the backup extension.
        /// </summary>
        public string FinalPath
        {
            get { return finalPath; }
            set { finalPath = value; }
        }
        #endregion

        /// <summary>
        /// Contains the workspace name to backup
        /// </summary>
        private string workspacetoBackup = string.Empty;

        /// <summary>
        /// Represents all text that contains the Broker.ini file
        /// </summary>
        private List<BrokerContent> BrokerIniContent = new List<BrokerContent>();

        /// <summary>
        /// Read and control the JalbeRa.config parameters
        /// </summary>
        private ApplicationParameters ConfigurationParameters = new ApplicationParameters();

        /// <summary>
        /// Used to read and control all the Path used in the Appliction
        /// </summary>
        private ManageFiles ControlDirectories = new ManageFiles();

        /// <summary>
        /// Used to control all the action it's made in a Archestra Backup
        /// </summary>
        private ControlBackup controlBackup = new ControlBackup();

        /// <summary>
        /// Used to extract the Workspace name from the path and the actives Workspaces.
        /// </summary>
        private WorkspaceEnvironment ws = new WorkspaceEnvironment();

        /// <summary>
        /// Used to all the action about the Archestra DB
        /// </summary>
        private DataBase BackupDatabase = new DataBase();

        /// <summary>
        /// Contains all the querys used to get others information
        /// </summary>
        private SQLSentences BackupSentences = new SQLSentences();

        /// <summary>
        /// The constructor also runs the backup, and it ends the process with exit code 0 on help,
        /// user cancellation and setup errors, so later statements never run in those cases.
        /// </summary>
        public backupCmd(string[] args)
        {

            #region Control parameters
            // args[0] is the command verb ("backup"), so the help switch is looked for in args[1].
            // The verb alone shows the help too.
            if (args.Count() < 2 || args[1] == "/?")
            {
                helpBackup();
                Environment.Exit(0);
            }

            // After the help check exactly three arguments are required (verb, workspace, path);
            // for example, four arguments also print the help and exit with code 0.
            if (args.Count() != 3)
            {
                helpBackup();
                Environment.Exit(0);
            }

            //Control if JalbeRa received the name and path parameter in the correct order. 
            if (args[1].Contains(@"\") || args[1].Contains(ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim()))
            {
                // The first argument looks like a path because it has a backslash or the backup
                // extension, so the order is swapped; "backup C:\bk WS1" gives workspace WS1 and
                // path C:\bk.
                workspacetoBackup = args[2];
                finalPath = args[1];
            }
            else
            {
                // Otherwise the name comes first; with "backup /all C:\bk" the workspace field
                // holds "/all" until makeallBackup replaces it for each listed workspace.
                workspacetoBackup = args[1];
                finalPath = args[2];
            }

            // A path ending in the configured backup extension is treated as the archive file
            // itself; any other path is treated as the destination folder.
            if (finalPath.EndsWith(ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim()))
            {
                FileInfo archFile = new FileInfo(finalPath.Trim());
                // Any key other than n or N continues; the existing archive is deleted later, just
                // before the new zip is created.
                if (archFile.Exists)
                {
                    Console.WriteLine("The file " + finalPath + " already exists.");
                    Console.Write("Do you want to replace it? y/n ");
                    char confirmation = Console.ReadKey().KeyChar;
                    if (confirmation == 'n' || confirmation == 'N')
                    {
                        Console.WriteLine("Choose the correct file and try again");
                        Environment.Exit(0);
                    }
                    Console.WriteLine(" ");
                }
                else
                {
                    // Only the parent folder of a new archive file is checked, since the file
                    // itself is created by the zip step.
                    if (!new DirectoryInfo(archFile.DirectoryName).Exists)
                    {
                        Console.WriteLine("The directory doesn't exist.");
                        Console.Write("Do you want to create it? y/n ");
                        char confirmation = Console.ReadKey().KeyChar;
                        if (confirmation == 'n' || confirmation == 'N')
                        {
                            Console.WriteLine("Choose the correct file and try again");
                            Environment.Exit(0);
                        }
                        else
                        {
                            try
                            {
                                Console.WriteLine("Do you want to create it? y/n ");
                                Directory.CreateDirectory(archFile.DirectoryName);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error trying to create the directory " + ex.Message);
                                Environment.Exit(0);
                            }
                        }
                    }
                }
            }
            else
            {
                // One trailing backslash is removed, so "C:\bk\" becomes "C:\bk"; makeBackup then
                // appends "\" plus the workspace name and extension.
                if (finalPath.EndsWith("\\") || finalPath.EndsWith(@"\"))
                {
                    finalPath = finalPath.Substring(0, finalPath.Length - 1);
                }
                try
                {

                    // The DirectoryInfo constructor can throw on a malformed path; the outer catch
                    // reports that and exits.
                    if (!new DirectoryInfo(finalPath).Exists)
                    {
                        Console.WriteLine("The path " + finalPath + " doesn't exist");
                        Console.Write("Do you want to create it? y/n ");
                        char confirmation = Console.ReadKey().KeyChar;
                        if (confirmation == 'n' || confirmation == 'N')
                        {
                            Environment.Exit(0);
                        }
                        else
                        {
                            Console.WriteLine(" ");

                            try
                            {
                                Directory.CreateDirectory(finalPath);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error trying to create the directory " + ex.Message);
                                Environment.Exit(0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error to read the directory " + ex.Message);
                    Environment.Exit(0);
                }
            }

            try
            {
                // The Broker.ini content must be loaded here, before any backup, because
                // makeBackup looks up the connection text in BrokerIniContent; ws is passed in as
                // well and later supplies WorkspaceFolder for the workspace list.
                controlBackup.ReadBrokerIni(ref BrokerIniContent);
                controlBackup.workSpacePathsString(BrokerIniContent, ws);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error trying to open the Broker.ini file: " + ex.Message);
                Environment.Exit(0);
            }

            #endregion

            // /all is matched without regard to case in either position, which the argument swap
            // above allows.
            if (args[1].ToUpper() == "/ALL" || args[2].ToUpper() == "/ALL")
            {
                makeallBackup();
            }
            else
            {
                makeBackup(false);
            }
        }

        /// <summary>
        /// Makes the backup
        /// </summary>
        /// <param name="all">True = All the active WS</param>
        public void makeBackup(bool all)
        {
            // The temporary folder is emptied and zipped as a whole, so it must hold only this
            // run's table files.
            string tempPath = ConfigurationParameters.EnvironmentParameter("TemporaryBackupPath").Trim();
            List<string> filestoZip = new List<string>();
            string errorBuilder = string.Empty;
            string sqlVersion = string.Empty;
            string sentenceBuilder = string.Empty;
            // Shared by ref across every database call: zero means success, and the later table
            // steps also go on when a previous step left 9.
            int errornumber = 0;

            // In single mode a folder gets an archive name built from the workspace name, a path
            // ending in the backup extension is kept as the file name, and the workspace must be
            // listed as active. In /all mode makeallBackup has already set finalPath, and every
            // listed workspace is taken as active.
            if (!all)
            {
                // A path that still ends in a backslash gets only the name and extension; "C:\bk"
                // becomes "C:\bk\WS1" plus the extension through the next branch.
                if (finalPath.EndsWith(@"\"))
                {
                    finalPath = finalPath + WorkspacetoBackup + ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim();
                }
                else if (!finalPath.EndsWith(ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim()))
                {
                    finalPath = finalPath + @"\" + WorkspacetoBackup + ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim();
                }

                // Returns null when the name is not in the active list, and the process then exits
                // with code 0.
                WorkSpaces actualWS = isWorkspaceActive(workspacetoBackup);

                if (actualWS != null)
                {
                    Console.WriteLine("The WS " + actualWS.Name + " is " + actualWS.State);
                }
                else
                {
                    Console.WriteLine("The WS " + workspacetoBackup + " doesn't exist ");
                    Environment.Exit(0);
                }
            }

            // An empty string means Broker.ini holds no usable connection data, which leads to the
            // final else branch without touching the database.
            string connectionText = controlBackup.GetConnectionText(BrokerIniContent, workspacetoBackup);
            if (connectionText != string.Empty)
            {
                SqlConnection mssqlConnBackup = new SqlConnection(connectionText);
                // A failed open leaves errornumber non-zero, which starts the retry below.
                BackupDatabase.OpenDBConnection(ref mssqlConnBackup, ref errorBuilder, ref errornumber);

                string infoBuilder = "===============================================================================" + Environment.NewLine +
                    "Filename = " + Path.GetFileNameWithoutExtension(finalPath) + Environment.NewLine +
                    "DBMS info: Name = " + WorkspacetoBackup + Environment.NewLine;
                Console.WriteLine(infoBuilder);

                if (errornumber != 0)
                {

                    infoBuilder = "Connection to DB with Broker.ini configuration failed. Retrying with Workspace.udl configuration. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine;
                    Console.WriteLine(infoBuilder);
                    // The retry replaces connectionText, so each later per-table connection also
                    // uses the fallback settings.
                    connectionText = controlBackup.ReadSpecificConnectionAttributes(BrokerIniContent, workspacetoBackup);
                    if (connectionText != string.Empty)
                    {
                        // The same connection object is reused with the new string rather than a
                        // new one being created.
                        mssqlConnBackup.ConnectionString = connectionText;
                        BackupDatabase.OpenDBConnection(ref mssqlConnBackup, ref errorBuilder, ref errornumber);

                    }
                    else
                    {
                        errorBuilder = "Connection to DB with Broker.ini and Workspace.udl configuration failed.";
                        Console.WriteLine("Error: " + errorBuilder);
                    }
                }

                // Checked after the possible retry, so success through either configuration leads
                // into the backup.
                if (errornumber == 0)
                {

                    try
                    {

                        #region create direcory
                        // Deleting before creating clears files left by an earlier run, which
                        // would otherwise end up in the archive.
                        ControlDirectories.DeleteDirectory(tempPath);
                        ControlDirectories.CreateDirectory(tempPath);
                        #endregion

                        #region DBMSBackup
                        sentenceBuilder = BackupSentences.SelectSQLServerVersion();
                        BackupDatabase.GetOneValue(ref mssqlConnBackup, sentenceBuilder, ref sqlVersion, ref errorBuilder, ref errornumber);
                        // Keeps the text up to and including the first ')'; "Name X (RTM) - build"
                        // becomes "Name X (RTM)". With no ')' IndexOf gives -1, so Substring(0, 0)
                        // returns an empty string.
                        sqlVersion = sqlVersion.Substring(0, sqlVersion.IndexOf(")", 0) + 1);
                        infoBuilder = "Starting backup of workspace. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");
                        // This first connection is closed here; each table step below opens its
                        // own connection from connectionText.
                        BackupDatabase.CloseDBConnection(ref mssqlConnBackup, ref errorBuilder, ref errornumber);

                        Console.WriteLine(infoBuilder);

                        // The current affinity mask is saved so that it can be restored after the
                        // zip step.
                        long AffinityBackup = 1;
                        Process ActualProcess = Process.GetCurrentProcess();
                        AffinityBackup = (long)ActualProcess.ProcessorAffinity;
                        // Limits this process to the processor mask from SelectCores while the
                        // tables are read and compressed.
                        ActualProcess.ProcessorAffinity = (IntPtr)SelectCores();

                        #region process Display Name to Oid
                        // Only the first table step needs errornumber to be exactly 0; the later
                        // steps also accept 9.
                        if (errornumber == 0)
                        {
                            SqlConnection mssqlConnBackup1 = new SqlConnection(connectionText);
                            BackupDatabase.OpenDBConnection(ref mssqlConnBackup1, ref errorBuilder, ref errornumber);

                            DataTable tableBackup = new DataTable();
                            sentenceBuilder = BackupSentences.SelectDisplayNameToOid();
                            BackupDatabase.GetDBData(ref mssqlConnBackup1, ref tableBackup, sentenceBuilder, ref errorBuilder, ref errornumber);

                            if (errornumber == 0)
                            {
                                // The same file name, from a configuration key plus the table
                                // extension, is built twice: once for the list and once for the
                                // write.
                                filestoZip.Add(tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(tableBackup, tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }

                            // Each step closes and disposes its own connection before the next
                            // step opens another one.
                            BackupDatabase.CloseDBConnection(ref mssqlConnBackup1, ref errorBuilder, ref errornumber);
                            mssqlConnBackup1.Dispose();
                        }
                        #endregion

                        #region process Oid To Class Names
                        // This step runs when the previous one left 0 or 9; any other code skips
                        // every remaining table.
                        if (errornumber == 0 || errornumber == 9)
                        {
                            SqlConnection mssqlConnBackup2 = new SqlConnection(connectionText);
                            BackupDatabase.OpenDBConnection(ref mssqlConnBackup2, ref errorBuilder, ref errornumber);

                            DataTable tableBackup = new DataTable();
                            sentenceBuilder = BackupSentences.SelectOidToClassNames();
                            BackupDatabase.GetDBData(ref mssqlConnBackup2, ref tableBackup, sentenceBuilder, ref errorBuilder, ref errornumber);

                            if (errornumber == 0)
                            {
                                filestoZip.Add(tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(tableBackup, tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }

                            BackupDatabase.CloseDBConnection(ref mssqlConnBackup2, ref errorBuilder, ref errornumber);
                            mssqlConnBackup2.Dispose();
                        }
                        #endregion

                        #region process Attributes
                        if (errornumber == 0 || errornumber == 9)
                        {
                            SqlConnection mssqlConnBackup3 = new SqlConnection(connectionText);
                            // Opening passes errornumber by ref, so the result of this open
                            // decides whether the query result below is written.
                            BackupDatabase.OpenDBConnection(ref mssqlConnBackup3, ref errorBuilder, ref errornumber);

                            DataTable tableBackup = new DataTable();
                            sentenceBuilder = BackupSentences.SelectABEAttributes();
                            BackupDatabase.GetDBData(ref mssqlConnBackup3, ref tableBackup, sentenceBuilder, ref errorBuilder, ref errornumber);

                            if (errornumber == 0)
                            {
                                filestoZip.Add(tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(tableBackup, tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }

                            BackupDatabase.CloseDBConnection(ref mssqlConnBackup3, ref errorBuilder, ref errornumber);
                            mssqlConnBackup3.Dispose();
                        }
                        #endregion

                        #region process DatumOverflow
                        if (errornumber == 0 || errornumber == 9)
                        {
                            SqlConnection mssqlConnBackup4 = new SqlConnection(connectionText);
                            // Same open, query, write and close pattern as the steps above, using
                            // a different query and file name.
                            BackupDatabase.OpenDBConnection(ref mssqlConnBackup4, ref errorBuilder, ref errornumber);

                            DataTable tableBackup = new DataTable();
                            sentenceBuilder = BackupSentences.SelectABEDatumOverflow();
                            BackupDatabase.GetDBData(ref mssqlConnBackup4, ref tableBackup, sentenceBuilder, ref errorBuilder, ref errornumber);

                            if (errornumber == 0)
                            {
                                filestoZip.Add(tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                controlBackup.WriteToFile(tableBackup, tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                            }

                            BackupDatabase.CloseDBConnection(ref mssqlConnBackup4, ref errorBuilder, ref errornumber);
                            mssqlConnBackup4.Dispose();
                        }
                        #endregion

                        #region process DatumBlob
                        if (errornumber == 0 || errornumber == 9)
                        {
                            SqlConnection mssqlConnBackup5 = new SqlConnection(connectionText);
                            // The blob step keeps its connection open during the write, because
                            // WriteToFileByte also receives the temporary folder and the
                            // connection.
                            BackupDatabase.OpenDBConnection(ref mssqlConnBackup5, ref errorBuilder, ref errornumber);

                            DataTable tableBackup = new DataTable();
                            sentenceBuilder = BackupSentences.SelectABEDatumBlob();
                            BackupDatabase.GetDBData(ref mssqlConnBackup5, ref tableBackup, sentenceBuilder, ref errorBuilder, ref errornumber);

                            if (errornumber == 0)
                            {
                                filestoZip.Add(tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim());
                                // Unlike the other steps, it uses WriteToFileByte, which gets the
                                // open connection and the temporary folder besides the table and
                                // file path.
                                controlBackup.WriteToFileByte(tableBackup, tempPath + @"\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), tempPath + @"\", ref mssqlConnBackup5);
                            }

                            BackupDatabase.CloseDBConnection(ref mssqlConnBackup5, ref errorBuilder, ref errornumber);
                            mssqlConnBackup5.Dispose();
                        }
                        #endregion

                        // The archive is made only when the final code is 0; a 9 left by the last
                        // step goes to the failure branch.
                        if (errornumber == 0)
                        {
                            // ZipFile.CreateFromDirectory throws if the destination file already
                            // exists, so an earlier archive is removed first; the user already
                            // agreed to this in the constructor.
                            if (ControlDirectories.FileExist(finalPath))
                            {
                                ControlDirectories.FileDelete(finalPath);
                            }
                            // With includeBaseDirectory set to false, the table files sit at the
                            // root of the archive and not inside a folder named after the
                            // temporary path.
                            ZipFile.CreateFromDirectory(tempPath, finalPath, CompressionLevel.Optimal, false);
                            infoBuilder = "The Workspace Backup has successfully completed " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") +
                                Environment.NewLine + "===============================================================================";
                        }
                        else
                        {

                            Console.WriteLine("Fail backup " + WorkspacetoBackup + " WS ");
                            Console.WriteLine("\tBackup Fail " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));
                            infoBuilder = "Error " + errorBuilder + Environment.NewLine + "===============================================================================";
                        }

                        // Affinity is restored and file attributes are set to normal before the
                        // delete, so that file attributes do not stop the temporary folder from
                        // being removed.
                        ActualProcess.ProcessorAffinity = (IntPtr)AffinityBackup;
                        ControlDirectories.ChangeAttributeNormal(tempPath);
                        ControlDirectories.DeleteDirectory(tempPath);

                        Console.WriteLine(infoBuilder);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the steps ends up here and is only printed, so in /all
                        // mode makeallBackup goes on with the next workspace.
                        Console.WriteLine("Fail backup " + WorkspacetoBackup + " WS ");
                        infoBuilder = "\tBackup failed at " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine +
                                    "\t" + ex.Message + Environment.NewLine +
                                    "================================================================================";
                        Console.WriteLine(infoBuilder);
                    }
                }
                else
                {
                    // Both connection attempts failed; the error text from the last attempt is
                    // printed and the method returns.
                    Console.WriteLine("Fail backup " + WorkspacetoBackup + " WS ");
                    Console.WriteLine("\tBackup Fail at " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));
                    infoBuilder = "\t" + errorBuilder + Environment.NewLine +
                        "===============================================================================";
                    Console.WriteLine(infoBuilder);
                    return;
                }
            }
            else
            {
                // Reached when no connection text was found for the workspace.
                Console.WriteLine("===============================================================================");
                Console.WriteLine("Fail backup " + WorkspacetoBackup + " WS ");
                Console.WriteLine("\tBackup Fail at " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss"));
                Console.WriteLine("\tMissing information to connect to database " + "Workspace.");
                Console.WriteLine("===============================================================================");
            }
        }

        /// <summary>
        /// Do the backup of all actives Workspaces
        /// </summary>
        public void makeallBackup()
        {
            List<WorkSpaces> listofWorkspaces = new List<WorkSpaces>();
            string aux_path = string.Empty;

            // Makes sure the folder ends in one backslash, so "C:\bk" becomes "C:\bk\", and each
            // archive becomes "C:\bk\WS1" plus the extension.
            if (finalPath.EndsWith(@"\"))
            {
                aux_path = finalPath;
            }
            else
            {
                aux_path = finalPath + @"\";
            }

            try
            {
                // The workspace list file is Workspaces.lst inside WorkspaceFolder resolved to a
                // full path, with a separator added only when one is missing.
                string ws_path = Path.GetFullPath(ws.WorkspaceFolder.Trim()).Trim();
                if (ws_path.EndsWith(@"\"))
                {
                    ws_path += @"Workspaces.lst";
                }
                else
                {
                    ws_path += @"\Workspaces.lst";
                }
                listofWorkspaces = ControlDirectories.GetActiveWorkspaces(ws_path);

                // The shared fields are set before each call because makeBackup reads them;
                // passing true skips the single-mode path building and the active check, since the
                // list already contains only active workspaces.
                foreach (WorkSpaces workspace in listofWorkspaces)
                {
                    workspacetoBackup = workspace.Name;
                    try
                    {
                        finalPath = aux_path + workspacetoBackup + ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim();

                        makeBackup(true);
                    }
                    catch (Exception ex)
                    {
                        // Errors from one workspace are printed and the loop goes on with the next
                        // workspace.
                        Console.WriteLine("Fail backup " + workspacetoBackup);
                        Console.WriteLine("\t" + ex.Message);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to read the list ends the process with exit code 1, unlike the exit
                // code 0 used elsewhere.
                Console.WriteLine("Error reading Workspaces list: ");
                Console.WriteLine("\t" + ex.Message);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Control if the WS To backup is active in the enviroment
        /// </summary>
        /// <returns>Return the Ws if is true o null if it's false</returns>
        public WorkSpaces isWorkspaceActive(string wsselected)
        {
            List<WorkSpaces> listofWorkspaces = new List<WorkSpaces>();

            try
            {
                // Builds the same Workspaces.lst path as makeallBackup.
                string ws_path = Path.GetFullPath(ws.WorkspaceFolder.Trim()).Trim();
                if (ws_path.EndsWith(@"\"))
                {
                    ws_path += @"Workspaces.lst";
                }
                else
                {
                    ws_path += @"\Workspaces.lst";
                }
                listofWorkspaces = ControlDirectories.GetActiveWorkspaces(ws_path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading Workspaces list: ");
                Console.WriteLine("\t" + ex.Message);
                Environment.Exit(1);
            }

            // Find returns the first entry whose name matches exactly, case-sensitive, or null
            // when none matches.
            return (listofWorkspaces.Find(x => x.Name == wsselected));
        }
        /// <summary>
        /// Builds a binary string of "1" followed by ProcessorCount minus one zeros, which is a
        /// mask with only the highest-numbered processor set; 8 processors give "10000000" = 128,
        /// so only processor 7 is used. With one or two processors the mask stays 1, which is
        /// processor 0.
        /// </summary>
        public long SelectCores()
        {
            long selectaffinity = 1;
            int numProcessor = Environment.ProcessorCount;

            if (numProcessor > 2)
            {
                selectaffinity = Convert.ToInt64("1" + new string('0', numProcessor - 1), 2);
            }

            return (selectaffinity);
        }

        /// <summary>
        /// Show the help text to backup
        /// </summary>
        public void helpBackup()
        {
            // Help text for the two accepted forms; the constructor also accepts the name and the
            // path in either order.
            Console.WriteLine("Usage: ");
            Console.WriteLine(@"	>JalbeRa.exe backup  ""WS Name"" ""Folder Path""");
            Console.WriteLine("	  First parameter: \"WS Name\". The WS must be active.");
            Console.WriteLine(@"	  Second parameter: ""Backup Folder Path"". The location where the abebkp file will be saved.");
            Console.WriteLine("Any route with spaces must be between \"\".\n");
            Console.WriteLine("Usage: ");
            Console.WriteLine(@"	>JalbeRa.exe backup  /all ""Folder Path""");
            Console.WriteLine("Option:");
            Console.WriteLine(@"	/all 	Backup all the active WS ");
        }
    }
}
