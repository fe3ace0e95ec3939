using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

// ApplicationParameters keeps the broker path of the run, so tests go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeRa.Tests
{
    /// <summary>
    /// A server machine for one test: a folder with Broker.ini and Workspaces\Workspaces.lst (WS1 and
    /// WS2 active, WS3 not), and the SQL Server stand-in of stubs/SqlServer on a free port.
    /// </summary>
    sealed class Workplace : IDisposable
    {
        public const string User = "sa", Password = "StandIn#2026";
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
        public static readonly string ExeFolder = Path.Combine(Root, "src", "bin", Configuration, "net48");

        /// <summary>
        /// A new GUID per instance keeps each test's folder apart from every other.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "jalbera-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port is picked once per Workplace. The same number goes into Broker.ini, into the
        /// server's command line and into ConnectionString.
        /// </summary>
        public readonly int Port = FreePort();
        Process server;

        public Workplace(bool withServer = true)
        {
            foreach (string ws in new[] { "WS1", "WS2", "WS3" })
            {
                Directory.CreateDirectory(Path.Combine(Folder, "Workspaces", ws));
            }
            Directory.CreateDirectory(Path.Combine(Folder, "Libraries"));
            // WS3 is listed first and marked Inactive, so the active workspaces are not simply the
            // first lines of the file.
            File.WriteAllText(Path.Combine(Folder, "Workspaces", "Workspaces.lst"),
                "WS \"WS3\" \"three\" \"Inactive\"\nWS \"WS1\" \"one\" \"Active\"\nWS \"WS2\" \"two\" \"Active\"\n");
            WriteBroker("127.0.0.1," + Port, User, Password);
            // The instance is discarded. It is created for the broker path it keeps, which
            // RulesTests rely on when they call ReadBrokerIni without a path. It runs after
            // WriteBroker, so Broker.ini already exists.
            new AppCode.ApplicationParameters(Broker);
            if (withServer)
            {
                string dll = Path.Combine(Root, "stubs", "SqlServer", "bin", Configuration, "net10.0", "SqlServer.dll");
                server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + Port + " \"" + Path.Combine(Folder, "data") + "\" " + User + " \"" + Password + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                Assert.StartsWith("listening", server.StandardOutput.ReadLine());
            }
        }

        public string Broker => Path.Combine(Folder, "Broker.ini");

        /// <summary>
        /// This writes eight name=value lines, the count RulesTests expects. The one oracle
        /// argument fills all three Oracle lines. For example, WriteBroker("", "", "", "orcl")
        /// clears the SQL Server fields and sets each Oracle field to orcl.
        /// </summary>
        public void WriteBroker(string sqlServer, string user, string password, string oracle = "")
        {
            File.WriteAllText(Broker, "SQLServerName=" + sqlServer + "\nSQLServerAdminUserName=" + user + "\nSQLServerAdminPassword=" + password +
                "\nOracleServiceName=" + oracle + "\nOracleUserName=" + oracle + "\nOraclePassword=" + oracle +
                "\nWorkSpaces=" + Path.Combine(Folder, "Workspaces") + "\nWorkSpaceLibraries=" + Path.Combine(Folder, "Libraries") + "\n");
        }

        /// <summary>
        /// This has the same shape as the connection text the program builds from Broker.ini, which
        /// RulesTests checks by its prefix.
        /// </summary>
        public string ConnectionString(string ws) =>
            "Server=127.0.0.1," + Port + "; Database=" + ws + "; user id = " + User + "; password = " + Password + "; Connection Timeout=10";

        /// <summary>Runs JalbeRa.exe from this folder as a user does, with no key pressed.</summary>
        public string Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so paths passed by tests reach the
            // program as single arguments.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(ExeFolder, "JalbeRa.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all lets Mono accept the Windows-style backslash paths the tests pass.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(ExeFolder, "libjalbera_win32.so");
            using (Process run = Process.Start(start))
            {
                // Closing standard input at once means any console read in the program gets end of
                // input instead of waiting for a key.
                run.StandardInput.Close();
                // Output is read to the end before WaitForExit, so the child can never block on a
                // full output pipe while the test waits for it to exit.
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                return output;
            }
        }

        public void Execute(string ws, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString(ws)))
            {
                connection.Open();
                Command(sql, connection, null, values).ExecuteNonQuery();
            }
        }

        /// <summary>A command whose values stand in @p0, @p1 and so on.</summary>
        static SqlCommand Command(string sql, SqlConnection connection, SqlTransaction transaction, object[] values)
        {
            var command = new SqlCommand(sql, connection, transaction);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        /// <summary>
        /// Rows for every rule a restore rests on: apostrophes and line breaks in every text column, a
        /// NULL DatumB, blobs with the bytes 10, 13 and 39 (one of them longer than a packet), more rows than InsertionLines (100) and, in
        /// tblZAttributes130, an exact multiple of it.
        /// </summary>
        public void Seed(string ws)
        {
            using (var connection = new SqlConnection(ConnectionString(ws)))
            {
                connection.Open();
                // All seed rows go into one transaction that is committed only at the end. If an
                // insert throws, disposing the connection leaves nothing committed.
                SqlTransaction transaction = connection.BeginTransaction();
                void Insert(string sql, params object[] values) => Command(sql, connection, transaction, values).ExecuteNonQuery();
                // 250 rows here and 25 overflow rows are not multiples of 100, while the 200
                // attribute rows are. Both a partial and an exact final group of 100 are therefore
                // exercised.
                for (int i = 1; i <= 250; i++)
                {
                    Insert("INSERT INTO DisplayNameToOid(OID, DisplayName) VALUES (@p0, @p1)", i, "Pump " + i + "'s name\nline two");
                    Insert("INSERT INTO OidToClassNames(OID, ClassName) VALUES (@p0, @p1)", i, "Class'" + i + "\nX");
                }
                for (int i = 1; i <= 200; i++)
                {
                    // CaseID cycles through 0, 1 and 2. DatumB is NULL for every fourth row (4, 8,
                    // … 200), which is 50 rows. AttributeID runs from 1001 to 1200.
                    Insert("INSERT INTO tblZAttributes130(OID, Attribute, CaseID, DatumA, DatumB, AttributeID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                        i, "Attr" + i, i % 3, "A'" + i + "\nnext", i % 4 == 0 ? (object)DBNull.Value : "B'" + i + "\nnext", 1000 + i);
                }
                for (int i = 1; i <= 25; i++)
                {
                    Insert("INSERT INTO tblZDatumOverflow130(OverflowID, InUse, Datum) VALUES (@p0, @p1, @p2)", i, 1, "Long'" + i + "\n" + new string('x', 300));
                }
                for (int i = 1; i <= 3; i++)
                {
                    byte[] blob = new byte[i == 3 ? 20000 : 6];
                    new byte[] { 10, 13, 39, 0, (byte)i, 255 }.CopyTo(blob, 0);
                    Insert("INSERT INTO tblZDatumBlob170(BlobID, InUse, Datum) VALUES (@p0, @p1, @p2)", i, 1, blob);
                }
                transaction.Commit();
            }
        }

        /// <summary>Every row of the five tables as text, in key order; blobs in hex.</summary>
        public string Dump(string ws)
        {
            var text = new StringBuilder();
            using (var connection = new SqlConnection(ConnectionString(ws)))
            {
                connection.Open();
                foreach (string table in new[] { "DisplayNameToOid", "OidToClassNames", "tblZAttributes130", "tblZDatumOverflow130", "tblZDatumBlob170" })
                {
                    // ORDER BY 1 sorts on each table's first column, its key, so two dumps compare
                    // equal only when the rows match, whatever order they were stored in.
                    using (SqlDataReader reader = new SqlCommand("SELECT * FROM " + table + " ORDER BY 1", connection).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            text.Append(table);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                object value = reader.GetValue(i);
                                // Blob 2, for example, becomes 0A-0D-27-00-02-FF, and a NULL
                                // becomes the text NULL.
                                text.Append('|').Append(value is DBNull ? "NULL" : value is byte[] bytes ? BitConverter.ToString(bytes) : value.ToString());
                            }
                            text.Append('\n');
                        }
                    }
                }
            }
            return text.ToString();
        }

        public void Dispose()
        {
            if (server != null)
            {
                // Pooled connections to this server are dropped before the process is killed, so
                // none outlives the server it points at.
                SqlConnection.ClearAllPools();
                server.Kill();
                server.WaitForExit();
            }
            try
            {
                // An IOException during cleanup is swallowed, so a folder that cannot be removed
                // leaves temporary files behind instead of failing the test.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        static string FindRoot()
        {
            // The search walks up from the test binaries until a folder holds JalbeRa.slnx, and
            // that folder becomes Root.
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "JalbeRa.slnx")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
