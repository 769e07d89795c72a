// Part of the SQL Server stand-in (stubs/SqlServer): the reply tokens (tds.md §2, §4, §7, §10, §11).

namespace Stubs.SqlServer.Tds;

internal static class Done
{
    public const byte Token = 0xFD, ProcToken = 0xFE, InProcToken = 0xFF;
    public const ushort More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20;

    /// <summary>CurCmd: only non-SELECT counts are added to RecordsAffected (pitfall P10).</summary>
    public static ushort CurCmd(StatementKind kind) => kind switch
    {
        StatementKind.Select => 0xC1,
        StatementKind.Insert => 0xC3,
        StatementKind.Delete => 0xC4,
        StatementKind.Update => 0xC5,
        _ => 0xE0,
    };
}

internal static class EnvChange
{
    public const byte Database = 1, PacketSize = 4, Collation = 7, BeginTran = 8, CommitTran = 9, RollbackTran = 10;
}

internal static class TdsTokens
{
    public const string ServerName = "SQLSTANDIN";

    /// <summary>PRELOGIN reply: VERSION 16.0.4096, ENCRYPTION = NOT_SUP, INSTOPT 0, empty THREADID, MARS off.</summary>
    public static void PreLoginReply(this TdsWriter w) => w.Bytes(
    [
        0x00, 0x00, 0x1A, 0x00, 0x06,
        0x01, 0x00, 0x20, 0x00, 0x01,
        0x02, 0x00, 0x21, 0x00, 0x01,
        0x03, 0x00, 0x22, 0x00, 0x00,
        0x04, 0x00, 0x22, 0x00, 0x01,
        0xFF,
        0x10, 0x00, 0x10, 0x00, 0x00, 0x00,
        0x02,
        0x00,
        0x00,
    ]);

    /// <summary>ENVCHANGE with B_VARCHAR values (database, packet size).</summary>
    public static void EnvChangeText(this TdsWriter w, byte type, string newValue, string oldValue)
    {
        newValue = newValue.Length > 255 ? newValue[..255] : newValue;
        oldValue = oldValue.Length > 255 ? oldValue[..255] : oldValue;
        w.Byte(0xE3);
        w.UInt16((ushort)(1 + 1 + 2 * newValue.Length + 1 + 2 * oldValue.Length));
        w.Byte(type);
        w.BVarChar(newValue);
        w.BVarChar(oldValue);
    }

    /// <summary>ENVCHANGE with B_VARBYTE values (collation, transaction descriptors).</summary>
    public static void EnvChangeBytes(this TdsWriter w, byte type, ReadOnlySpan<byte> newValue, ReadOnlySpan<byte> oldValue)
    {
        w.Byte(0xE3);
        w.UInt16((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
        w.Byte(type);
        w.Byte((byte)newValue.Length); w.Bytes(newValue);
        w.Byte((byte)oldValue.Length); w.Bytes(oldValue);
    }

    /// <summary>LOGINACK: TDS version 7.4 big-endian (pitfall P2), "Microsoft SQL Server" 16.0.4096.</summary>
    public static void LoginAck(this TdsWriter w)
    {
        const string prog = "Microsoft SQL Server";
        w.Byte(0xAD);
        w.UInt16((ushort)(1 + 4 + 1 + 2 * prog.Length + 4));
        w.Byte(1);
        w.Bytes([0x74, 0x00, 0x00, 0x04]);
        w.BVarChar(prog);
        w.Bytes([16, 0, 0x10, 0x00]);
    }

    public static void Done(this TdsWriter w, byte token, ushort status, ushort curCmd, long count)
    {
        w.Byte(token);
        w.UInt16(status);
        w.UInt16(curCmd);
        w.Int64(count);
    }

    /// <summary>ERROR (class above 10) or INFO (class 10 and below, raised as InfoMessage).</summary>
    public static void Message(this TdsWriter w, int number, byte @class, string text, byte state = 1)
    {
        if (text.Length > 4000) text = text[..4000];
        w.Byte(@class > 10 ? (byte)0xAA : (byte)0xAB);
        w.UInt16((ushort)(4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * ServerName.Length + 1 + 4));
        w.Int32(number);
        w.Byte(state);
        w.Byte(@class);
        w.UsVarChar(text);
        w.BVarChar(ServerName);
        w.BVarChar("");
        w.Int32(1);
    }

    public static void ColMetadata(this TdsWriter w, IReadOnlyList<SqlColumn> columns)
    {
        w.Byte(0x81);
        w.UInt16((ushort)columns.Count);
        foreach (var c in columns)
        {
            w.UInt32(0);          // user type
            w.UInt16(0x0001);     // nullable: values are length-prefixed (P1)
            TdsValues.WriteTypeInfo(w, c.Kind, c.Precision, c.Scale);
            w.BVarChar(c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
    }

    /// <summary>ROW, or NBCROW (null bitmap, then only the non-null values) when a value is NULL.</summary>
    public static void Row(this TdsWriter w, IReadOnlyList<SqlColumn> columns, object?[] values)
    {
        if (Array.IndexOf(values, null) < 0)
        {
            w.Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) TdsValues.WriteValue(w, columns[i].Kind, values[i], columns[i].Precision);
            return;
        }
        w.Byte(0xD2);
        var bitmap = new byte[(columns.Count + 7) / 8];
        for (int i = 0; i < columns.Count; i++)
            if (values[i] is null) bitmap[i / 8] |= (byte)(1 << (i % 8));
        w.Bytes(bitmap);
        for (int i = 0; i < columns.Count; i++)
            if (values[i] is not null) TdsValues.WriteValue(w, columns[i].Kind, values[i], columns[i].Precision);
    }

    public static void ReturnStatus(this TdsWriter w, int status)
    {
        w.Byte(0x79);
        w.Int32(status);
    }

    /// <summary>RETURNVALUE of an OUTPUT parameter: always the nullable form; value converted by ToKind.</summary>
    public static void ReturnValue(this TdsWriter w, ushort ordinal, string name, SqlKind kind, object? value, byte precision, byte scale)
    {
        w.Byte(0xAC);
        w.UInt16(ordinal);
        w.BVarChar(name);
        w.Byte(0x01);             // output parameter
        w.UInt32(0);
        w.UInt16(0x0001);
        TdsValues.WriteTypeInfo(w, kind, precision, scale);
        TdsValues.WriteValue(w, kind, value, precision);
    }
}
