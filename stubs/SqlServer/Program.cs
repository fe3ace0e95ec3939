// Stand-in for SQL Server, which no machine here runs and no registry serves. It speaks TDS 7.4 on
// 127.0.0.1, as far as SqlClient needs it for JalbeRa (PRELOGIN without encryption, LOGIN7, SQL batches,
// sp_executesql, transactions), and keeps each database in the SQLite file DATA_FOLDER/<database>.db,
// made with the tables of Workspace.sql. It takes the one login it was started with.
// Start: dotnet run --project stubs/SqlServer -- PORT DATA_FOLDER USER PASSWORD
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.Error.WriteLine("usage: SqlServer PORT DATA_FOLDER USER PASSWORD");
            return 2;
        }
        var server = new Server(Path.GetFullPath(args[1]), args[2], args[3]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(server, client).Run()) { IsBackground = true }.Start();
        }
    }
}

class Server
{
    public readonly string DataFolder, User, Password;
    public readonly ConcurrentDictionary<int, Session> Sessions = new ConcurrentDictionary<int, Session>();
    readonly object createLock = new object();
    int lastSpid = 50;

    public Server(string dataFolder, string user, string password)
    {
        DataFolder = dataFolder;
        User = user;
        Password = password;
        Directory.CreateDirectory(dataFolder);
    }

    public int NextSpid() => Interlocked.Increment(ref lastSpid);

    /// <summary>Opens a database, creating a new one with the workspace tables.</summary>
    public SqliteConnection Open(string database)
    {
        string file = Path.Combine(DataFolder, database + ".db");
        var connection = new SqliteConnection("Data Source=" + file + ";Pooling=False");
        lock (createLock)
        {
            bool isNew = !File.Exists(file);
            connection.Open();
            if (isNew)
            {
                using var create = connection.CreateCommand();
                create.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Workspace.sql"));
                create.ExecuteNonQuery();
            }
        }
        return connection;
    }

    /// <summary>User databases in name order; ids 1 to 4 stand for the system databases.</summary>
    public List<string> Databases() =>
        Directory.GetFiles(DataFolder, "*.db").Select(Path.GetFileNameWithoutExtension)
            .Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
}

class Session
{
    readonly Server server;
    readonly TcpClient client;
    readonly TdsChannel channel;
    public int Spid;
    public string Login = "", Database = "master";
    public volatile bool Busy;
    SqliteConnection db;
    bool inTransaction;
    long transactionId;

    public Session(Server server, TcpClient client)
    {
        this.server = server;
        this.client = client;
        channel = new TdsChannel(client.GetStream());
    }

    public void Run()
    {
        try
        {
            (byte Type, byte Status, byte[] Payload)? message;
            while ((message = channel.Read()) != null)
            {
                var (type, status, payload) = message.Value;
                if ((status & (TdsChannel.StatusResetConnection | TdsChannel.StatusResetKeepTransaction)) != 0) Reset();
                Busy = true;
                try
                {
                    switch (type)
                    {
                        case TdsChannel.PreLogin: PreLogin(); break;
                        case TdsChannel.Login7: if (!Login7(payload)) return; break;
                        case TdsChannel.SqlBatch: SqlBatch(payload); break;
                        case TdsChannel.Rpc: Rpc(payload); break;
                        case TdsChannel.TransactionManager: TransactionManager(payload); break;
                        // Attention is answered at once without cancelling anything, because each
                        // request runs to its end before the next message is read; SQL Server
                        // stops the running batch.
                        case TdsChannel.Attention:
                            var attention = new TdsWriter();
                            attention.DoneToken(TdsWriter.Done, TdsWriter.DoneAttention, 0, 0);
                            channel.Write(TdsChannel.Reply, attention.ToArray());
                            break;
                    }
                }
                catch (Exception ex) when (!(ex is IOException))
                {
                    ReplyError(50000, 16, ex.Message, TdsWriter.Done);
                }
                finally { Busy = false; }
            }
        }
        catch (IOException) { }
        finally
        {
            server.Sessions.TryRemove(Spid, out _);
            if (inTransaction) Execute("ROLLBACK");
            db?.Dispose();
            client.Close();
        }
    }

