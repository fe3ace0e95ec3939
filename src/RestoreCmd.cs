using JalbeRa.AppCode;
using JalbeRa.Structures;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace JalbeRa
{
    /// <summary>
    /// The constructor validates the restore arguments and exits the process on any bad input.
    /// makeRestore then empties and reloads the workspace tables from the backup archive.
    /// </summary>
    class RestoreCmd
    {
        ApplicationParameters ConfigurationParameters = new ApplicationParameters();
        DataBase RestoreDatabase = new DataBase();
        SQLSentences RestoreSentences = new SQLSentences();
        ControlBackup controlRestore = new ControlBackup();
        ManageFiles restoreFiles = new ManageFiles();
        WorkspaceEnvironment ws = new WorkspaceEnvironment();
        List<BrokerContent> BrokerIniContent = new List<BrokerContent>();
        string ConnectionText = string.Empty;
        string BackupFileName = string.Empty;
        string pathtoRestore = string.Empty;
        string WorkSpaceName = string.Empty;
        string FieldValue = string.Empty;
        string DeleteContentTable = string.Empty;

        /// <summary>
        ///  This class is the Main for JalbeRa.exe and is used for Restoring backups
        /// </summary>
        public RestoreCmd(string[] args)
        {
            //Si el segundo parametro recibido es ? se despliega la ayuda y termina la ejecucion
            if (args.Count() < 2 || args[1] == "/?")
            {
                displayHelpRestore();
                // Every exit in this class uses code 0, including the error paths.
                Environment.Exit(0);
            }

            // Verifica que se hayan recibido exactamente 3 parametros
            if (args.Count() != 3)
            {
                displayHelpRestore();
                Environment.Exit(0);
            } 

            //Se verifica si el parametro 1 o el 2 es de la extension del backup
            if (args[1].ToUpper().Contains(ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim().ToUpper()))
            {
                // args[0] is the command word. The file and the folder may come in either order.
                // If args[1] contains the backup extension text it is taken as the file, so a
                // folder path containing that text is treated as the file and then fails the
                // extension check below.
                BackupFileName = args[1];
                pathtoRestore = args[2];
            }
            else
            {
                BackupFileName = args[2];
                pathtoRestore = args[1];
            }


            //Se valida que el archivo a restaurar exista y sea .abebkp
            FileInfo backupFileCheck = new FileInfo(BackupFileName); 

            // FileInfo.Extension includes the leading dot, so BackupFileExtension must be
            // configured with the dot for a match.
            if (backupFileCheck.Extension.ToUpper() != ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim().ToUpper())
            {
                Console.WriteLine("  The abebkp file is not correct");
                Console.WriteLine("  The file must have the " + ConfigurationParameters.EnvironmentParameter("BackupFileExtension").Trim() + " extension");
                Environment.Exit(0);
            }

            if (!backupFileCheck.Exists)
            {
                Console.WriteLine("  The file " + BackupFileName + " doesn't exist");
                Console.WriteLine("  Choose the correct file and try again");
                Environment.Exit(0);
            }

            //Se verifica que el workspace seleccionado exista
            try
            {
                // The DirectoryInfo constructor throws for malformed paths; the catch reports the
                // error and exits.
                DirectoryInfo directoryToBackupCheck = new DirectoryInfo(pathtoRestore);

                if (!directoryToBackupCheck.Exists)
                {
                    Console.WriteLine("  The directory " + pathtoRestore + " doesn't exist");
                    Console.WriteLine("  Choose the correct directory");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("  Error at validate the file to restore " + ex.Message);
                Environment.Exit(0);
            }

            // Trailing backslashes are removed first so the last segment is the workspace name,
            // e.g. "C:\ws\Prod\" gives "Prod". A path with no backslash becomes the name as a
            // whole.
            pathtoRestore = pathtoRestore.TrimEnd('\\');
            int PosPath = pathtoRestore.LastIndexOf("\\") + 1;
            WorkSpaceName = pathtoRestore.Substring(PosPath);
        }

        /// <summary>
        /// This method makes the restore process of tables when the launch type is cmd
        /// </summary>
        public void makeRestore()
        {
            string SentenceSQLVersion = string.Empty;
            string Message = string.Empty;
            string SentenceActiveLogIns = string.Empty;
            string ErrorString = string.Empty;
            string pathTemporaryFolder = ConfigurationParameters.EnvironmentParameter("TemporaryRestorePath").Trim();
            string pathTemporaryLibraries = ConfigurationParameters.EnvironmentParameter("TemporaryRestoreLibraries").Trim();
            int pError = -1;

            //Se obtiene la información del broker.ini
            try
            {
                // Broker.ini must be read and the workspace paths built before activeFolderWS,
                // which reads Workspaces.lst from ws.WorkspaceFolder.
                controlRestore.ReadBrokerIni(ref BrokerIniContent);
                //Se construyen el path de acceso con la informacion del Broker.ini
                controlRestore.workSpacePathsString(BrokerIniContent, ws);
                //Se verifica que el WS que se seleccionó responda a una carpeta activa
                if (!activeFolderWS())
                {
                    Console.WriteLine("The WS " + WorkSpaceName + " is not active");
                    Environment.Exit(0);
                }
            }
            catch (Exception errorBroker)
            {
                Console.WriteLine(errorBroker.Message);
                Environment.Exit(0);
            }

            //Se obtiene el texto de conexion con base de datos
            ConnectionText = controlRestore.GetConnectionText(BrokerIniContent, WorkSpaceName);

            if (ConnectionText != string.Empty)
            {

                SqlConnection SQLConnection = new SqlConnection(ConnectionText);
                //Se abre la conexion con el texto obtenido de la info de Broker
                RestoreDatabase.OpenDBConnection(ref SQLConnection, ref ErrorString, ref pError);
                //Si falla la primera conexion se intenta utilizando la info de workspaces.udl
                if (pError != 0)
                {
                    // Reached when the Broker.ini connection fails. The same SqlConnection is then
                    // reused with the connection text read for the workspace.
                    Message = "Workspace to restore = " + WorkSpaceName + Environment.NewLine
                              + "DBMS info: Name = " + BackupFileName + Environment.NewLine
                              + "===============================================================================" + Environment.NewLine
                              + "Connection to DB with Broker.ini configuration failed. Retrying with Workspace.udl configuration. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine
                              + "===============================================================================" + Environment.NewLine;
                    Console.WriteLine(Message);

                    //Se obtiene la información de la ruta de acceso del udl
                    ConnectionText = controlRestore.ReadSpecificConnectionAttributes(BrokerIniContent, WorkSpaceName);
                    if (ConnectionText != string.Empty)
                    {
                        //Se prepara la conexion con la base de datos
                        SQLConnection.ConnectionString = ConnectionText;
                        RestoreDatabase.OpenDBConnection(ref SQLConnection, ref ErrorString, ref pError);
                    }
                    else
                    {
                        // Forces the exit below when no fallback connection text is found.
                        pError = 1;
                        ErrorString = "Connection to DB with Broker.ini and Workspace.udl configuration failed.";
                    }
                    if (pError != 0)
                    {
                        Console.WriteLine("Error " + ErrorString);
                        Environment.Exit(0);
                    }
                }

                //Se obtiene el numero de conexiones a la base de datos
                SentenceActiveLogIns = RestoreSentences.CheckActiveLogIns(BrokerIniContent, WorkSpaceName);
                try
                {
                    // A failure here is ignored. FieldValue then stays empty and is treated as 0
                    // connections.
                    RestoreDatabase.GetOneValue(ref SQLConnection, SentenceActiveLogIns, ref FieldValue, ref ErrorString, ref pError);
                }
                catch { }

                //Si el numero de conexiones es null se asigna 0 a la variable
                if (string.IsNullOrEmpty(FieldValue.Trim()))
                {
                    FieldValue = "0";
                }

                //Se realiza la validacion de conexiones para validar que no se haya perdido el contacto con la DB
                if (Convert.ToInt32(FieldValue) > 1)
                {
                    // Only a count above 1 prompts, so a count of 1 passes without asking. Only
                    // 'n' or 'N' stops; any other key continues.
                    Message = "You have " + FieldValue + " connections to current workspace, disconnect them to restore. Do you want to continue? y/n";
                    Console.Write(Message);
                    char charSelection = Console.ReadKey().KeyChar;
                    if (charSelection == 'n' || charSelection == 'N')
                    {
                        Environment.Exit(0);
                    }
                }

                Message = "Any data in the specified workspace will be overwritten." + Environment.NewLine
                        + "  You should ensure that no users are currently logged on to the specified workspace, y/n ";
                Console.Write(Message);
                // Any key other than 'n' or 'N' confirms the overwrite.
                char charSelec = Console.ReadKey().KeyChar;
                if (charSelec == 'n' || charSelec == 'N')
                {
                    Environment.Exit(0);
                }
                // Moves to a new line after the echoed key.
                Console.WriteLine(" ");

                try
                {

                    //Se obtiene la version de la base de datos
                    SentenceSQLVersion = RestoreSentences.SelectSQLServerVersion();
                    RestoreDatabase.GetOneValue(ref SQLConnection, SentenceSQLVersion, ref FieldValue, ref ErrorString, ref pError);
                    // Keeps the text up to and including the first ")", e.g. "Name (X) - rest"
                    // becomes "Name (X)". Without a ")", IndexOf gives -1 and the result is empty.
                    FieldValue = FieldValue.Substring(0, FieldValue.IndexOf(")", 0) + 1);



                    Message = "Filename = " + Path.GetFileNameWithoutExtension(BackupFileName) + Environment.NewLine
                            + "DBMS info: Name = " + FieldValue + Environment.NewLine
                            + "Restore on workspace  = " + WorkSpaceName + Environment.NewLine
                            + "================================================================================" + Environment.NewLine
                            + "Starting Restore of workspace. " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");
                    Console.WriteLine(Message);



                    restoreFiles.DeleteDirectory(pathTemporaryFolder);
                    restoreFiles.CreateDirectory(pathTemporaryFolder);
                    // ExtractToDirectory throws if a target file already exists, so the temporary
                    // folder is removed and recreated first. Leftovers from an earlier run would
                    // otherwise stop the restore.
                    ZipFile.ExtractToDirectory(BackupFileName, pathTemporaryFolder);

                    //EL PROCESO ES SATISFACTORIO
                    if (pError == 0)
                    {
                        //Se borra y se carga la información de la tabla ABE_DisplayNameToOid con el archivo que está dentro del zip
                        DeleteContentTable = RestoreSentences.DeleteABEDisplayNameToOid();
                        // Each table is emptied and then reloaded, in this fixed order. Each block
                        // checks only the pError of its own delete: a failed delete skips that
                        // table's load, and the next table is still tried.
                        RestoreDatabase.ExecuteInstruction(ref SQLConnection, DeleteContentTable, ref ErrorString, ref pError);
                        if (pError == 0)
                        {
                            // When the archive holds no file for this table, the delete above has
                            // already run and the table is left empty.
                            if (restoreFiles.FileExist(pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))
                            {
                                RestoreToDatabase(ref SQLConnection, pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableDisplayNameToOid").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "D");
                            }
                        }

                        //Se borra y se carga la información de la tabla ABE_OidToClassNames con el archivo que está dentro del zip
                        DeleteContentTable = RestoreSentences.DeleteABEOidToClassNames();
                        RestoreDatabase.ExecuteInstruction(ref SQLConnection, DeleteContentTable, ref ErrorString, ref pError);
                        if (pError == 0)
                        {
                            if (restoreFiles.FileExist(pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))
                            {
                                RestoreToDatabase(ref SQLConnection, pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableOidToClassNames").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "N");
                            }
                        }


                        //Se borra y se carga la información de la tabla ABE_DatumOverflow con el archivo que está dentro del zip
                        DeleteContentTable = RestoreSentences.DeleteABEDatumOverflow();
                        RestoreDatabase.ExecuteInstruction(ref SQLConnection, DeleteContentTable, ref ErrorString, ref pError);
                        if (pError == 0)
                        {

                            if (restoreFiles.FileExist(pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))
                            {
                                RestoreToDatabase(ref SQLConnection, pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumOverflowFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "O");
                            }

                        }

                        //Se borra y se carga la información de la tabla ABE_Blob con el archivo que está dentro del zip
                        DeleteContentTable = RestoreSentences.DeleteABEDatumBlob();
                        RestoreDatabase.ExecuteInstruction(ref SQLConnection, DeleteContentTable, ref ErrorString, ref pError);
                        if (pError == 0)
                        {
                            //1. Se carga desde el archivo y se envia el formateo al insert a la DB
                            if (restoreFiles.FileExist(pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))
                            {
                                RestoreToDatabaseByte(ref SQLConnection, pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableDatumBlobFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences);
                            }
                        }


                        //Se borra y se carga la información de la tabla ABE_Attributes con el archivo que está dentro del zip
                        DeleteContentTable = RestoreSentences.DeleteABEAttributes();
                        RestoreDatabase.ExecuteInstruction(ref SQLConnection, DeleteContentTable, ref ErrorString, ref pError);
                        if (pError == 0)
                        {
                            if (restoreFiles.FileExist(pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim()))
                            {
                                RestoreToDatabase(ref SQLConnection, pathTemporaryFolder + "\\" + ConfigurationParameters.EnvironmentParameter("TableAttibutesFilename").Trim() + ConfigurationParameters.EnvironmentParameter("BackupTableExtension").Trim(), RestoreSentences, "A");
                            }
                        }


                        Message = "The Workspace Restore has successfully completed " + DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss") + Environment.NewLine
                                + "================================================================================";

                        Console.WriteLine(Message);

                        GC.WaitForPendingFinalizers();

                    } //TERMINA EL PROCESO SATISFACTORIAMENTE
                    else
                    {
                        Message = "Error " + ErrorString + Environment.NewLine
                                + "================================================================================";
                        Console.WriteLine(Message);
                    }
                }
                catch (Exception runError)
                {
                    Message = "Error " + runError.Message + Environment.NewLine
                            + "===============================================================================";

                    Console.WriteLine(Message);
                }
                finally
                {
                    // Runs after success and after any caught error, so the connection is closed
                    // whether or not the tables were loaded.
                    RestoreDatabase.CloseDBConnection(ref SQLConnection, ref ErrorString, ref pError);
                    SQLConnection.Dispose();

                }

            }
            else
            {
                ErrorString = " Error: Missing information to connect to Workspace database for writting restore information"
                        + Environment.NewLine
                        + "===============================================================================";
                Console.WriteLine(ErrorString);
            }
        }

        /// <summary>
        /// This is the process for Restoring a table into database
        /// </summary>
        private void RestoreToDatabase(ref SqlConnection SQLConnection, string fileInputPath, SQLSentences pRestoreSentences, string pIndicator)
        {
            int ReadLinesCount = 0;
            string lineText = string.Empty;
            string line2update = string.Empty;
            string multipleLines = string.Empty;

            int MaxInsertByLine = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("InsertionLines"));
            int MaxLinesPerTransaction = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionLines"));
            // TransactionWait becomes SqlCommand.CommandTimeout, which is in seconds, where 0
            // means no limit. These three values are the ones used for indicator A; O and D/N
            // replace them below.
            int TimeOutSQLCommand = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionWait"));

            SqlTransaction SQLTransacction = SQLConnection.BeginTransaction();
            SqlCommand SQLCommandD = SQLConnection.CreateCommand();
            SQLCommandD.Transaction = SQLTransacction;
            string methodName = "";

            // Only A, D, N and O are mapped. Any other indicator leaves methodName empty, so no
            // method is found and the first line fails.
            switch (pIndicator.ToUpper())
            {
                case "A":
                    methodName = "BulkInsertAttributes";
                    break;
                case "D":
                    methodName = "BulkInsertDisplayNameToOid";
                    break;
                case "N":
                    methodName = "BulkInsertOidToClassNames";
                    break;
                case "O":
                    methodName = "BulkInsertOverflow";
                    break;
            }

            //Si el proceso es para la tabla de ABE_DatumOverflow se sobreescriben los valores de las lineas, las lineas por transaccion y el tiempo de espera
            if (pIndicator.ToUpper() == "O")
            {
                MaxInsertByLine = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("InsertionLinesLongText")); 
                MaxLinesPerTransaction = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionLinesLongText")); 
                TimeOutSQLCommand = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionWaitLongText")); 
            }

            //Si el proceso es para la tabla de ABE_DisplayNameToOid o ABE_OidToClassNames se sobreescriben los valores de las lineas, las lineas por transaccion y el tiempo de espera
            if (pIndicator.ToUpper() == "D" || pIndicator.ToUpper() == "N")
            {
                MaxInsertByLine = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("InsertionLinesSimple")); 
                MaxLinesPerTransaction = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionLinesSimple")); 
                TimeOutSQLCommand = Convert.ToInt32(ConfigurationParameters.EnvironmentParameter("TransactionWaitSimple")); 
            } 

            try
            {
                using (StreamReader readStream = new StreamReader(fileInputPath))
                {
                    while ((lineText = readStream.ReadLine()) != null)
                    {
                        //se invoca el metodo a llamar segun la variable methodName y se le debe mandar el parametro dentro de un objeto  
                        line2update = Convert.ToString(typeof(SQLSentences).GetMethod(methodName).Invoke(pRestoreSentences, new string[] { lineText }));

                        // A generated value of ErrorTransaction aborts the table load. The
                        // exception reaches the catch below, and the open transaction is rolled
                        // back when it is disposed.
                        if (line2update.Trim() == "ErrorTransaction")
                        {
                            throw new Exception("The abebkp file is corrupted.");
                        }

                        multipleLines += line2update;

                        // Every MaxInsertByLine lines, the collected statement text is sent as one
                        // command, e.g. 50 lines give one ExecuteNonQuery. An InsertionLines value
                        // of zero makes the modulo below throw DivideByZeroException.
                        ReadLinesCount++;

                        //Aqui se envian a ejecutar los comandos de sql al motor segun el parametro configurado en el .config de la cantidad de sentencias a incluir en el execute
                        if (ReadLinesCount % MaxInsertByLine == 0)
                        {
                            SQLCommandD.CommandText = multipleLines;
                            SQLCommandD.CommandTimeout = TimeOutSQLCommand;
                            SQLCommandD.ExecuteNonQuery();

                            multipleLines = string.Empty;
                            line2update = string.Empty;
                        }

                        //Se controla cuando la cantidad de lineas haya sido procesada, hacer el commit a la transacion, por el rendimiento y desbordamiento de memoria
                        if (ReadLinesCount == MaxLinesPerTransaction)
                        {
                            ReadLinesCount = 0;

                            SQLTransacction.Commit();

                            SQLTransacction = SQLConnection.BeginTransaction();
                            // A new command is bound to the new transaction, because the previous
                            // command still points at the committed one.
                            SQLCommandD = SQLConnection.CreateCommand();
                            SQLCommandD.Transaction = SQLTransacction;
                        }
                    }
                }

                //Se ejecutan las sentencias pendientes y se hace el commit
                if (multipleLines.Trim().Length > 0)
                {
                    SQLCommandD.CommandText = multipleLines;
                    SQLCommandD.CommandTimeout = TimeOutSQLCommand;
                    SQLCommandD.ExecuteNonQuery();
                    SQLTransacction.Commit();
                }
                else if (line2update.Trim().Length > 0)
                {
                    SQLCommandD.CommandText = line2update;
                    SQLCommandD.CommandTimeout = TimeOutSQLCommand;
                    SQLCommandD.ExecuteNonQuery();
                    SQLTransacction.Commit();
                }
                else
                {
                    // Commits even when nothing is pending, so the transaction opened at the start
                    // or after the last commit is always closed, including for an empty file.
                    SQLTransacction.Commit();
                }

            }
            catch (Exception restoreFile2db)
            {
                // Only the message is kept; the original exception type and stack trace are
                // dropped.
                throw new Exception("Restoring on Database " + restoreFile2db.Message);
            }
            finally{
                // Disposing an uncommitted transaction rolls back only the statements since the
                // last commit. Batches committed earlier from the same file stay in the table.
                SQLTransacction.Dispose();
            }
        }


        /// <summary>
        /// This is the process for Restoring the binary elements into database
        /// </summary>
        private void RestoreToDatabaseByte(ref SqlConnection SQLConnection, string fileInputPath, SQLSentences pRestoreSentences)
        {
            byte[] buffer = null;
            string paramBlobID = "@BlobID";
            string paramInUSe = "@InUse";
            string paramDatum = "@Datum";

            string lineText = string.Empty;
            string fullPathBinaryFile = string.Empty;
            string commandText = string.Empty;
            string binaryFileExtention = ConfigurationParameters.EnvironmentParameter("BinaryFileExtension");
            string temporaryRestorePath = ConfigurationParameters.EnvironmentParameter("TemporaryRestorePath");
            // The setting is a character code, e.g. 124 yields '|'.
            string ASCIIFieldSeparatorBlob = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("ASCIIFieldSeparatorBlob")));

            commandText = pRestoreSentences.BulkInsertBlobData();

            try
            {
                using (StreamReader readStream = new StreamReader(fileInputPath))
                {
                    while ((lineText = readStream.ReadLine()) != null)
                    {
                        // Trim removes a whitespace separator such as a tab, and Convert.ToChar
                        // then throws on the empty string, so the separator must be a
                        // non-whitespace character.
                        string[] pRow = lineText.Split(Convert.ToChar(ASCIIFieldSeparatorBlob.Trim()));

                        //Enviar la info a la base de datos
                        fullPathBinaryFile = "Binary" + pRow[0].Trim() + "_" + pRow[1].Trim() + binaryFileExtention;
                        // The first two fields name the binary file, e.g. 17 and 1 with extension
                        // ".bin" give "Binary17_1.bin".
                        ReadBinaryFile(temporaryRestorePath + "\\" + fullPathBinaryFile, ref buffer);

                        SqlCommand sqlcommand = new SqlCommand(commandText, SQLConnection)
                        {
                            CommandType = System.Data.CommandType.Text
                        };
                        sqlcommand.Parameters.Add(paramBlobID, System.Data.SqlDbType.Int, paramBlobID.Length).Value = Convert.ToInt32(pRow[0]);
                        // The in-use field is also part of the file name. A nonzero value is
                        // stored as true.
                        sqlcommand.Parameters.Add(paramInUSe, System.Data.SqlDbType.Bit, paramInUSe.Length).Value = Convert.ToInt16(pRow[1]);
                        sqlcommand.Parameters.Add(paramDatum, System.Data.SqlDbType.VarBinary, buffer.Length).Value = buffer;

                        // Each row is inserted by its own command with no explicit transaction, so
                        // rows sent before a failure remain in the table.
                        sqlcommand.ExecuteNonQuery();
                        sqlcommand.Dispose();
                    }
                }
            }
            catch (Exception restoreFileDB)
            {
                // Wraps the whole exception text, including its stack trace, unlike
                // RestoreToDatabase, which keeps only the message.
                throw new Exception("Error on RestoreToDatabaseByte " + restoreFileDB); 
            }
        }

        /// <summary>
        /// This is the process for read a binary file
        /// </summary>
        public void ReadBinaryFile(String pFullBinaryPath, ref byte[] Buffer)
        {
            try  // Open file and copy contents to buffer
            {
                //Abre el archivo binario y lo copia al buffer
                using (FileStream fs = File.Open(pFullBinaryPath, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized to the whole file, so each blob is held fully in memory
                    // before the insert.
                    Buffer = new byte[fs.Length];
                    fs.Read(Buffer, 0, (int)fs.Length);
                }
            }
            catch (Exception Exp)
            {
                throw new Exception("Error reading binary file " + Exp.Message);
            }
        }

        /// <summary>
        /// Este metodo verifica que el workspace seleccionado tenga una carpeta activa. En ese caso retorna true o false
        /// </summary>
        private bool activeFolderWS()
        {
            string WSName = WorkSpaceName;
            List<Structures.WorkSpaces> WorkspacesList = new List<Structures.WorkSpaces>();

            WorkspacesList = restoreFiles.GetActiveWorkspaces(ws.WorkspaceFolder + @"\Workspaces.lst");
            //Se busca el workspace para verificar que este activo
            foreach (Structures.WorkSpaces wsElement in WorkspacesList)
            {
                // Ordinal, case-sensitive match, so the folder name must equal the listed name
                // exactly; "prod" does not match "Prod".
                if (wsElement.Name == WSName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This class is the Help to run the Restore command
        /// </summary>
        public void displayHelpRestore()
        {
            Console.WriteLine("Usage: ");
            Console.WriteLine("\t>JalbeRa.exe restore \"abebkp File Path\" \"Folder to restore\"");
            Console.WriteLine("\t   First parameter: \"abebkp file with full path\". The full path to the abebkp file. ");
            Console.WriteLine("\t   Second parameter: \"Folder path to restore\". The folder of an active WS.");
            Console.WriteLine("Any route with spaces must be between \"\".");
        }
    }
}
