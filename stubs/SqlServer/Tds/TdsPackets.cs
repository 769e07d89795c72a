// Part of the SQL Server stand-in (stubs/SqlServer): TDS packet framing. Reads the client's
// messages (packets joined until the EOM status bit) and writes replies split at the
// negotiated packet size (tds.md §1).
using System.Buffers.Binary;
using System.Text;

namespace Stubs.SqlServer.Tds;

internal static class PacketType
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06,
        TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
}

/// <summary>One client message: its type, whether the first packet had RESETCONNECTION (0x08), the joined payload.</summary>
internal sealed record TdsMessage(byte Type, bool Reset, byte[] Payload);

internal sealed class TdsPacketReader(Stream stream)
{
    private readonly byte[] _header = new byte[8];

    /// <summary>The next whole message, or null when the client closed the connection between messages.</summary>
    public TdsMessage? Read()
    {
        var body = new MemoryStream();
        byte type = 0;
        bool reset = false, first = true;
        while (true)
        {
            int got = stream.ReadAtLeast(_header, 8, throwOnEndOfStream: false);
            if (got == 0 && first) return null;
            if (got < 8) throw new EndOfStreamException("connection closed inside a TDS packet");
            int length = BinaryPrimitives.ReadUInt16BigEndian(_header.AsSpan(2));
            if (length < 8) throw new InvalidDataException($"bad TDS packet length {length}");
            if (first) { type = _header[0]; reset = (_header[1] & 0x08) != 0; first = false; }
            var chunk = new byte[length - 8];
            stream.ReadExactly(chunk);
            body.Write(chunk);
            if ((_header[1] & 0x01) != 0) return new TdsMessage(type, reset, body.ToArray());
        }
    }
}

/// <summary>Writes one reply message at a time (type 0x04), sending a packet each time the buffer fills.</summary>
internal sealed class TdsWriter(Stream stream)
{
    private byte[] _packet = new byte[4096];
    private int _pos = 8;
    private byte _packetId = 1;

    /// <summary>Set only between messages (after the login reply).</summary>
    public int PacketSize
    {
        get => _packet.Length;
        set => _packet = new byte[value];
    }

    public void Byte(byte b)
    {
        if (_pos == _packet.Length) Send(last: false);
        _packet[_pos++] = b;
    }

    public void Bytes(ReadOnlySpan<byte> data)
    {
        while (data.Length > 0)
        {
            if (_pos == _packet.Length) Send(last: false);
            int n = Math.Min(data.Length, _packet.Length - _pos);
            data[..n].CopyTo(_packet.AsSpan(_pos));
            _pos += n;
            data = data[n..];
        }
    }

    /// <summary>Bytes left in the current packet.</summary>
    public int Room => _packet.Length - _pos;

    /// <summary>Sends the current packet early (short) unless <paramref name="bytes"/> still fit in it.</summary>
    public void Keep(int bytes)
    {
        if (Room < bytes && _pos > 8) Send(last: false);
    }

    public void UInt16(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, v); Bytes(b); }
    public void Int32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Bytes(b); }
    public void UInt32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); Bytes(b); }
    public void Int64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Bytes(b); }
    public void UInt64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); Bytes(b); }
    public void Unicode(string s) => Bytes(Encoding.Unicode.GetBytes(s));

    /// <summary>B_VARCHAR: 1-byte character count + UTF-16LE (cut at 255 characters).</summary>
    public void BVarChar(string s)
    {
        if (s.Length > 255) s = s[..255];
        Byte((byte)s.Length);
        Unicode(s);
    }

    /// <summary>US_VARCHAR: 2-byte character count + UTF-16LE.</summary>
    public void UsVarChar(string s)
    {
        if (s.Length > ushort.MaxValue) s = s[..ushort.MaxValue];
        UInt16((ushort)s.Length);
        Unicode(s);
    }

    /// <summary>Sends the last packet of the message (status EOM).</summary>
    public void EndMessage() => Send(last: true);

    private void Send(bool last)
    {
        _packet[0] = PacketType.Reply;
        _packet[1] = last ? (byte)0x01 : (byte)0x00;
        BinaryPrimitives.WriteUInt16BigEndian(_packet.AsSpan(2), (ushort)_pos);
        _packet[4] = 0; _packet[5] = 0;      // SPID
        _packet[6] = _packetId++;
        _packet[7] = 0;
        stream.Write(_packet, 0, _pos);
        _pos = 8;
        if (last) { stream.Flush(); _packetId = 1; }
    }
}
