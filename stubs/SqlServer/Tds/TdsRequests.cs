// Part of the SQL Server stand-in (stubs/SqlServer): parsing of the client's requests:
// LOGIN7, SQL batch, RPC (sp_executesql and its parameters) and transaction-manager
// requests (tds.md §3, §6, §9).
using System.Buffers.Binary;
using System.Data.SqlTypes;
using System.Text;

namespace Stubs.SqlServer.Tds;

/// <summary>Sequential little-endian reads over a message payload; throws when it runs past the end.</summary>
internal sealed class PayloadReader(byte[] data, int position = 0)
{
    public int Position { get; set; } = position;
    public int Remaining => data.Length - Position;

    public ReadOnlySpan<byte> Take(int n)
    {
        if (n < 0 || n > Remaining) throw new InvalidDataException("request ends too early");
        var span = data.AsSpan(Position, n);
        Position += n;
        return span;
    }

    public byte Byte() => Take(1)[0];
    public byte Peek() => Remaining > 0 ? data[Position] : throw new InvalidDataException("request ends too early");
    public ushort UInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public short Int16() => BinaryPrimitives.ReadInt16LittleEndian(Take(2));
    public int Int32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public uint UInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
    public long Int64() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));
    public ulong UInt64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UInt16());

    /// <summary>ALL_HEADERS starts every batch, RPC and TM request: its first DWORD is its total length.</summary>
    public void SkipAllHeaders()
    {
        int total = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position, 4));
        if (total < 4 || total > Remaining) throw new InvalidDataException("bad ALL_HEADERS");
        Position += total;
    }

    /// <summary>Little-endian unsigned integer of 1 to 8 bytes (time and date fields).</summary>
    public long UIntN(int bytes)
    {
        long v = 0;
        var b = Take(bytes);
        for (int i = bytes - 1; i >= 0; i--) v = (v << 8) | b[i];
        return v;
    }
}

internal sealed record LoginRequest(string User, string Database, int PacketSize, string AppName);

internal enum TmRequest { Begin = 5, Commit = 7, Rollback = 8, Save = 9 }

/// <summary>A transaction-manager request: begin, commit, rollback (Name = a savepoint's) or save.</summary>
internal sealed record TransactionRequest(TmRequest Kind, string Name);

/// <summary>An RPC: sp_executesql (ProcId 10) or a procedure called by name, with its parameters in order.</summary>
internal sealed record RpcRequest(string? ProcName, ushort ProcId, List<SqlParam> Parameters);

internal static class TdsRequests
{
    private static readonly Encoding Ansi;

