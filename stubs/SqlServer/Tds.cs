// Stand-in for SQL Server (see Program.cs): the TDS 7.4 wire format, as far as SqlClient needs it.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads whole messages from the client and writes messages split into packets.</summary>
class TdsChannel
{
    public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    public const byte StatusEndOfMessage = 0x01, StatusResetConnection = 0x08, StatusResetKeepTransaction = 0x10;

    readonly Stream stream;
    public int PacketSize = 4096;
    public int Spid;

    public TdsChannel(Stream stream) { this.stream = stream; }

    /// <summary>The next message: its type, the status of its first packet and its payload; null at the end.</summary>
    public (byte Type, byte Status, byte[] Payload)? Read()
    {
        var payload = new MemoryStream();
        byte type = 0, firstStatus = 0;
        bool first = true;
        while (true)
        {
            var header = new byte[8];
            if (!Fill(header)) return null;
            int length = (header[2] << 8) | header[3];
            var body = new byte[length - 8];
            if (!Fill(body)) return null;
            if (first) { type = header[0]; firstStatus = header[1]; first = false; }
            payload.Write(body);
            if ((header[1] & StatusEndOfMessage) != 0) return (type, firstStatus, payload.ToArray());
        }
    }

    bool Fill(byte[] buffer)
    {
        int done = 0;
        while (done < buffer.Length)
        {
            int n = stream.Read(buffer, done, buffer.Length - done);
            if (n <= 0) return false;
            done += n;
        }
        return true;
    }

    public void Write(byte type, byte[] payload)
    {
        int room = PacketSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(room, payload.Length - offset);
            bool last = offset + n == payload.Length;
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = last ? StatusEndOfMessage : (byte)0;
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[4] = (byte)(Spid >> 8);
            packet[5] = (byte)Spid;
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
        stream.Flush();
    }
}

/// <summary>Reads the fields of a client message.</summary>
class TdsReader
{
    readonly byte[] data;
    public int Position;

    public TdsReader(byte[] data, int position = 0) { this.data = data; Position = position; }

    public bool AtEnd => Position >= data.Length;
    public byte Byte() => data[Position++];
    public ushort UShort() { var v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
    public long Long() { var v = BitConverter.ToInt64(data, Position); Position += 8; return v; }
    public byte[] Bytes(int n) { var v = data.AsSpan(Position, n).ToArray(); Position += n; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Unicode(Byte());
    public void SkipAllHeaders() => Position += BitConverter.ToInt32(data, Position);

    /// <summary>A PLP value: chunks after the total length, up to the zero terminator; null for PLP_NULL.</summary>
    public byte[] Plp()
    {
        if ((ulong)Long() == ulong.MaxValue) return null;
        var value = new MemoryStream();
        int chunk;
        while ((chunk = Int()) != 0) value.Write(Bytes(chunk));
        return value.ToArray();
    }

    /// <summary>One RPC parameter value after its TYPE_INFO, as SQLite takes it.</summary>
    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: // INTN, BITN, FLTN
                {
                    Byte();
                    int length = Byte();
                    if (length == 0) return DBNull.Value;
                    var bytes = Bytes(length);
                    if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes);
                    return length switch { 1 => (long)bytes[0], 2 => BitConverter.ToInt16(bytes), 4 => BitConverter.ToInt32(bytes), _ => BitConverter.ToInt64(bytes) };
                }
            case 0x30: case 0x32: return (long)Byte(); // INT1, BIT
            case 0x34: return (long)(short)UShort();
            case 0x38: return (long)Int();
            case 0x7F: return Long();
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
                {
                    int max = UShort();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text) Bytes(5);
                    byte[] bytes;
                    if (max == 0xFFFF) bytes = Plp();
                    else { int length = UShort(); bytes = length == 0xFFFF ? null : Bytes(length); }
                    if (bytes == null) return DBNull.Value;
                    if (!text) return bytes;
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                }
            // Any other parameter type, such as decimals, dates or GUIDs, ends the request with an
            // exception here, while SQL Server accepts them.
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not served by this stand-in");
        }
    }
}

