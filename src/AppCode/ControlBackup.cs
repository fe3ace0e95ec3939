using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Data.SqlClient;

using JalbeRa.Structures;
using System.Text;

namespace JalbeRa.AppCode
{
    /// <summary>
    /// Builds connection strings from the broker settings and the workspace files, and exports
    /// table rows and stored images to disk. All lookups go through the settings list filled by
    /// ReadBrokerIni, so that must run first.
    /// </summary>
    class ControlBackup
    {
        //Defining objects and variables
        ApplicationParameters ConfigurationParameters = new ApplicationParameters();//Get Application Parameters filled
        string WorkspacesFolder = string.Empty;
        string LibrariesFolder = string.Empty;

        // Read the Broker.ini file information
        public void ReadBrokerIni(ref List<BrokerContent> pBrokerIniData)
        {
            string sLine = string.Empty;
            string sFilePath = ConfigurationParameters.FileBroker.Trim();

            try
            {
                // Each non-blank line must hold a name and a value separated by "=". A line with
                // neither produces a single token, and reading index 1 then throws, which surfaces
                // as the wrapped message below.
                using (StreamReader LectorArchivoIni = new StreamReader(sFilePath))
                {
                    //While we do not get to the end of the file 
                    while ((sLine = LectorArchivoIni.ReadLine()) != null)
                    {
                        //If the line is not null or empty
                        if (sLine.Trim().Length > 0)
                        {
                            //Define the split that separates info from the broker.ini file
                            string[] sSeparador = { "\"", "=" };
                            //Split the string and replace the \" char
                            String[] sVariableLinea = sLine.Replace("\"", "").Split(sSeparador, 0);

                            //Insert record in the List<t>
                            pBrokerIniData.Add(new BrokerContent()
                            {
                                NameVariable = sVariableLinea[0],
                                ValueVariable = sVariableLinea[1]
                            });
                        }
                    }//End while

                }//End using
            }
            catch (Exception e)
            {
                // The original exception is replaced, so callers get only its message text and
                // lose the inner stack trace.
                throw new Exception("Problem to open the Broker File: " + e.Message);
            }
        }//End sub ReadBrokerIni

        /// <summary>
        /// Writes only column 0 of each row, concatenated with no separator or line break, so any
        /// row ending must already be in the data.
        /// </summary>
        public void WriteToFile(DataTable dataSource, string fileOutputPath)
        {
            int hCounter = 0;
            int index = 0;
            string Content = String.Empty;
          
            try
            {
                using (StreamWriter MyFile = new StreamWriter(fileOutputPath, false))
                {
                    // Rows are batched in memory and flushed every FileWriteBuffer rows. For
                    // example, with 500 and 1,250 rows the file is written in chunks of 500, 500
                    // and 250. A non-numeric setting throws before any row is read. Zero or a
                    // negative value never matches the counter, so everything is held until the
                    // end.
                    int FileWriteBuffer = Int32.Parse(ConfigurationParameters.EnvironmentParameter("FileWriteBuffer"));

                    foreach (DataRow objRow in dataSource.Rows)
                    {
                        Content += objRow[0].ToString();
                        hCounter++;

                        if (hCounter == FileWriteBuffer)
                        {
                            
                            MyFile.Write(Content);
                            Content = String.Empty;
                            hCounter = 0;
                        }

                        index++;
                    }

                    // Writes the rows left over after the last full batch. A leftover made only of
                    // whitespace is dropped by the Trim check.
                    if (Content.Trim().Length > 0)
                    {
                        MyFile.Write(Content);
                    }
                }//End using

            }
            catch (Exception e)
            {
                throw new Exception("Error writting file: " + e.Message);
            }
        }

