// Stand-in for SQL Server: the TDS tokens it writes and the typed values it reads and writes.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

internal enum Kind { Int, BigInt, TinyInt, Bit, Decimal, Float, DateTime, Date, Guid, NVarChar }

/// <summary>A result column: its name, SQL Server type and (for decimals) scale.</summary>
internal sealed record Column(string Name, Kind Kind, byte Scale = 0, bool Identity = false, bool Max = false)
{
    private static readonly Regex DateText = new(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$");

    /// <summary>
    /// The SQL Server type for a column: from its declared type when SQLite knows one, else from
    /// the value (text in the stored date format is a datetime).
    /// </summary>
    public static Column From(string name, string? declared, object? sample)
    {
        var d = (declared ?? "").ToUpperInvariant();
        if (d == "TEXT" && sample is string s && DateText.IsMatch(s)) return new(name, Kind.DateTime);
        if (d.Contains("BIGINT")) return new(name, Kind.BigInt);
        if (d.Contains("TINYINT")) return new(name, Kind.TinyInt);
        // SQL Server types a column by its declaration alone; here an INT column whose sample is
        // outside the int range is reported as bigint.
        if (d.Contains("INT")) return new(name, sample is long l && (l > int.MaxValue || l < int.MinValue) ? Kind.BigInt : Kind.Int);
        if (d.StartsWith("BIT")) return new(name, Kind.Bit);
        if (d.Contains("DEC") || d.Contains("NUMERIC") || d.Contains("MONEY"))
        {
            var m = Regex.Match(d, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
            return new(name, Kind.Decimal, m.Success ? byte.Parse(m.Groups[1].Value) : (byte)(d.Contains("MONEY") ? 4 : 0));
        }
        if (d.Contains("FLOA") || d.Contains("REAL") || d.Contains("DOUB")) return new(name, Kind.Float);
        if (d.Contains("DATETIME")) return new(name, Kind.DateTime);
        if (d.StartsWith("DATE")) return new(name, Kind.Date);
        if (d.Contains("UNIQUEIDENTIFIER")) return new(name, Kind.Guid);
        return new(name, Kind.NVarChar, Max: sample is string t && t.Length > 4000);
    }
}

/// <summary>Builds the tokens of one server response.</summary>
internal sealed class TokenWriter
{
    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private readonly MemoryStream _ms = new();
    private readonly BinaryWriter _w;

    public TokenWriter() => _w = new BinaryWriter(_ms, Encoding.Unicode);

    public byte[] ToArray() => _ms.ToArray();

    public void BVarChar(string s) { _w.Write((byte)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

    public void UsVarChar(string s) { _w.Write((ushort)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, ushort status, ushort curCmd, long rows)
    {
        _w.Write(token); _w.Write(status); _w.Write(curCmd); _w.Write(rows);
    }

    public void ReturnStatus(int value) { _w.Write((byte)0x79); _w.Write(value); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        _w.Write((byte)0xE3);
        _w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
        _w.Write(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void CollationEnvChange()
    {
        _w.Write((byte)0xE3); _w.Write((ushort)8); _w.Write((byte)7);
        _w.Write((byte)5); _w.Write(Collation); _w.Write((byte)0);
    }

    public void Error(int number, string message, byte severity = 16)
    {
        const string server = "StandIn";
        _w.Write((byte)0xAA);
        _w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
        // State, line number and procedure are fixed (1, 1 and empty), whereas SQL Server reports
        // where in the batch the error arose.
        _w.Write(number); _w.Write((byte)1); _w.Write(severity);
        UsVarChar(message); BVarChar(server); BVarChar(""); _w.Write(1);
    }

    public void LoginAck()
    {
        const string name = "Microsoft SQL Server";
        _w.Write((byte)0xAD);
        _w.Write((ushort)(1 + 4 + 1 + 2 * name.Length + 4));
        _w.Write((byte)1);
        _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(name);
        _w.Write(new byte[] { 16, 0, 0x10, 0x00 });
    }

    public void ColMetadata(IReadOnlyList<Column> columns)
    {
        _w.Write((byte)0x81);
        _w.Write((ushort)columns.Count);
        foreach (var c in columns)
        {
            _w.Write(0);
            _w.Write((ushort)(0x0001 | 0x0008 | (c.Identity ? 0x0010 : 0)));
            switch (c.Kind)
            {
                case Kind.Int: _w.Write((byte)0x26); _w.Write((byte)4); break;
                case Kind.BigInt: _w.Write((byte)0x26); _w.Write((byte)8); break;
                case Kind.TinyInt: _w.Write((byte)0x26); _w.Write((byte)1); break;
                case Kind.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
                case Kind.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                // Precision is always sent as 38, while SQL Server sends the column's declared
                // precision.
                case Kind.Decimal: _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write((byte)38); _w.Write(c.Scale); break;
                case Kind.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                case Kind.Date: _w.Write((byte)0x28); break;
                case Kind.Guid: _w.Write((byte)0x24); _w.Write((byte)16); break;
                // Every non-Max string column is sent as 8000 bytes long whatever its declared
                // length, unlike SQL Server.
                default: _w.Write((byte)0xE7); _w.Write((ushort)(c.Max ? 0xFFFF : 8000)); _w.Write(Collation); break;
            }
            BVarChar(c.Name);
        }
    }

    public void Row(IReadOnlyList<Column> columns, object?[] values)
    {
        _w.Write((byte)0xD1);
        for (int i = 0; i < columns.Count; i++) Value(columns[i], values[i]);
    }

    private static readonly DateTime Epoch1900 = new(1900, 1, 1);

    private void Value(Column c, object? v)
    {
        if (v is null or DBNull)
        {
            if (c.Kind == Kind.NVarChar) { if (c.Max) _w.Write(ulong.MaxValue); else _w.Write((ushort)0xFFFF); }
            else _w.Write((byte)0);
            return;
        }
        var inv = CultureInfo.InvariantCulture;
        switch (c.Kind)
        {
            case Kind.Int: _w.Write((byte)4); _w.Write(Convert.ToInt32(v, inv)); break;
            case Kind.BigInt: _w.Write((byte)8); _w.Write(Convert.ToInt64(v, inv)); break;
            case Kind.TinyInt: _w.Write((byte)1); _w.Write(Convert.ToByte(v, inv)); break;
            case Kind.Bit: _w.Write((byte)1); _w.Write((byte)(Convert.ToInt64(v, inv) != 0 ? 1 : 0)); break;
            case Kind.Float: _w.Write((byte)8); _w.Write(Convert.ToDouble(v, inv)); break;
            case Kind.Decimal:
            {
                var scaled = decimal.Truncate(Math.Round(Convert.ToDecimal(v, inv), c.Scale) * Pow10(c.Scale));
                var bits = decimal.GetBits(scaled);
                _w.Write((byte)17); _w.Write((byte)(scaled < 0 ? 0 : 1));
                _w.Write(bits[0]); _w.Write(bits[1]); _w.Write(bits[2]); _w.Write(0);
                break;
            }
            case Kind.DateTime:
            {
                var dt = ToDateTime(v);
                _w.Write((byte)8); _w.Write((dt.Date - Epoch1900).Days);
                _w.Write((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            }
            case Kind.Date: _w.Write((byte)3); Days3(ToDateTime(v)); break;
            case Kind.Guid: _w.Write((byte)16); _w.Write((v is byte[] b ? new Guid(b) : Guid.Parse(v.ToString()!)).ToByteArray()); break;
            default:
            {
                var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, inv)!);
                if (c.Max)
                {
                    _w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { _w.Write(bytes.Length); _w.Write(bytes); }
                    _w.Write(0);
                }
                else { _w.Write((ushort)bytes.Length); _w.Write(bytes); }
                break;
            }
        }
    }

    private void Days3(DateTime dt)
    {
        var days = (dt.Date - DateTime.MinValue).Days;
        _w.Write((byte)days); _w.Write((byte)(days >> 8)); _w.Write((byte)(days >> 16));
    }

    private static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }

    public static DateTime ToDateTime(object v) =>
        v is DateTime d ? d : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);

    /// <summary>How a value is kept in SQLite: dates in one text format, decimals as numbers.</summary>
    public static object? ToSqlite(object? v) => v switch
    {
        null => DBNull.Value,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        decimal m => (double)m,
        bool b => b ? 1 : 0,
        Guid g => g.ToString().ToUpperInvariant(),
        _ => v
    };
}

/// <summary>The type part of a parameter or a bulk-load column, as the client sends it.</summary>
internal sealed record TypeInfo(byte Type, int Length, byte Scale);

/// <summary>Reads the client's typed values (RPC parameters and bulk-load rows).</summary>
internal static class ValueReader
{
    public static string BVarChar(BinaryReader r) => Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));

    public static TypeInfo ReadTypeInfo(BinaryReader r)
    {
        var t = r.ReadByte();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E:
                return new(t, r.ReadByte(), 0);
            case 0x6A: case 0x6C:
            {
                var len = r.ReadByte(); r.ReadByte();
                return new(t, len, r.ReadByte());
            }
            case 0x2A: case 0x29: case 0x2B: return new(t, 0, r.ReadByte());
            case 0x28: return new(t, 3, 0);
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
            {
                var len = r.ReadUInt16(); r.ReadBytes(5);
                return new(t, len, 0);
            }
            case 0xA5: case 0xAD: return new(t, r.ReadUInt16(), 0);
            case 0x30: return new(t, -1, 0);
            case 0x32: return new(t, -1, 0);
            case 0x34: return new(t, -2, 0);
            case 0x38: return new(t, -4, 0);
            case 0x7F: case 0x3E: case 0x3D: return new(t, -8, 0);
            // Type codes not listed here raise error 8009 in this stub; SQL Server reads further
            // types.
            default: throw new SqlError(8009, $"The stand-in does not read TDS type 0x{t:X2}.");
        }
    }

    public static object? ReadValue(BinaryReader r, TypeInfo ti)
    {
        switch (ti.Type)
        {
            case 0x30: return r.ReadByte();
            case 0x32: return r.ReadByte() != 0;
            case 0x34: return r.ReadInt16();
            case 0x38: return r.ReadInt32();
            case 0x7F: return r.ReadInt64();
            case 0x3E: return r.ReadDouble();
            case 0x3D: return DateTimeValue(r, 8);
            case 0x26:
                return r.ReadByte() switch { 0 => null, 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            case 0x68: { var n = r.ReadByte(); return n == 0 ? null : r.ReadByte() != 0; }
            case 0x6D: return r.ReadByte() switch { 0 => null, 4 => (double)r.ReadSingle(), _ => r.ReadDouble() };
            case 0x6F: { var n = r.ReadByte(); return n == 0 ? null : DateTimeValue(r, n); }
            case 0x24: { var n = r.ReadByte(); return n == 0 ? null : new Guid(r.ReadBytes(16)); }
            case 0x6A: case 0x6C:
            {
                var n = r.ReadByte();
                if (n == 0) return null;
                var positive = r.ReadByte() == 1;
                var bytes = r.ReadBytes(n - 1).Concat(new byte[16]).ToArray();
                return new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), !positive, ti.Scale);
            }
            case 0x28: { var n = r.ReadByte(); return n == 0 ? null : DateTime.MinValue.AddDays(Days3(r)); }
            case 0x2A:
            {
                var n = r.ReadByte();
                if (n == 0) return null;
                long units = 0;
                for (int i = 0; i < n - 3; i++) units |= (long)r.ReadByte() << (8 * i);
                var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - ti.Scale));
                return DateTime.MinValue.AddDays(Days3(r)).Add(time);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                byte[]? bytes;
                if (ti.Length == 0xFFFF) bytes = ReadPlp(r);
                else { var n = r.ReadUInt16(); bytes = n == 0xFFFF ? null : r.ReadBytes(n); }
                if (bytes == null) return null;
                if (ti.Type is 0xA5 or 0xAD) return bytes;
                return ti.Type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            }
            default: throw new SqlError(8009, $"The stand-in does not read TDS type 0x{ti.Type:X2}.");
        }
    }

    private static byte[]? ReadPlp(BinaryReader r)
    {
        var total = r.ReadUInt64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (var chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32()) ms.Write(r.ReadBytes((int)chunk));
        return ms.ToArray();
    }

    private static int Days3(BinaryReader r) => r.ReadByte() | r.ReadByte() << 8 | r.ReadByte() << 16;

    private static DateTime DateTimeValue(BinaryReader r, int length) => length == 4
        ? new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
        : new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
}