/// <summary>Writes the tokens of a server reply.</summary>
class TdsWriter
{
    public const byte DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    // Latin1_General, case-insensitive, accent-sensitive: LCID 0x0409 and sort id 52.
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly MemoryStream buffer = new MemoryStream();
    readonly BinaryWriter w;

    public TdsWriter() { w = new BinaryWriter(buffer, Encoding.Unicode); }

    public byte[] ToArray() => buffer.ToArray();
    public void Byte(byte b) => w.Write(b);
    public void Bytes(byte[] b) => w.Write(b);
    public void UShort(int v) => w.Write((ushort)v);
    public void Int(int v) => w.Write(v);
    public void Long(long v) => w.Write(v);
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose body starts with its own two-byte length.</summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        var bytes = inner.ToArray();
        Byte(token);
        UShort(bytes.Length);
        Bytes(bytes);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Token(0xE3, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Token(0xE3, t => { t.Byte(type); t.Byte((byte)newValue.Length); t.Bytes(newValue); t.Byte((byte)oldValue.Length); t.Bytes(oldValue); });

    public void LoginAck(string program) => Token(0xAD, t =>
    {
        t.Byte(1);
        t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        t.BVarChar(program);
        t.Bytes(new byte[] { 16, 0, 0, 1 });
    });

    public void Error(int number, byte severity, string message, string server) => Token(0xAA, t =>
    {
        t.Int(number);
        // State and line number are fixed at 1 and the procedure name is left empty, while SQL
        // Server fills them from the failing statement.
        t.Byte(1);
        t.Byte(severity);
        t.UsVarChar(message);
        t.BVarChar(server);
        t.BVarChar("");
        t.Int(1);
    });

    public void DoneToken(byte token, byte status, int command, long rows)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(rows);
    }

    public void ReturnStatus(int value) { Byte(0x79); Int(value); }

    public void ColumnMetadata(IList<Column> columns)
    {
        Byte(0x81);
        UShort(columns.Count);
        foreach (var column in columns)
        {
            Int(0);
            // Every column is flagged nullable and described by one of five kinds, with text
            // always sent as NVARCHAR(MAX) and binary as VARBINARY(MAX). SQL Server instead
            // reports each column's declared type, length and nullability.
            UShort(0x0001); // nullable
            switch (column.Kind)
            {
                case ColumnKind.Int: Byte(0x26); Byte(4); break;
                case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                case ColumnKind.Binary: Byte(0xA5); UShort(0xFFFF); break;
                default: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
            }
            BVarChar(column.Name);
        }
    }

    public void Row(IList<Column> columns, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            object value = values[i];
            bool isNull = value == null || value is DBNull;
            switch (columns[i].Kind)
            {
                case ColumnKind.Int:
                    if (isNull) Byte(0); else { Byte(4); Int(Convert.ToInt32(value)); }
                    break;
                case ColumnKind.BigInt:
                    if (isNull) Byte(0); else { Byte(8); Long(Convert.ToInt64(value)); }
                    break;
                case ColumnKind.Float:
                    if (isNull) Byte(0); else { Byte(8); w.Write(Convert.ToDouble(value)); }
                    break;
                case ColumnKind.Binary:
                    Plp(isNull ? null : value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value)));
                    break;
                default:
                    Plp(isNull ? null : Encoding.Unicode.GetBytes(value is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
            }
        }
    }

    void Plp(byte[] value)
    {
        if (value == null) { Long(-1); return; }
        Long(value.Length);
        if (value.Length > 0) { Int(value.Length); Bytes(value); }
        Int(0);
    }
}

enum ColumnKind { Int, BigInt, Float, Text, Binary }

class Column
{
    public string Name;
    public ColumnKind Kind;
}
