// Stand-in for SQL Server: one client connection. Reads TDS messages, answers PRELOGIN and
// LOGIN7, runs SQL batches, sp_executesql calls and bulk loads, and writes the result tokens.
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

internal sealed class Session(Databases databases, string database)
{
    private const int PacketSize = 4096;
    private string _database = database;
    private string _loginDatabase = database;
    private string? _bulkTable;

    public void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            try
            {
                while (ReadMessage(stream) is var (type, status, payload))
                {
                    var w = new TokenWriter();
                    if ((status & 0x18) != 0) _database = _loginDatabase;
                    switch (type)
                    {
                        case 0x12: Write(stream, PreLoginResponse()); continue;
                        case 0x10: Login(payload, w); break;
                        case 0x01: Batch(payload, w); break;
                        case 0x03: Rpc(payload, w); break;
                        case 0x07: BulkLoad(payload, w); break;
                        case 0x06: w.Done(0xFD, 0x0020, 0, 0); break;
                        default: w.Error(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect."); w.Done(0xFD, 2, 0, 0); break;
                    }
                    Write(stream, w.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
        }
    }

    private static (byte Type, byte Status, byte[] Payload)? ReadMessage(Stream stream)
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!ReadExactly(stream, header)) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(stream, body)) return null;
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return (type, status, payload.ToArray());
        }
    }

    private static bool ReadExactly(Stream stream, byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    private static void Write(Stream stream, byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + chunk >= data.Length;
            var packet = new byte[chunk + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((chunk + 8) >> 8);
            packet[3] = (byte)(chunk + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, chunk);
            stream.Write(packet);
            offset += chunk;
        } while (offset < data.Length);
        stream.Flush();
    }

    /// <summary>Version, then encryption "not supported", so the client logs in without TLS.</summary>
    private static byte[] PreLoginResponse()
    {
        byte[] version = [16, 0, 0x10, 0x00, 0, 0];
        var ms = new MemoryStream();
        void Option(byte token, int offset, int length)
        {
            ms.WriteByte(token); ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(length >> 8)); ms.WriteByte((byte)length);
        }
        const int dataStart = 3 * 5 + 1;
        Option(0x00, dataStart, 6);
        Option(0x01, dataStart + 6, 1);
        Option(0x04, dataStart + 7, 1);
        ms.WriteByte(0xFF);
        ms.Write(version);
        ms.WriteByte(0x02);
        ms.WriteByte(0x00);
        return ms.ToArray();
    }

    private void Login(byte[] p, TokenWriter w)
    {
        string Field(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        var requested = Field(68);
        var db = string.IsNullOrEmpty(requested) ? "master" : requested;
        if (!databases.Exists(db))
        {
            w.Error(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11);
            w.Done(0xFD, 0x0002, 0, 0);
            return;
        }
        _database = _loginDatabase = db;
        w.EnvChange(1, db, "master");
        w.CollationEnvChange();
        w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        w.LoginAck();
        w.Done(0xFD, 0, 0, 0);
    }

    private static int SkipAllHeaders(byte[] p) => BitConverter.ToInt32(p, 0);

    private void Batch(byte[] p, TokenWriter w)
    {
        var start = SkipAllHeaders(p);
        Run(Encoding.Unicode.GetString(p, start, p.Length - start), new Dictionary<string, object?>(), false, w);
    }

    private void Rpc(byte[] p, TokenWriter w)
    {
        using var r = new BinaryReader(new MemoryStream(p, SkipAllHeaders(p), p.Length - SkipAllHeaders(p)), Encoding.Unicode);
        var nameLength = r.ReadUInt16();
        var proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var values = new List<(string Name, object? Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var name = ValueReader.BVarChar(r);
            r.ReadByte();
            values.Add((name, ValueReader.ReadValue(r, ValueReader.ReadTypeInfo(r))));
        }
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            w.Error(2812, $"Could not find stored procedure '{proc}'.");
            w.Done(0xFE, 0x0002, 0, 0);
            return;
        }
        var parameters = values.Skip(2).ToDictionary(v => v.Name.TrimStart('@').ToLowerInvariant(), v => v.Value);
        Run((string)values[0].Value!, parameters, true, w);
    }

    /// <summary>Runs a batch and ends the response as a batch (DONE) or a procedure (DONEPROC).</summary>
    private void Run(string sql, Dictionary<string, object?> parameters, bool rpc, TokenWriter w)
    {
        try
        {
            lock (databases.Gate) Execute(sql, parameters, rpc, w);
            if (rpc) { w.ReturnStatus(0); w.Done(0xFE, 0, 0xE0, 0); }
            else w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception ex)
        {
            w.Error(ex is SqlError e ? e.Number : 50000, ex.Message);
            w.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x0002, 0, 0);
        }
    }

    private static readonly Regex BulkMetadata = new(@"SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(.+?)\s+SET\s+FMTONLY\s+OFF", RegexOptions.IgnoreCase);
    private static readonly Regex InsertBulk = new(@"^\s*insert\s+bulk\s+(\S+)", RegexOptions.IgnoreCase);

    /// <summary>Runs each statement of a batch, writing a result set or a row count for each.</summary>
    public void Execute(string sql, Dictionary<string, object?> parameters, bool rpc, TokenWriter w)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        if (BulkMetadata.Match(sql) is { Success: true } bulk)
        {
            WriteBulkMetadata(Translator.TableName(bulk.Groups[1].Value), w);
            return;
        }
        if (InsertBulk.Match(sql) is { Success: true } insert)
        {
            _bulkTable = Translator.TableName(insert.Groups[1].Value);
            return;
        }
        var literals = new List<string>();
        foreach (var statement in Translator.Split(sql, literals))
            ExecuteStatement(statement, literals, parameters, done, w);
    }

    private void ExecuteStatement(string statement, List<string> literals, Dictionary<string, object?> parameters, byte done, TokenWriter w)
    {
        Match m;
        if ((m = Regex.Match(statement, @"^USE\s+(.+)$", RegexOptions.IgnoreCase)).Success)
        {
            var db = Translator.TableName(Translator.Restore(m.Groups[1].Value, literals));
            if (!databases.Exists(db)) throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            w.EnvChange(1, db, _database);
            _database = db;
            w.Done(done, 0x0001, 0, 0);
        }
        else if ((m = Regex.Match(statement, @"^CREATE\s+DATABASE\s+(\[[^\]]+\]|\S+)", RegexOptions.IgnoreCase)).Success)
        {
            databases.Create(Translator.TableName(m.Groups[1].Value));
            w.Done(done, 0x0001, 0, 0);
        }
        else if (Regex.IsMatch(statement, @"^SET\s", RegexOptions.IgnoreCase))
        {
            w.Done(done, 0x0001, 0, 0);
        }
        else if (Translator.SplitIf(statement) is var (condition, then))
        {
            var test = Translator.ToSqlite($"SELECT CASE WHEN {condition} THEN 1 ELSE 0 END", literals, _database, databases.Names());
            if (Convert.ToInt64(Command(test, parameters).ExecuteScalar()) == 1)
                ExecuteStatement(then, literals, parameters, done, w);
            else
                w.Done(done, 0x0001, 0, 0);
        }
        else
        {
            var text = Translator.ToSqlite(statement, literals, _database, databases.Names());
            using var reader = Command(text, parameters).ExecuteReader();
            if (reader.FieldCount == 0)
            {
                reader.Close();
                var count = Math.Max(0, reader.RecordsAffected);
                w.Done(done, 0x0011, 0xC3, count);
                return;
            }
            var rows = new List<object?[]>();
            var declared = new string?[reader.FieldCount];
            while (reader.Read())
            {
                var row = new object?[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    if (row[i] != null && declared[i] == null) declared[i] = reader.GetDataTypeName(i);
                }
                rows.Add(row);
            }
            var columns = Enumerable.Range(0, reader.FieldCount).Select(i =>
                Column.From(reader.GetName(i), declared[i] ?? DeclaredType(reader, i), rows.Select(r => r[i]).FirstOrDefault(v => v != null))).ToList();
            w.ColMetadata(columns);
            foreach (var row in rows) w.Row(columns, row);
            w.Done(done, 0x0011, 0xC1, rows.Count);
        }
    }

    private static string? DeclaredType(SqliteDataReader reader, int i)
    {
        try { return reader.GetDataTypeName(i); }
        catch (InvalidOperationException) { return null; }
    }

    private SqliteCommand Command(string text, Dictionary<string, object?> parameters)
    {
        var cmd = databases.Open(_database).CreateCommand();
        cmd.CommandText = text;
        foreach (Match p in Regex.Matches(text, @"(?<!@)@(\w+)"))
        {
            var name = p.Groups[1].Value;
            // A name that no parameter has may stand inside a string literal; SQLite reports a
            // parameter that is really missing.
            if (cmd.Parameters.Contains("@" + name) || !parameters.TryGetValue(name, out var value)) continue;
            cmd.Parameters.AddWithValue("@" + name, TokenWriter.ToSqlite(value));
        }
        return cmd;
    }

    /// <summary>
    /// SqlBulkCopy's metadata query: the transaction count, the table's columns without rows, and
    /// one collation row per column.
    /// </summary>
    private void WriteBulkMetadata(string table, TokenWriter w)
    {
        var columns = new List<Column>();
        using (var cmd = databases.Open(_database).CreateCommand())
        {
            cmd.CommandText = "SELECT name, type, pk FROM pragma_table_info(@t)";
            cmd.Parameters.AddWithValue("@t", table);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                columns.Add(Column.From(reader.GetString(0), reader.GetString(1), null) with
                {
                    Identity = reader.GetInt64(2) == 1 && reader.GetString(1).Equals("INTEGER", StringComparison.OrdinalIgnoreCase)
                });
        }
        if (columns.Count == 0) throw new SqlError(208, $"Invalid object name '{table}'.");

        Column[] count = [new("", Kind.Int)];
        w.ColMetadata(count); w.Row(count, [0]); w.Done(0xFD, 0x0011, 0xC1, 1);
        w.ColMetadata(columns); w.Done(0xFD, 0x0011, 0xC1, 0);
        Column[] collations = [new("colid", Kind.Int), new("name", Kind.NVarChar), new("tds_collation", Kind.NVarChar), new("collation_name", Kind.NVarChar)];
        w.ColMetadata(collations);
        for (int i = 0; i < columns.Count; i++)
            w.Row(collations, [i + 1, columns[i].Name, null, columns[i].Kind == Kind.NVarChar ? "SQL_Latin1_General_CP1_CI_AS" : null]);
        w.Done(0xFD, 0x0011, 0xC1, columns.Count);
    }

    /// <summary>The rows of an "insert bulk": column metadata, rows, DONE.</summary>
    private void BulkLoad(byte[] p, TokenWriter w)
    {
        using var r = new BinaryReader(new MemoryStream(p), Encoding.Unicode);
        try
        {
            if (_bulkTable == null || r.ReadByte() != 0x81) throw new SqlError(4804, "The bulk load has no insert bulk statement before it.");
            var names = new List<string>();
            var types = new List<TypeInfo>();
            var count = r.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                r.ReadUInt32(); r.ReadUInt16();
                types.Add(ValueReader.ReadTypeInfo(r));
                names.Add(ValueReader.BVarChar(r));
            }
            int inserted = 0;
            lock (databases.Gate)
            {
                var conn = databases.Open(_database);
                using var tx = conn.BeginTransaction();
                while (r.ReadByte() == 0xD1)
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = $"INSERT INTO \"{_bulkTable}\" ({string.Join(", ", names.Select(n => $"\"{n}\""))}) " +
                                      $"VALUES ({string.Join(", ", names.Select((_, i) => "@p" + i))})";
                    for (int i = 0; i < names.Count; i++)
                        cmd.Parameters.AddWithValue("@p" + i, TokenWriter.ToSqlite(ValueReader.ReadValue(r, types[i])));
                    inserted += cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
            w.Done(0xFD, 0x0010, 0xC3, inserted);
        }
        catch (Exception ex)
        {
            w.Error(ex is SqlError e ? e.Number : 4861, ex.Message);
            w.Done(0xFD, 0x0002, 0, 0);
        }
        finally
        {
            _bulkTable = null;
        }
    }
}
