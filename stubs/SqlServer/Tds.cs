// Stand-in for SQL Server: TDS encoding and decoding (tokens written, RPC parameter values read, result column types).
using System.Globalization;
using System.Numerics;
using System.Text;

// Token stream writer (little-endian).
sealed class Tds
{
    readonly MemoryStream ms = new MemoryStream();
    public Tds B(int v) { ms.WriteByte((byte)v); return this; }
    public Tds U16(int v) { ms.Write(BitConverter.GetBytes((ushort)v)); return this; }
    public Tds I32(int v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public Tds I64(long v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public Tds Raw(byte[] b) { ms.Write(b); return this; }
    public byte[] ToArray() => ms.ToArray();
    public static byte[] BStr(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    public void Done(int token, int status, int cmd, long count) => B(token).U16(status).U16(cmd).I64(count);
    public void EnvChange(int type, byte[] newValue, byte[] oldValue) => B(0xE3).U16(1 + newValue.Length + oldValue.Length).B(type).Raw(newValue).Raw(oldValue);

    public void Error(int number, int cls, string message, string proc)
    {
        if (message.Length > 4000) message = message[..4000];
        var body = new Tds().I32(number).B(1).B(cls).U16(message.Length).Raw(Encoding.Unicode.GetBytes(message))
            .Raw(BStr("SQLSTUB")).Raw(BStr(proc.Length > 128 ? proc[..128] : proc)).I32(1).ToArray();
        B(0xAA).U16(body.Length).Raw(body);
    }
}

// A result column: its TYPE_INFO and how a value is written in a ROW. All columns are nullable.
sealed class Column
{
    char kind; int scale;
    public byte[] TypeInfo;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static Column For(Type t, int scale, IEnumerable<object> values)
    {
        char k = t == typeof(int) || t == typeof(short) || t == typeof(sbyte) || t == typeof(byte) || t == typeof(ushort) ? 'i'
            : t == typeof(long) || t == typeof(uint) || t == typeof(ulong) || (t == typeof(decimal) && scale == 0) ? 'l'
            : t == typeof(bool) ? 'b' : t == typeof(double) || t == typeof(float) ? 'f' : t == typeof(decimal) ? 'm'
            : t == typeof(DateTime) ? 'd' : t == typeof(byte[]) ? 'x'
            : values.Any(v => v is not DBNull && Str(v).Length > 4000) ? 'S' : 's';
        scale = Math.Min(scale, 18);
        byte[] info = k switch
        {
            'i' => new byte[] { 0x26, 4 }, 'l' => new byte[] { 0x26, 8 }, 'b' => new byte[] { 0x68, 1 }, 'f' => new byte[] { 0x6D, 8 },
            'm' => new byte[] { 0x6A, 17, 38, (byte)scale }, 'd' => new byte[] { 0x6F, 8 }, 'x' => new byte[] { 0xA5, 0xFF, 0xFF },
            'S' => new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray(),
            _ => new byte[] { 0xE7, 0x40, 0x1F }.Concat(Collation).ToArray() // NVARCHAR(4000)
        };
        return new Column { kind = k, scale = scale, TypeInfo = info };
    }

    static string Str(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);

    public void Write(Tds o, object v)
    {
        if (v is null or DBNull)
        {
            if (kind == 's') o.U16(0xFFFF); else if (kind == 'S' || kind == 'x') o.I64(-1); else o.B(0);
            return;
        }
        switch (kind)
        {
            case 'i': o.B(4).I32(Convert.ToInt32(v)); break;
            case 'l': o.B(8).I64(Convert.ToInt64(v)); break;
            case 'b': o.B(1).B((bool)v ? 1 : 0); break;
            case 'f': o.B(8).Raw(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case 'm':
                var n = new BigInteger(Math.Round((decimal)v * Reader.Pow10(scale)));
                var mag = BigInteger.Abs(n).ToByteArray();
                o.B(17).B(n.Sign >= 0 ? 1 : 0).Raw(mag).Raw(new byte[16 - mag.Length]);
                break;
            case 'd':
                var d = (DateTime)v;
                int days = (d.Date - Reader.Base1900).Days;
                long t = (long)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0);
                if (t >= 25920000) { days++; t = 0; }
                o.B(8).I32(days).I32((int)t);
                break;
            case 's': var s = Encoding.Unicode.GetBytes(Str(v)); o.U16(s.Length).Raw(s); break;
            default: // PLP: total length, one chunk, terminator
                var b = kind == 'x' ? (byte[])v : Encoding.Unicode.GetBytes(Str(v));
                o.I64(b.Length);
                if (b.Length > 0) o.I32(b.Length).Raw(b);
                o.I32(0);
                break;
        }
    }
}

// TYPE_INFO of a parameter or TVP column; T is the TDS type byte.
sealed class Col
{
    public int T, Len, Scale;
    public Tvp Tvp;
    public string SqlType => T switch
    {
        0x26 or 0x30 or 0x34 or 0x38 => Len == 8 ? "BIGINT" : "INT",
        0x7F => "BIGINT",
        0x68 or 0x32 => "TINYINT(1)",
        0xA7 or 0xAF or 0xE7 or 0xEF => Len == 0xFFFF ? "LONGTEXT" : "TEXT",
        0x6F or 0x3D or 0x3A or 0x2A or 0x2B => "DATETIME",
        0x28 => "DATE",
        0xA5 or 0xAD => "LONGBLOB",
        0x6A or 0x6C or 0x6D or 0x3B or 0x3E or 0x6E or 0x3C or 0x7A => "DOUBLE",
        _ => "TEXT"
    };
}

sealed class Tvp
{
    public List<Col> Cols = new List<Col>();
    public List<object[]> Rows = new List<object[]>();
}

// Reads the RPC request: TYPE_INFO and values of parameters and TVP rows.
sealed class Reader
{
    public static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
    static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
    static readonly Dictionary<int, int> Fixed = new Dictionary<int, int>
        { [0x30] = 1, [0x32] = 1, [0x34] = 2, [0x38] = 4, [0x3B] = 4, [0x3A] = 4, [0x7A] = 4, [0x7F] = 8, [0x3E] = 8, [0x3D] = 8, [0x3C] = 8 };
    readonly byte[] b;
    public int P;

    public Reader(byte[] b) { this.b = b; }
    public bool More => P < b.Length;
    public int Peek => b[P];
    public int U8() => b[P++];
    public int U16() { P += 2; return BitConverter.ToUInt16(b, P - 2); }
    public int I32() { P += 4; return BitConverter.ToInt32(b, P - 4); }
    public long I64() { P += 8; return BitConverter.ToInt64(b, P - 8); }
    public byte[] Bytes(int n) { P += n; return b[(P - n)..P]; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));
    public string BStr() => Chars(U8());
    public static decimal Pow10(int n) { decimal f = 1; while (n-- > 0) f *= 10; return f; }

    public Col Type()
    {
        var c = new Col { T = U8() };
        switch (c.T)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: c.Len = U8(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: c.Scale = U8(); break;
            case 0x6A: case 0x6C: c.Len = U8(); U8(); c.Scale = U8(); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: c.Len = U16(); P += 5; break;
            case 0xA5: case 0xAD: c.Len = U16(); break;
            case 0xF3: c.Tvp = ReadTvp(); break;
            default:
                if (!Fixed.TryGetValue(c.T, out c.Len)) throw new NotSupportedException($"TDS type 0x{c.T:X2} is not supported by the stand-in");
                break;
        }
        return c;
    }

    // Type name, TVP_COLMETADATA (or TVP_NULL_TOKEN), optional order/unique tokens, TVP_END, rows (0x01 ...), TVP_END.
    Tvp ReadTvp()
    {
        BStr(); BStr(); BStr();
        var t = new Tvp();
        int n = U16();
        if (n != 0xFFFF)
            for (int i = 0; i < n; i++) { I32(); U16(); t.Cols.Add(Type()); BStr(); }
        for (int k; (k = U8()) != 0;) P += U16() * (k == 0x10 ? 3 : 2);
        while (U8() == 1) t.Rows.Add(t.Cols.Select(Value).ToArray());
        return t;
    }

    public object Value(Col c)
    {
        int t = c.T;
        if (t == 0xF3) return c.Tvp;
        if (t is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD)
        {
            byte[] d;
            if (c.Len == 0xFFFF)
            {
                if (I64() == -1) return null;
                var ms = new MemoryStream();
                for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
                d = ms.ToArray();
            }
            else
            {
                int n = U16();
                if (n == 0xFFFF) return null;
                d = Bytes(n);
            }
            return t is 0xA5 or 0xAD ? d : t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(d) : Cp1252.GetString(d);
        }
        int len = Fixed.ContainsKey(t) ? c.Len : U8();
        if (len == 0) return null;
        int p = P;
        P += len;
        switch (t)
        {
            case 0x68: case 0x32: return b[p] != 0;
            case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
                return len switch { 1 => (int)b[p], 2 => (int)BitConverter.ToInt16(b, p), 4 => BitConverter.ToInt32(b, p), _ => BitConverter.ToInt64(b, p) };
            case 0x6D: case 0x3B: case 0x3E: return len == 4 ? BitConverter.ToSingle(b, p) : BitConverter.ToDouble(b, p);
            case 0x6E: case 0x3C: case 0x7A:
                return (len == 4 ? BitConverter.ToInt32(b, p) : (long)BitConverter.ToInt32(b, p) << 32 | BitConverter.ToUInt32(b, p + 4)) / 10000m;
            case 0x6F: case 0x3D: case 0x3A:
                return len == 4 ? Base1900.AddDays(BitConverter.ToUInt16(b, p)).AddMinutes(BitConverter.ToUInt16(b, p + 2))
                    : Base1900.AddDays(BitConverter.ToInt32(b, p)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, p + 4) * 100000.0 / 3));
            case 0x24: return new Guid(b.AsSpan(p, 16)).ToString();
            case 0x28: return Date(p);
            case 0x29: case 0x2A: case 0x2B:
                int tl = c.Scale <= 2 ? 3 : c.Scale <= 4 ? 4 : 5;
                long ticks = 0;
                for (int i = tl - 1; i >= 0; i--) ticks = ticks << 8 | b[p + i];
                var time = TimeSpan.FromTicks(ticks * (long)Math.Pow(10, 7 - c.Scale));
                if (t == 0x29) return time;
                var dt = Date(p + tl).Add(time);
                return t == 0x2A ? dt : dt.AddMinutes(BitConverter.ToInt16(b, p + tl + 3));
            case 0x6A: case 0x6C:
                var v = (decimal)new BigInteger(b.AsSpan(p + 1, len - 1), isUnsigned: true) / Pow10(c.Scale);
                return b[p] == 1 ? v : -v;
        }
        throw new NotSupportedException($"TDS type 0x{t:X2} is not supported by the stand-in");
    }

    DateTime Date(int p) => DateTime.MinValue.AddDays(b[p] | b[p + 1] << 8 | b[p + 2] << 16);
}