        /// <summary>
        /// For each row, column 0 goes to the text file, and the blob found through columns 2 and 3
        /// is saved under OutputPath plus column 1. OutputPath must therefore end with a separator,
        /// because it is joined by plain concatenation.
        /// </summary>
        public void WriteToFileByte(DataTable dataSource, string fileOutputPath, String OutputPath, ref SqlConnection SQLDBConnection)
        {
            int index = 0;
            string Content = String.Empty;
            string Message = String.Empty;
            string idBlobContent = String.Empty;
            string ImageName = String.Empty;
            string ImageReference = String.Empty;
            string newContent = String.Empty;
            // This buffer is emptied for each row. GetOneBinaryValue replaces it when a value is
            // found; if no value is found, the row's file is written empty.
            byte[] pBlobContent = Encoding.ASCII.GetBytes(new string(' ', 100));
            SQLSentences Sentence = new SQLSentences();
            DataBase DBHandler = new DataBase();

            try
            {
                using (StreamWriter MyFile = new StreamWriter(fileOutputPath, false))
                {
                    foreach (DataRow objRow in dataSource.Rows)
                    {
                        newContent = string.Empty;
                        newContent = objRow[0].ToString();

                        MyFile.Write(newContent);
                        ImageReference = objRow[1].ToString();
                        idBlobContent = objRow[2].ToString();
                        ImageName = objRow[3].ToString();

                        //Retrieve the instruction to get blob content
                        String QueryBlob = Sentence.RecoverDatumBlob(idBlobContent, ImageName);

                        // The result and message returned here are not checked, so a missing blob
                        // does not stop the loop.
                        pBlobContent = new byte[0];
                        DBHandler.GetOneBinaryValue(ref SQLDBConnection, QueryBlob, ref pBlobContent, ref Message, ref index);

                        //Save the image file
                        File.WriteAllBytes(OutputPath + ImageReference, pBlobContent); //Save the file from the byte array

                    }
                }//End using
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Reads Workspace.udl in the selected workspace folder and builds a SQL Server login
        /// string from it. It returns an empty string when the file can't be read, when the provider
        /// is not SQLOLEDB, when there are too few tokens, or when the user field is FALSE.
        /// </summary>
        public string ReadSpecificConnectionAttributes(List<BrokerContent> pBrokerIniData, string pWorkspaceSelected)
        {
            string sConnectionString = string.Empty;
            string sDataSource = string.Empty;
            string sDatabase = string.Empty;
            string sUser = string.Empty;
            string sPassword = string.Empty;
            string sWorkspaceFolder = string.Empty;

            //Get the main folder of the workspace
            sWorkspaceFolder = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("WorkSpaces").Trim()).ValueVariable;

            // Ensures a trailing backslash before appending the workspace name, so the two are not
            // run together.
            if (!sWorkspaceFolder.EndsWith(@"\"))
            {
                sWorkspaceFolder = sWorkspaceFolder + @"\";
            }

            sWorkspaceFolder = sWorkspaceFolder + pWorkspaceSelected + @"\";
            sWorkspaceFolder = Path.GetFullPath(sWorkspaceFolder.Trim());
            sWorkspaceFolder = sWorkspaceFolder + "Workspace.udl";

            //Open the workspace.udl file to get connection information
            try
            {
                using (StreamReader LectorArchivoUdl = new StreamReader(sWorkspaceFolder))
                {
                    String sLine;

                    //Separa las líneas que contiene la palabra Provider
                    string sProvider = string.Empty;

                    //While we do not get to the end of the file 
                    while ((sLine = LectorArchivoUdl.ReadLine()) != null)
                    {
                        //If the file contain the Provider word we read all the lines 
                        if (sLine.Contains("Provider"))
                        {
                            // All lines that contain "Provider" are joined with no separator, so
                            // only one such line is expected.
                            sProvider = sProvider + sLine;
                        }
                    }

                    string[] arrConnecTokens = sProvider.Split(';');

                    if (arrConnecTokens[0].Contains("SQLOLEDB"))
                    {
                        // Fields are taken by position: 1 is the server, 2 the database, 3 the
                        // user and 4 the password. Each value is the text after the first "=".
                        // More than 5 tokens are required even though only 5 are read.
                        if (arrConnecTokens.Length > 5)
                        {
                            sDataSource = arrConnecTokens[1].Substring(arrConnecTokens[1].IndexOf("=") + 1);
                            // The catalog from the file replaces the workspace name that was
                            // passed in, as the database name.
                            pWorkspaceSelected = arrConnecTokens[2].Substring(arrConnecTokens[2].IndexOf("=") + 1);
                            sUser = arrConnecTokens[3].Substring(arrConnecTokens[3].IndexOf("=") + 1);
                            sPassword = arrConnecTokens[4].Substring(arrConnecTokens[4].IndexOf("=") + 1);

                            if (sUser.ToUpper().Trim() == "FALSE")
                            {
                                sConnectionString = string.Empty;
                            }
                            else
                            {
                                sConnectionString = "Server=" + sDataSource + "; " +
                                                   "Database=" + pWorkspaceSelected + "; " +
                                                   "user id = " + sUser + "; " +
                                                   "password = " + sPassword + "; " +
                                                   "Connection Timeout=10";
                            }//End else
                        }//End if
                        else
                        {
                            sConnectionString = string.Empty;
                        }//End else

                    }//End if
                    else
                    {
                        sConnectionString = string.Empty;
                    }//End else

                }//End using
            }
            catch (Exception)
            {
                // An unreadable file gives no connection, like a file with too few tokens.
                sConnectionString = string.Empty;
            }//End catch
            return sConnectionString;
        }

        /// <summary>
        /// Returns empty if the server, user or password setting is blank. First throws if any of
        /// these names is absent from the broker list.
        /// </summary>
        public string MSSqlConnectionString(List<BrokerContent> pBrokerIniData, string pWorkspaceSelected)
        {
            string sServerName;
            string sAdminUsername;
            string sAdminPassword;
            string sConnectionString;

            sServerName = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("SQLServerName").Trim()).ValueVariable;
            sAdminUsername = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("SQLServerAdminUserName").Trim()).ValueVariable;
            sAdminPassword = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("SQLServerAdminPassword").Trim()).ValueVariable;

            if (string.IsNullOrEmpty(sServerName.Trim()) || string.IsNullOrEmpty(sAdminUsername.Trim()) || string.IsNullOrEmpty(sAdminPassword.Trim()))
            {
                sConnectionString = string.Empty;
            }
            else
            {
                sConnectionString = "Server=" + sServerName + "; Database=" + pWorkspaceSelected + "; user id = " + sAdminUsername + "; password = " + sAdminPassword + "; Connection Timeout=10";
            }//End else

            return sConnectionString;
        }

