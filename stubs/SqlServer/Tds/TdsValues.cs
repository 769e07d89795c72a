// Part of the SQL Server stand-in (stubs/SqlServer): column and value encoding for replies.
// Every type goes out as its nullable N-type with length-prefixed values (tds.md §8, pitfall P1);
// values from the engine are first converted to the column's kind, so a bad value is found
// before any of its row is written.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace Stubs.SqlServer.Tds;

/// <summary>A decimal scaled to its column: sign and magnitude of value*10^scale.</summary>
internal readonly record struct ScaledDecimal(bool Negative, UInt128 Magnitude);

internal static class TdsValues
{
    /// <summary>The collation sent at login and with every string column (LCID 0x0409, SQL_Latin1_General_CP1_CI_AS).</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly DateTime SqlDateTimeBase = new(1900, 1, 1);

    /// <summary>Decimal precision and scale as sent: 38,10 when the engine gave no precision.</summary>
    public static (byte Precision, byte Scale) DecimalShape(byte precision, byte scale) =>
        precision == 0 ? ((byte)38, (byte)10) : (Math.Min(precision, (byte)38), Math.Min(scale, Math.Min(precision, (byte)38)));

    private static int DecimalLength(byte precision) => precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;

    public static void WriteTypeInfo(TdsWriter w, SqlKind kind, byte precision, byte scale)
    {
        switch (kind)
        {
            case SqlKind.Bit: w.Byte(0x68); w.Byte(1); break;
            case SqlKind.TinyInt: w.Byte(0x26); w.Byte(1); break;
            case SqlKind.SmallInt: w.Byte(0x26); w.Byte(2); break;
            case SqlKind.Int: w.Byte(0x26); w.Byte(4); break;
            case SqlKind.BigInt: w.Byte(0x26); w.Byte(8); break;
            case SqlKind.Decimal:
                var (p, s) = DecimalShape(precision, scale);
                w.Byte(0x6A); w.Byte((byte)DecimalLength(p)); w.Byte(p); w.Byte(s);
                break;
            case SqlKind.Float: w.Byte(0x6D); w.Byte(8); break;
            case SqlKind.Real: w.Byte(0x6D); w.Byte(4); break;
            case SqlKind.NVarChar: w.Byte(0xE7); w.UInt16(0xFFFF); w.Bytes(Collation); break;   // nvarchar(max)
            case SqlKind.VarBinary: w.Byte(0xA5); w.UInt16(0xFFFF); break;                     // varbinary(max)
            case SqlKind.DateTime2: w.Byte(0x2A); w.Byte(7); break;
            case SqlKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
            case SqlKind.Date: w.Byte(0x28); break;
            case SqlKind.UniqueIdentifier: w.Byte(0x24); w.Byte(16); break;
            default: throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
        }
    }

