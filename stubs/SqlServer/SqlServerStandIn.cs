// Stand-in for SQL Server, which can't be had on these machines: it speaks just enough of SQL Server's
// wire protocol (TDS 7.4) for System.Data.SqlClient and hands every statement it receives, with its
// parameters, to one in-memory SQLite database, so every answer is computed from the data.
// Start: dotnet run --project stubs/SqlServer -- <port> <sql file>...
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public static class SqlServerStandIn
{
    private const string ServerName = "SqlServerStandIn";
    private const byte IntN = 0x26, BitN = 0x68, DateTimeN = 0x6F, NVarChar = 0xE7;
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private static readonly DateTime SqlEpoch = new(1900, 1, 1);

    public static void Main(string[] args)
    {
        var listener = Start(int.Parse(args[0]), args[1..]);
        Console.WriteLine($"SQL Server stand-in listening on {listener.LocalEndpoint}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Runs the SQL files in order on a new in-memory database, then serves it on 127.0.0.1:port
    /// (0 picks a free port) to any number of connections.
    /// </summary>
    public static TcpListener Start(int port, params string[] sqlFiles)
    {
        // Every statement, from the SQL files and from clients, is run by SQLite, so it is parsed
        // as SQLite's dialect rather than T-SQL, and the data lasts only as long as the process.
        var db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        foreach (var file in sqlFiles)
        {
            using var command = db.CreateCommand();
            command.CommandText = File.ReadAllText(file);
            command.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, db));
            }
        });
        return listener;
    }

    private static void Serve(TcpClient client, SqliteConnection db)
    {
        using (client)
        {
            var stream = client.GetStream();
            try
            {
                while (ReadMessage(stream, out var type) is { } payload)
                {
                    var reply = new BinaryWriter(new MemoryStream());
                    // SQL batches and RPC calls start with ALL_HEADERS, whose first 4 bytes give its length.
                    var start = type is 0x01 or 0x03 ? BitConverter.ToInt32(payload, 0) : 0;
                    switch (type)
                    {
                        case 0x12: WritePreLoginReply(reply); break;
                        // Any login is acknowledged without looking at its user name or password,
                        // whereas SQL Server checks the credentials and can refuse the login.
                        case 0x10: WriteLoginReply(reply); break;
                        case 0x01: Execute(db, reply, Encoding.Unicode.GetString(payload, start, payload.Length - start), []); break;
                        case 0x03: ExecuteRpc(db, reply, new BinaryReader(new MemoryStream(payload, start, payload.Length - start))); break;
                        // Other message types, such as an attention that cancels a request, get no
                        // answer; Serve catches only IOException, so this exception ends the
                        // connection's task and the using block closes the socket.
                        default: throw new NotSupportedException($"TDS message type {type}");
                    }
                    WriteMessage(stream, ((MemoryStream)reply.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }
    }

    /// <summary>Reads the packets of one message; null when the client has closed the connection.</summary>
    private static byte[] ReadMessage(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8)
            {
                return null;
            }
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        }
        while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    private static void WriteMessage(Stream stream, byte[] payload)
    {
        byte packetId = 1;
        var offset = 0;
        do
        {
            var length = Math.Min(4096 - 8, payload.Length - offset);
            var last = offset + length == payload.Length;
            stream.Write([0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0]);
            stream.Write(payload, offset, length);
            offset += length;
        }
        while (offset < payload.Length);
    }

    private static void WritePreLoginReply(BinaryWriter reply)
    {
        // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID and MARS, then their data.
        byte[][] options = [[15, 0, 0x07, 0xD0, 0, 0], [0x02], [0], [0, 0, 0, 0], [0]];
        var offset = options.Length * 5 + 1;
        for (var token = 0; token < options.Length; token++)
        {
            reply.Write([(byte)token, (byte)(offset >> 8), (byte)offset, 0, (byte)options[token].Length]);
            offset += options[token].Length;
        }
        reply.Write((byte)0xFF);
        foreach (var option in options)
        {
            reply.Write(option);
        }
    }

    private static void WriteLoginReply(BinaryWriter reply)
    {
        // ENVCHANGE: the collation.
        reply.Write((byte)0xE3);
        reply.Write((ushort)(3 + Collation.Length));
        reply.Write((byte)7);
        reply.Write((byte)Collation.Length);
        reply.Write(Collation);
        reply.Write((byte)0);
        // LOGINACK: TDS 7.4.
        reply.Write((byte)0xAD);
        reply.Write((ushort)(1 + 4 + 1 + ServerName.Length * 2 + 4));
        reply.Write([0x01, 0x74, 0x00, 0x00, 0x04]);
        WriteBVarChar(reply, ServerName);
        reply.Write([15, 0, 0x07, 0xD0]);
        WriteDone(reply, 0, 0);
    }

    /// <summary>
    /// An sp_executesql call: the statement, the parameter declarations (not needed by SQLite), then
    /// the values by name.
    /// </summary>
    private static void ExecuteRpc(SqliteConnection db, BinaryWriter reply, BinaryReader request)
    {
        // SqlClient names sp_executesql by its procedure id, 10, after 0xFFFF.
        if (request.ReadUInt16() != 0xFFFF || request.ReadUInt16() != 10)
        {
            throw new NotSupportedException("Only sp_executesql is served");
        }
        request.ReadUInt16();
        var parameters = new List<(string Name, object Value)>();
        while (request.BaseStream.Position < request.BaseStream.Length)
        {
            var name = Encoding.Unicode.GetString(request.ReadBytes(request.ReadByte() * 2));
            request.ReadByte();
            parameters.Add((name, ReadValue(request)));
        }
        Execute(db, reply, (string)parameters[0].Value, parameters.Skip(2));
    }

    private static object ReadValue(BinaryReader request)
    {
        var type = request.ReadByte();
        if (type == NVarChar)
        {
            request.ReadBytes(2 + Collation.Length);
            var length = request.ReadUInt16();
            return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(request.ReadBytes(length));
        }
        request.ReadByte();
        var size = request.ReadByte();
        return (type, size) switch
        {
            (_, 0) => DBNull.Value,
            (IntN, 1) => request.ReadByte(),
            (IntN, 2) => request.ReadInt16(),
            (IntN, 4) => request.ReadInt32(),
            (IntN, 8) => request.ReadInt64(),
            (BitN, 1) => request.ReadByte() != 0,
            (DateTimeN, 8) => SqlEpoch.AddDays(request.ReadInt32()).AddTicks(request.ReadUInt32() * TimeSpan.TicksPerSecond / 300),
            _ => throw new NotSupportedException($"TDS type {type:X2} of {size} bytes"),
        };
    }

    private static void Execute(SqliteConnection db, BinaryWriter reply, string sql, IEnumerable<(string Name, object Value)> parameters)
    {
        // All connections share this one database, and their statements run one at a time under
        // this lock, unlike SQL Server, which runs sessions concurrently.
        lock (db)
        {
            try
            {
                using var command = db.CreateCommand();
                command.CommandText = sql;
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value);
                }
                using var reader = command.ExecuteReader();
                if (reader.FieldCount == 0)
                {
                    // Only the first result set of a batch is read and answered with a single
                    // DONE, while SQL Server returns every result set of a batch with several
                    // statements.
                    WriteDone(reply, 0x10, reader.RecordsAffected);
                    return;
                }
                var types = Enumerable.Range(0, reader.FieldCount).Select(i => TdsType(reader.GetDataTypeName(i))).ToArray();
                WriteColumns(reply, reader, types);
                var rows = 0;
                for (; reader.Read(); rows++)
                {
                    reply.Write((byte)0xD1);
                    for (var i = 0; i < types.Length; i++)
                    {
                        WriteValue(reply, reader, i, types[i]);
                    }
                }
                WriteDone(reply, 0x10, rows);
            }
            catch (SqliteException ex)
            {
                // Every SQLite failure is reported as error 50000, state 1, class 16, with
                // SQLite's message, not with the number SQL Server would give for the same fault.
                WriteError(reply, ex.Message);
                WriteDone(reply, 0x02, 0);
            }
        }
    }

    private static byte TdsType(string declaredType)
    {
        var type = declaredType.ToUpperInvariant();
        // The type comes only from the declared column type: INT, INTEGER and the like go out as
        // 4-byte int, and BIT and DATETIME as themselves. Anything else goes out as nvarchar text,
        // BIGINT and DECIMAL included, since "BIGINT" does not start with "INT".
        return type.StartsWith("INT") ? IntN : type == "BIT" ? BitN : type == "DATETIME" ? DateTimeN : NVarChar;
    }

    private static void WriteColumns(BinaryWriter reply, SqliteDataReader reader, byte[] types)
    {
        reply.Write((byte)0x81);
        reply.Write((ushort)types.Length);
        for (var i = 0; i < types.Length; i++)
        {
            reply.Write(0);
            reply.Write((ushort)0x0001);
            reply.Write(types[i]);
            switch (types[i])
            {
                case IntN: reply.Write((byte)4); break;
                case BitN: reply.Write((byte)1); break;
                case DateTimeN: reply.Write((byte)8); break;
                default: reply.Write((ushort)8000); reply.Write(Collation); break;
            }
            WriteBVarChar(reply, reader.GetName(i));
        }
    }

    private static void WriteValue(BinaryWriter reply, SqliteDataReader reader, int i, byte type)
    {
        var isNull = reader.IsDBNull(i);
        switch (type)
        {
            case NVarChar when isNull:
                reply.Write((ushort)0xFFFF);
                break;
            case NVarChar:
                var text = Encoding.Unicode.GetBytes(reader.GetString(i));
                reply.Write((ushort)text.Length);
                reply.Write(text);
                break;
            case var _ when isNull:
                reply.Write((byte)0);
                break;
            case IntN:
                reply.Write((byte)4);
                reply.Write(reader.GetInt32(i));
                break;
            case BitN:
                reply.Write((byte)1);
                reply.Write(reader.GetBoolean(i));
                break;
            case DateTimeN:
                var value = reader.GetDateTime(i);
                reply.Write((byte)8);
                reply.Write((value.Date - SqlEpoch).Days);
                reply.Write((uint)Math.Round(value.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
        }
    }

    private static void WriteError(BinaryWriter reply, string message)
    {
        reply.Write((byte)0xAA);
        reply.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + ServerName.Length * 2 + 1 + 4));
        reply.Write(50000);
        reply.Write((byte)1);
        reply.Write((byte)16);
        reply.Write((ushort)message.Length);
        reply.Write(Encoding.Unicode.GetBytes(message));
        WriteBVarChar(reply, ServerName);
        WriteBVarChar(reply, "");
        reply.Write(1);
    }

    private static void WriteDone(BinaryWriter reply, ushort status, long rowCount)
    {
        reply.Write((byte)0xFD);
        reply.Write(status);
        reply.Write((ushort)0);
        reply.Write(rowCount);
    }

    private static void WriteBVarChar(BinaryWriter writer, string text)
    {
        writer.Write((byte)text.Length);
        writer.Write(Encoding.Unicode.GetBytes(text));
    }
}