    static TdsRequests()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Ansi = Encoding.GetEncoding(1252);   // code page of the collation sent at login
    }

    public static LoginRequest ParseLogin7(byte[] p)
    {
        var r = new PayloadReader(p);
        string Field(int at)
        {
            r.Position = at;
            int offset = r.UInt16(), chars = r.UInt16();
            r.Position = offset;
            return r.Unicode(chars);
        }
        r.Position = 8;
        int packetSize = r.Int32();
        return new LoginRequest(User: Field(40), Database: Field(68), PacketSize: packetSize, AppName: Field(48));
    }

    public static string ParseBatch(byte[] p)
    {
        var r = new PayloadReader(p);
        r.SkipAllHeaders();
        return r.Unicode(r.Remaining / 2);
    }

    public static TransactionRequest ParseTransaction(byte[] p)
    {
        var r = new PayloadReader(p);
        r.SkipAllHeaders();
        var kind = (TmRequest)r.UInt16();
        if (kind == TmRequest.Begin) r.Byte();   // isolation level: the engine has one
        else if (kind is not (TmRequest.Commit or TmRequest.Rollback or TmRequest.Save))
            throw new NotSupportedException($"transaction-manager request type {(int)kind} is not supported");
        // COMMIT/ROLLBACK flags follow the name; bit 0 (begin a new one) is never set by SqlClient's SqlTransaction
        return new(kind, r.BVarChar());
    }

    public static RpcRequest ParseRpc(byte[] p)
    {
        var r = new PayloadReader(p);
        r.SkipAllHeaders();
        ushort nameLength = r.UInt16();
        string? procName = null;
        ushort procId = 0;
        if (nameLength == 0xFFFF) procId = r.UInt16();
        else procName = r.Unicode(nameLength);
        r.UInt16();                                  // option flags
        var parameters = new List<SqlParam>();
        // A 0xFF/0x80 batch separator would start another RPC in the same message; SqlClient does not send one.
        while (r.Remaining > 0 && r.Peek() is not (0xFF or 0x80 or 0xFE))
            parameters.Add(ReadParameter(r));
        return new RpcRequest(procName, procId, parameters);
    }

    /// <summary>Name B_VARCHAR, status (0x01 = output), TYPE_INFO, value.</summary>
    private static SqlParam ReadParameter(PayloadReader r)
    {
        string name = r.BVarChar();
        bool output = (r.Byte() & 0x01) != 0;
        byte type = r.Byte();
        switch (type)
        {
            case 0x26: // INTN
            {
                int size = r.Byte();
                var kind = size switch { 1 => SqlKind.TinyInt, 2 => SqlKind.SmallInt, 4 => SqlKind.Int, _ => SqlKind.BigInt };
                int len = r.Byte();
                object? v = len switch
                {
                    0 => null,
                    1 => r.Byte(),
                    2 => r.Int16(),
                    4 => r.Int32(),
                    8 => r.Int64(),
                    _ => throw new InvalidDataException($"INTN length {len}"),
                };
                return new SqlParam(name, kind, v, output);
            }
            case 0x68: // BITN
            {
                r.Byte();
                int len = r.Byte();
                return new SqlParam(name, SqlKind.Bit, len == 0 ? null : r.Take(len)[0] != 0, output);
            }
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
            {
                r.Byte();
                byte precision = r.Byte(), scale = r.Byte();
                int len = r.Byte();
                object? v = len == 0 ? null : ReadDecimal(r, len, precision, scale);
                return new SqlParam(name, SqlKind.Decimal, v, output, precision, scale);
            }
            case 0x6D: // FLTN
            {
                int size = r.Byte();
                int len = r.Byte();
                object? v = len switch
                {
                    0 => null,
                    4 => BitConverter.Int32BitsToSingle(r.Int32()),
                    8 => BitConverter.Int64BitsToDouble(r.Int64()),
                    _ => throw new InvalidDataException($"FLTN length {len}"),
                };
                return new SqlParam(name, size == 4 ? SqlKind.Real : SqlKind.Float, v, output);
            }
            case 0x6E: // MONEYN: money(8) = high int32 then low uint32, smallmoney(4) = int32; both in 1/10000
            {
                int size = r.Byte();
                int len = r.Byte();
                object? v = len switch
                {
                    0 => null,
                    4 => r.Int32() / 10000m,
                    8 => (((long)r.Int32() << 32) | r.UInt32()) / 10000m,
                    _ => throw new InvalidDataException($"MONEYN length {len}"),
                };
                return new SqlParam(name, SqlKind.Decimal, v, output, (byte)(size == 4 ? 10 : 19), 4);
            }
            case 0x6F: // DATETIMN: datetime(8) = days since 1900 + 1/300 s; smalldatetime(4) = days(2) + minutes(2)
            {
                r.Byte();
                int len = r.Byte();
                object? v = len switch
                {
                    0 => null,
                    4 => new DateTime(1900, 1, 1).AddDays(r.UInt16()).AddMinutes(r.UInt16()),
                    8 => new DateTime(1900, 1, 1).AddDays(r.Int32()).AddTicks((r.UInt32() * 100000L + 1) / 3),
                    _ => throw new InvalidDataException($"DATETIMN length {len}"),
                };
                return new SqlParam(name, SqlKind.DateTime, v, output);
            }
            case 0x28: // DATEN
            {
                int len = r.Byte();
                return new SqlParam(name, SqlKind.Date, len == 0 ? null : ReadDate(r), output);
            }
            case 0x29: // TIMEN: passed on as its text 'hh:mm:ss.fffffff' (SqlKind has no time)
            {
                byte scale = r.Byte();
                int len = r.Byte();
                object? v = len == 0 ? null : new TimeSpan(ReadTime(r, scale)).ToString(@"hh\:mm\:ss\.fffffff");
                return new SqlParam(name, SqlKind.NVarChar, v, output);
            }
            case 0x2A: // DATETIME2N
            {
                byte scale = r.Byte();
                int len = r.Byte();
                object? v = len == 0 ? null : ReadDateTime2(r, scale);
                return new SqlParam(name, SqlKind.DateTime2, v, output);
            }
            case 0x2B: // DATETIMEOFFSETN: UTC time + date + offset minutes; passed on as the local clock time,
            {          // as SQL Server converts datetimeoffset to datetime2.
                byte scale = r.Byte();
                int len = r.Byte();
                object? v = len == 0 ? null : ReadDateTime2(r, scale).AddMinutes(r.Int16());
                return new SqlParam(name, SqlKind.DateTime2, v, output);
            }
            case 0x24: // GUIDN
            {
                r.Byte();
                int len = r.Byte();
                return new SqlParam(name, SqlKind.UniqueIdentifier, len == 0 ? null : new Guid(r.Take(16)), output);
            }
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // BIGVARCHAR
            case 0xAF: // BIGCHAR
            {
                ushort maxLength = r.UInt16();
                r.Take(5);                               // collation
                byte[]? bytes = maxLength == 0xFFFF ? ReadPlp(r) : ReadUShortBytes(r);
                var encoding = type is 0xE7 or 0xEF ? Encoding.Unicode : Ansi;
                return new SqlParam(name, SqlKind.NVarChar, bytes is null ? null : encoding.GetString(bytes), output);
            }
            case 0x63: // NTEXT
            case 0x23: // TEXT
            {
                r.UInt32();
                r.Take(5);
                byte[]? bytes = ReadLongBytes(r);
                var encoding = type == 0x63 ? Encoding.Unicode : Ansi;
                return new SqlParam(name, SqlKind.NVarChar, bytes is null ? null : encoding.GetString(bytes), output);
            }
            case 0xA5: // BIGVARBINARY
            case 0xAD: // BIGBINARY
            {
                ushort maxLength = r.UInt16();
                return new SqlParam(name, SqlKind.VarBinary, maxLength == 0xFFFF ? ReadPlp(r) : ReadUShortBytes(r), output);
            }
            case 0x22: // IMAGE
            {
                r.UInt32();
                return new SqlParam(name, SqlKind.VarBinary, ReadLongBytes(r), output);
            }
            default:
                throw new NotSupportedException($"parameter {name} has TDS type 0x{type:X2}, which the stand-in does not read");
        }
    }

    /// <summary>sign(1: 1 = positive) + magnitude of value*10^scale, LE, in len-1 bytes.</summary>
    private static decimal ReadDecimal(PayloadReader r, int len, byte precision, byte scale)
    {
        bool positive = r.Byte() == 1;
        Span<int> parts = stackalloc int[4];
        for (int i = 0; i < (len - 1) / 4; i++) parts[i] = r.Int32();
        return new SqlDecimal(precision, scale, positive, parts[0], parts[1], parts[2], parts[3]).Value;
    }

    /// <summary>Time of day in units of 10^-scale s, in 3/4/5 bytes: returned as 100-ns ticks.</summary>
    private static long ReadTime(PayloadReader r, byte scale)
    {
        long units = r.UIntN(scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
        for (int s = scale; s < 7; s++) units *= 10;
        return units;
    }

    private static DateTime ReadDate(PayloadReader r) => DateTime.MinValue.AddDays(r.UIntN(3));

    private static DateTime ReadDateTime2(PayloadReader r, byte scale)
    {
        long ticks = ReadTime(r, scale);
        return ReadDate(r).AddTicks(ticks);
    }

    private static byte[]? ReadUShortBytes(PayloadReader r)
    {
        ushort len = r.UInt16();
        return len == 0xFFFF ? null : r.Take(len).ToArray();
    }

    private static byte[]? ReadLongBytes(PayloadReader r)
    {
        uint len = r.UInt32();
        return len == 0xFFFFFFFF ? null : r.Take((int)len).ToArray();
    }

    /// <summary>PLP: total length(8) (all ones = NULL), then chunks {len(4), data} up to a zero length.</summary>
    private static byte[]? ReadPlp(PayloadReader r)
    {
        if (r.UInt64() == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (uint chunk; (chunk = r.UInt32()) != 0;) data.Write(r.Take((int)chunk));
        return data.ToArray();
    }
}