    /// <summary>Writes a value already converted by <see cref="ToKind"/> (null = NULL).</summary>
    public static void WriteValue(TdsWriter w, SqlKind kind, object? value, byte precision)
    {
        w.Keep(18);     // no fixed-size value (nor a PLP length) is split between packets
        if (value is null)
        {
            switch (kind)
            {
                case SqlKind.NVarChar or SqlKind.VarBinary: w.UInt64(ulong.MaxValue); break;   // PLP NULL
                default: w.Byte(0); break;
            }
            return;
        }
        switch (kind)
        {
            case SqlKind.Bit: w.Byte(1); w.Byte((bool)value ? (byte)1 : (byte)0); break;
            case SqlKind.TinyInt: w.Byte(1); w.Byte((byte)value); break;
            case SqlKind.SmallInt: w.Byte(2); w.UInt16((ushort)(short)value); break;
            case SqlKind.Int: w.Byte(4); w.Int32((int)value); break;
            case SqlKind.BigInt: w.Byte(8); w.Int64((long)value); break;
            case SqlKind.Decimal:
            {
                var d = (ScaledDecimal)value;
                int len = DecimalLength(DecimalShape(precision, 0).Precision);
                w.Byte((byte)len);
                w.Byte(d.Negative ? (byte)0 : (byte)1);
                Span<byte> mag = stackalloc byte[16];
                BinaryPrimitives.WriteUInt64LittleEndian(mag, (ulong)d.Magnitude);
                BinaryPrimitives.WriteUInt64LittleEndian(mag[8..], (ulong)(d.Magnitude >> 64));
                w.Bytes(mag[..(len - 1)]);
                break;
            }
            case SqlKind.Float: w.Byte(8); w.Int64(BitConverter.DoubleToInt64Bits((double)value)); break;
            case SqlKind.Real: w.Byte(4); w.Int32(BitConverter.SingleToInt32Bits((float)value)); break;
            case SqlKind.NVarChar: Plp(w, Encoding.Unicode.GetBytes((string)value)); break;
            case SqlKind.VarBinary: Plp(w, (byte[])value); break;
            case SqlKind.DateTime2:
            {
                var dt = (DateTime)value;
                w.Byte(8);
                UIntN(w, dt.TimeOfDay.Ticks, 5);
                UIntN(w, dt.Date.Ticks / TimeSpan.TicksPerDay, 3);
                break;
            }
            case SqlKind.Date:
                w.Byte(3);
                UIntN(w, ((DateTime)value).Ticks / TimeSpan.TicksPerDay, 3);
                break;
            case SqlKind.DateTime:
            {
                var dt = (DateTime)value;
                int days = (dt.Date - SqlDateTimeBase).Days;
                long ticks300 = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000;   // 1/300 s, rounded
                if (ticks300 == 300L * 86400) { days++; ticks300 = 0; }
                w.Byte(8); w.Int32(days); w.UInt32((uint)ticks300);
                break;
            }
            case SqlKind.UniqueIdentifier: w.Byte(16); w.Bytes(((Guid)value).ToByteArray()); break;
        }
    }

    private static void UIntN(TdsWriter w, long v, int bytes)
    {
        for (int i = 0; i < bytes; i++, v >>= 8) w.Byte((byte)v);
    }

    /// <summary>
    /// PLP with a known length. Each chunk lies within one packet with an even byte count: SqlClient 6.1.7's
    /// async reads failed (ArgumentOutOfRangeException in TryReadPlpLength) on one chunk split across packets.
    /// </summary>
    private static void Plp(TdsWriter w, byte[] data)
    {
        w.UInt64((ulong)data.Length);
        for (int at = 0; at < data.Length;)
        {
            w.Keep(4 + 2);
            int n = Math.Min(data.Length - at, (w.Room - 4) & ~1);
            w.UInt32((uint)n);
            w.Bytes(data.AsSpan(at, n));
            at += n;
        }
        w.Keep(4);
        w.UInt32(0);
    }