        /// <summary>
        /// Fills the workspace and library base folders on ws, normalised to full paths that end
        /// with a backslash, so callers can append names directly.
        /// </summary>
        public void workSpacePathsString(List<BrokerContent> pBrokerIniData, WorkspaceEnvironment ws)
        {
  
            //Get the base path of the folder for plans, configurations and documents
            ws.WorkspaceFolder = pBrokerIniData.First(x => x.NameVariable.Trim() == ConfigurationParameters.EnvironmentParameter("WorkSpaces").Trim()).ValueVariable;

            //Get the base path of the folder that have the compiled source
            ws.LibrariesFolder = pBrokerIniData.First(x => x.NameVariable.Trim() == ConfigurationParameters.EnvironmentParameter("WorkSpaceLibraries").Trim()).ValueVariable;

            //Fix the workspace path
            ws.WorkspaceFolder = Path.GetFullPath(ws.WorkspaceFolder.Trim());
            ws.LibrariesFolder = Path.GetFullPath(ws.LibrariesFolder.Trim());

            if (!ws.WorkspaceFolder.EndsWith(@"\"))
            {
                ws.WorkspaceFolder = ws.WorkspaceFolder + @"\";
            }

            //Fix the library path
            if (!ws.LibrariesFolder.EndsWith(@"\"))
            {
                ws.LibrariesFolder = ws.LibrariesFolder + @"\";
            }
        }

        public string OracleConnectionString(List<BrokerContent> pBrokerIniData, string pWorkspaceSelected)
        {
            string sServerName;
            string sAdminUsername;
            string sAdminPassword;
            string sConnectionString;

            sServerName = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("OracleServiceName").Trim()).ValueVariable;
            sAdminUsername = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("OracleUserName").Trim()).ValueVariable;
            sAdminPassword = pBrokerIniData.First(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("OraclePassword").Trim()).ValueVariable;

            if (string.IsNullOrEmpty(sServerName.Trim()) || string.IsNullOrEmpty(sAdminUsername.Trim()) || string.IsNullOrEmpty(sAdminPassword.Trim()))
            {
                sConnectionString = string.Empty;
            }//End if
            else
            {
                // This uses the same SqlClient-style keys as the SQL Server string. A timeout of 0
                // means it waits indefinitely.
                sConnectionString = "Server=" + sServerName + "; Database=" + pWorkspaceSelected + "; user id = " + sAdminUsername + "; password = " + sAdminPassword + "; Connection Timeout=0";
            }//End else
            return sConnectionString;
        }

        /// <summary>
        /// Uses LocalDB only when ABE.mdf exists in the workspace folder. Otherwise it returns
        /// empty so the next option can be tried.
        /// </summary>
        public string LocalDBConnectionString(List<BrokerContent> pBrokerIniData, string pWorkspaceSelected)
        {
            string sConnection = string.Empty;
            string sWorkspaceDefault = string.Empty;
            string sWorkspaceINI = string.Empty;

            sWorkspaceDefault = pBrokerIniData.First(x => x.NameVariable.Trim() == ConfigurationParameters.EnvironmentParameter("WorkSpaces").Trim()).ValueVariable;
            sWorkspaceINI = Path.GetFullPath(sWorkspaceDefault.Trim());

            // The backslash is added only if missing, so the path never holds a doubled separator
            // before the workspace name.
            if (sWorkspaceINI.EndsWith(@"\"))
            {
                sWorkspaceINI = Path.GetFullPath(sWorkspaceDefault.Trim()) + pWorkspaceSelected + @"\ABE.mdf";
            }
            else
            {
                sWorkspaceINI = Path.GetFullPath(sWorkspaceDefault.Trim()) + @"\" + pWorkspaceSelected + @"\ABE.mdf";
            }

            if (File.Exists(sWorkspaceINI))
            {
                //Build connection String
                sConnection = "Data Source = (localdb)\\MSSQLLocalDB; AttachDbFilename = " + sWorkspaceINI + "; Integrated Security = SSPI; Connect Timeout = 60";
            }//End, if

            return sConnection;
        }

        /// <summary>
        /// Order of precedence: LocalDB file, then SQL Server settings, then Oracle settings, then
        /// the workspace .udl file. All three broker lookups run first, so a missing setting throws
        /// even when LocalDB would have been used.
        /// </summary>
        public string GetConnectionText(List<BrokerContent> pBrokerIniData, string pWorkspaceSelected)
        {
            string sMSSqlConnection = MSSqlConnectionString(pBrokerIniData, pWorkspaceSelected);
            string sOraConnection = OracleConnectionString(pBrokerIniData, pWorkspaceSelected);
            string sLocalDBConnection = LocalDBConnectionString(pBrokerIniData, pWorkspaceSelected);

            string sConnectionString = string.Empty;

            if (string.IsNullOrEmpty(sLocalDBConnection))
            {
                if (string.IsNullOrEmpty(sMSSqlConnection))
                {
                    if (string.IsNullOrEmpty(sOraConnection))
                    {
                        string sConnectionTypeFound = ReadSpecificConnectionAttributes(pBrokerIniData, pWorkspaceSelected);

                        if (string.IsNullOrEmpty(sConnectionTypeFound))
                        {
                            sConnectionString = string.Empty;

                        }//End if
                        else
                        {
                            sConnectionString = sConnectionTypeFound;
                        }//End else
                    }//End Oracle string to make sure that the connection string is not empty
                    else
                    {
                        sConnectionString = sOraConnection;
                    }//End else

                }//End Microsoft SQL string to make sure that the connection string is not empty
                else
                {
                    sConnectionString = sMSSqlConnection;
                }//End else

            }//End LocalDB string to make sure that the connection string is not empty
            else
            {
                sConnectionString = sLocalDBConnection;
            }//End else

            return sConnectionString;
        }

    }//End Class
}//End Namespace