    void Reset()
    {
        if (inTransaction) { Execute("ROLLBACK"); inTransaction = false; }
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (2: not supported, so no TLS), MARS off.
        var w = new TdsWriter();
        int offset = 3 * 5 + 1;
        w.Byte(0); w.Byte((byte)(offset >> 8)); w.Byte((byte)offset); w.Byte(0); w.Byte(6);
        w.Byte(1); w.Byte((byte)((offset + 6) >> 8)); w.Byte((byte)(offset + 6)); w.Byte(0); w.Byte(1);
        w.Byte(4); w.Byte((byte)((offset + 7) >> 8)); w.Byte((byte)(offset + 7)); w.Byte(0); w.Byte(1);
        w.Byte(0xFF);
        w.Bytes(new byte[] { 16, 0, 0, 1, 0, 0 });
        w.Byte(2);
        w.Byte(0);
        channel.Write(TdsChannel.Reply, w.ToArray());
    }

    bool Login7(byte[] p)
    {
        byte[] Raw(int at) => p.AsSpan(BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2).ToArray();
        string Field(int at) => Encoding.Unicode.GetString(Raw(at));
        int packetSize = BitConverter.ToInt32(p, 8);
        Login = Field(40);
        // The password comes scrambled: each byte's halves swapped, then XOR 0xA5.
        var clear = Raw(44).Select(b => { b ^= 0xA5; return (byte)((b << 4) | (b >> 4)); }).ToArray();
        string password = Encoding.Unicode.GetString(clear);
        string database = Field(68);
        var w = new TdsWriter();
        if (Login != server.User || password != server.Password)
        {
            ReplyError(18456, 14, "Login failed for user '" + Login + "'.", TdsWriter.Done);
            return false;
        }
        // A database that does not exist is created here with the Workspace.sql tables, whereas
        // SQL Server refuses a login whose requested database is missing.
        Database = database.Length > 0 ? database : "master";
        db = server.Open(Database);
        Spid = server.NextSpid();
        channel.Spid = Spid;
        server.Sessions[Spid] = this;
        w.EnvChange(1, Database, "master");
        w.EnvChange(7, TdsWriter.Collation, Array.Empty<byte>());
        w.EnvChange(4, packetSize.ToString(), channel.PacketSize.ToString());
        w.LoginAck("Microsoft SQL Server");
        w.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
        channel.Write(TdsChannel.Reply, w.ToArray());
        channel.PacketSize = packetSize;
        return true;
    }

    void SqlBatch(byte[] payload)
    {
        var r = new TdsReader(payload);
        r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(payload, r.Position, payload.Length - r.Position);
        Reply(sql, new List<(string, object)>(), false);
    }

    void Rpc(byte[] payload)
    {
        var r = new TdsReader(payload);
        r.SkipAllHeaders();
        int nameLength = r.UShort();
        string procedure = nameLength == 0xFFFF ? "#" + r.UShort() : r.Unicode(nameLength);
        r.UShort();
        var values = new List<(string Name, object Value)>();
        while (!r.AtEnd)
        {
            string name = r.BVarChar();
            r.Byte();
            values.Add((name, r.TypedValue()));
        }
        // Only sp_executesql, by name or by procedure id 10, is run; every other procedure gets
        // error 2812, even one that SQL Server has.
        if (procedure != "#10" && !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            ReplyError(2812, 16, "Could not find stored procedure '" + procedure + "'.", TdsWriter.DoneProc);
            return;
        }
        // sp_executesql: the statement, the declaration of the parameters, then their values.
        Reply(values[0].Value.ToString(), values.Skip(2).ToList(), true);
    }