    /// <summary>
    /// Converts any close CLR value (long for an int column, double or string for a decimal, an ISO string
    /// for a date, ...) to the CLR type <see cref="WriteValue"/> expects for the kind; null and DBNull give
    /// null. Throws FormatException, InvalidCastException or OverflowException for a value that does not fit.
    /// </summary>
    public static object? ToKind(SqlKind kind, object? v, byte precision, byte scale)
    {
        if (v is null or DBNull) return null;
        return kind switch
        {
            SqlKind.Bit => v switch
            {
                bool b => b,
                string s when bool.TryParse(s.Trim(), out bool b) => b,
                _ => ToDecimal(v) != 0,
            },
            SqlKind.TinyInt => checked((byte)ToInt64(v)),
            SqlKind.SmallInt => checked((short)ToInt64(v)),
            SqlKind.Int => checked((int)ToInt64(v)),
            SqlKind.BigInt => ToInt64(v),
            SqlKind.Decimal => Scale(ToDecimal(v), precision, scale),
            SqlKind.Float => v is string s ? double.Parse(s, NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv),
            SqlKind.Real => v is string s ? float.Parse(s, NumberStyles.Float, Inv) : Convert.ToSingle(v, Inv),
            SqlKind.NVarChar => v switch
            {
                string s => s,
                bool b => b ? "1" : "0",
                DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv),
                Guid g => g.ToString().ToUpperInvariant(),
                byte[] bytes => Encoding.UTF8.GetString(bytes),
                double d => d.ToString("R", Inv),
                float f => f.ToString("R", Inv),
                _ => Convert.ToString(v, Inv) ?? "",
            },
            SqlKind.VarBinary => v switch
            {
                byte[] bytes => bytes,
                string s => Encoding.UTF8.GetBytes(s),
                Guid g => g.ToByteArray(),
                _ => throw new InvalidCastException($"{v.GetType().Name} is not varbinary"),
            },
            SqlKind.DateTime2 => ToDateTime(v),
            SqlKind.Date => ToDateTime(v).Date,
            SqlKind.DateTime => ToDateTime(v) is var dt && dt.Year >= 1753 ? dt
                : throw new OverflowException("The conversion to datetime resulted in an out-of-range value."),
            SqlKind.UniqueIdentifier => v switch
            {
                Guid g => g,
                string s => Guid.Parse(s),
                byte[] { Length: 16 } bytes => new Guid(bytes),
                _ => throw new InvalidCastException($"{v.GetType().Name} is not uniqueidentifier"),
            },
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
        };
    }

    private static long ToInt64(object v) => v switch
    {
        long l => l,
        int i => i,
        short s => s,
        byte b => b,
        bool b => b ? 1 : 0,
        decimal d => checked((long)decimal.Truncate(d)),
        double d => checked((long)Math.Truncate(d)),
        float f => checked((long)Math.Truncate(f)),
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l) => l,
        string s => checked((long)decimal.Truncate(decimal.Parse(s, NumberStyles.Float, Inv))),
        _ => Convert.ToInt64(v, Inv),
    };

    private static decimal ToDecimal(object v) => v switch
    {
        decimal d => d,
        double d => (decimal)d,
        float f => (decimal)f,
        bool b => b ? 1 : 0,
        string s => decimal.Parse(s, NumberStyles.Float, Inv),
        _ => Convert.ToDecimal(v, Inv),
    };

    private static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d,
        DateTimeOffset o => o.DateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        // ISO text as SQLite keeps it; an offset, if any, is dropped as SQL Server does for datetime2
        string s => DateTimeOffset.Parse(s.Trim(), Inv, DateTimeStyles.AssumeUniversal).DateTime,
        _ => throw new InvalidCastException($"{v.GetType().Name} is not a date"),
    };

    /// <summary>Rounds (half away from zero, as SQL Server) to the column's scale and checks its precision.</summary>
    private static ScaledDecimal Scale(decimal value, byte precision, byte scale)
    {
        var (p, s) = DecimalShape(precision, scale);
        if (s <= 28) value = Math.Round(value, s, MidpointRounding.AwayFromZero);
        Span<int> bits = stackalloc int[4];
        decimal.GetBits(value, bits);
        UInt128 magnitude = ((UInt128)(uint)bits[2] << 64) | ((UInt128)(uint)bits[1] << 32) | (uint)bits[0];
        for (int e = (bits[3] >> 16) & 0xFF; e != s; )
        {
            if (e > s) { magnitude /= 10; e--; }
            else { magnitude *= 10; e++; }
        }
        UInt128 limit = 1;
        for (int i = 0; i < p; i++) limit *= 10;
        if (magnitude >= limit)
            throw new OverflowException($"Arithmetic overflow error converting {value.ToString(Inv)} to data type numeric({p},{s}).");
        return new ScaledDecimal(value < 0 && magnitude != 0, magnitude);
    }
}