    void Reply(string sql, List<(string Name, object Value)> parameters, bool procedure)
    {
        var w = new TdsWriter();
        byte doneToken = procedure ? TdsWriter.DoneInProc : TdsWriter.Done;
        try
        {
            using var command = db.CreateCommand();
            command.CommandText = TSql.ToSqlite(sql, Database, Environment.MachineName);
            if (command.CommandText.Contains("sys.", StringComparison.OrdinalIgnoreCase)) FillSystemViews();
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                var columns = Describe(reader, rows);
                w.ColumnMetadata(columns);
                foreach (var row in rows) w.Row(columns, row);
                w.DoneToken(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0xC1, rows.Count);
            } while (reader.NextResult());
            int affected = reader.RecordsAffected;
            if (procedure)
            {
                if (affected >= 0) w.DoneToken(TdsWriter.DoneInProc, TdsWriter.DoneMore | TdsWriter.DoneCount, 0, affected);
                w.ReturnStatus(0);
                w.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneFinal, 0xE0, 0);
            }
            else w.DoneToken(TdsWriter.Done, affected >= 0 ? TdsWriter.DoneCount : TdsWriter.DoneFinal, 0, Math.Max(affected, 0));
        }
        catch (Exception ex) when (ex is SqliteException || ex is FormatException)
        {
            var (number, message) = SqlServerError(ex.Message);
            ReplyError(number, 16, message, procedure ? TdsWriter.DoneProc : TdsWriter.Done);
            return;
        }
        channel.Write(TdsChannel.Reply, w.ToArray());
    }

    /// <summary>An ERROR token with SQL Server's number, then the closing DONE marked as failed.</summary>
    void ReplyError(int number, byte severity, string message, byte doneToken)
    {
        var w = new TdsWriter();
        w.Error(number, severity, message, Environment.MachineName);
        w.DoneToken(doneToken, TdsWriter.DoneError, 0, 0);
        channel.Write(TdsChannel.Reply, w.ToArray());
    }

    /// <summary>SQL Server's number and wording for the SQLite errors that JalbeRa can meet.</summary>
    static (int, string) SqlServerError(string sqlite)
    {
        // Only missing tables, missing columns and syntax errors get SQL Server numbers (208, 207,
        // 102); every other error is 50000 with SQLite's text, where SQL Server would give its own
        // number.
        var m = System.Text.RegularExpressions.Regex.Match(sqlite, @"no such (table|column): ([\w.]+)");
        if (m.Success)
            return m.Groups[1].Value == "table" ? (208, "Invalid object name '" + m.Groups[2].Value + "'.") : (207, "Invalid column name '" + m.Groups[2].Value + "'.");
        if (sqlite.Contains("syntax error") || sqlite.Contains("Incorrect syntax")) return (102, "Incorrect syntax: " + sqlite);
        return (50000, sqlite);
    }

    /// <summary>
    /// Types come from the returned values, not from the declared columns as in SQL Server, so they
    /// can change with the rows: an integer column whose values all fit in 32 bits is reported as
    /// int, and one holding 5000000000 as bigint.
    /// </summary>
    static List<Column> Describe(SqliteDataReader reader, List<object[]> rows)
    {
        var columns = new List<Column>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var values = rows.Select(row => row[i]).Where(v => v != null && !(v is DBNull)).ToList();
            ColumnKind kind;
            if (values.Any(v => v is byte[])) kind = ColumnKind.Binary;
            else if (values.Any(v => v is string)) kind = ColumnKind.Text;
            else if (values.Any(v => v is double)) kind = ColumnKind.Float;
            else if (values.Count > 0) kind = values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? ColumnKind.Int : ColumnKind.BigInt;
            else
            {
                string declared = "";
                try { declared = reader.GetDataTypeName(i).ToUpperInvariant(); } catch (Exception) { }
                kind = declared.Contains("INT") || declared == "BIT" ? ColumnKind.Int : declared.Contains("BLOB") ? ColumnKind.Binary : ColumnKind.Text;
            }
            string name = reader.GetName(i);
            // An unnamed expression has no name in SQL Server; SQLite names it with its text.
            columns.Add(new Column { Name = name.Length > 128 || name.Contains('(') ? "" : name, Kind = kind });
        }
        return columns;
    }

    /// <summary>sys.databases and sys.sysprocesses, from the data folder and the live sessions.</summary>
    void FillSystemViews()
    {
        using var command = db.CreateCommand();
        var sql = new StringBuilder();
        // These views have only these columns, far fewer than SQL Server's.
        if (!Exists("sys")) sql.Append("ATTACH ':memory:' AS sys; CREATE TABLE sys.databases (name TEXT, database_id INT); ")
            .Append("CREATE TABLE sys.sysprocesses (spid INT, dbid INT, loginame TEXT, cmd TEXT, status TEXT); ");
        sql.Append("DELETE FROM sys.databases; DELETE FROM sys.sysprocesses; ");
        var names = new List<string> { "master", "tempdb", "model", "msdb" };
        names.AddRange(server.Databases());
        for (int i = 0; i < names.Count; i++)
        {
            // Ids follow the name order of the files, so with master to msdb as 1 to 4 and Beta as
            // 5, adding Alpha moves Beta to 6; SQL Server keeps each database's id fixed.
            sql.Append("INSERT INTO sys.databases VALUES ($n" + i + ", " + (i + 1) + "); ");
            command.Parameters.AddWithValue("$n" + i, names[i]);
        }
        foreach (var session in server.Sessions.Values)
        {
            int dbid = names.FindIndex(n => n.Equals(session.Database, StringComparison.OrdinalIgnoreCase)) + 1;
            bool running = session == this;
            sql.Append("INSERT INTO sys.sysprocesses VALUES (" + session.Spid + ", " + dbid + ", $l" + session.Spid + ", '"
                + (running ? "SELECT" : session.Busy ? "EXECUTING" : "AWAITING COMMAND") + "', '" + (running || session.Busy ? "runnable" : "sleeping") + "'); ");
            command.Parameters.AddWithValue("$l" + session.Spid, session.Login);
        }
        command.CommandText = sql.ToString();
        command.ExecuteNonQuery();
    }

    bool Exists(string schema)
    {
        using var command = db.CreateCommand();
        command.CommandText = "SELECT count(*) FROM pragma_database_list WHERE name = $s";
        command.Parameters.AddWithValue("$s", schema);
        return (long)command.ExecuteScalar() > 0;
    }

    void TransactionManager(byte[] payload)
    {
        var r = new TdsReader(payload);
        r.SkipAllHeaders();
        int request = r.UShort();
        var w = new TdsWriter();
        var descriptor = BitConverter.GetBytes(transactionId);
        switch (request)
        {
            case 5: // begin
                Execute("BEGIN");
                inTransaction = true;
                transactionId = Spid * 1000000L + Environment.TickCount64 % 1000000 + 1;
                w.EnvChange(8, BitConverter.GetBytes(transactionId), Array.Empty<byte>());
                break;
            case 7: // commit
            case 8: // rollback
                if (inTransaction) Execute(request == 7 ? "COMMIT" : "ROLLBACK");
                inTransaction = false;
                w.EnvChange((byte)(request == 7 ? 9 : 10), Array.Empty<byte>(), descriptor);
                break;
            // Transaction manager requests other than begin, commit and rollback, which SQL Server
            // serves, get error 50000 here.
            default:
                ReplyError(50000, 16, "The transaction request " + request + " is not served by this stand-in.", TdsWriter.Done);
                return;
        }
        w.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
        channel.Write(TdsChannel.Reply, w.ToArray());
    }

    void Execute(string sql)
    {
        using var command = db.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
