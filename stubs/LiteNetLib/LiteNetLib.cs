// Stand-in for the LiteNetLib classes embedded in Console Pro (FlyingWormConsole3.LiteNetLib): the types the
// in-src listener interfaces name. Nothing connects; NetDataWriter/NetDataReader really serialise
// (little-endian).
using System;
using System.Collections.Generic;
using System.Text;

namespace FlyingWormConsole3.LiteNetLib
{
    /// <summary>A connected remote end (none exist here: nothing connects).</summary>
    public class NetPeer
    {
    }

    /// <summary>An incoming connection request (none arrive here).</summary>
    public class ConnectionRequest
    {
    }

    /// <summary>A received packet's payload, read with the NetDataReader methods.</summary>
    public class NetPacketReader : Utils.NetDataReader
    {
        public NetPacketReader(byte[] data) : base(data)
        {
        }
    }

    public enum DisconnectReason
    {
        ConnectionFailed,
        Timeout,
        RemoteConnectionClose,
        DisconnectPeerCalled,
        ConnectionRejected
    }
}

namespace FlyingWormConsole3.LiteNetLib.Utils
{
    /// <summary>An NTP server reply (none is requested here).</summary>
    public class NtpPacket
    {
    }

    /// <summary>Appends values as little-endian bytes; strings as an int byte count then UTF-8.</summary>
    public class NetDataWriter
    {
        readonly List<byte> data = new List<byte>();

        /// <summary>The bytes written so far.</summary>
        public byte[] CopyData() => data.ToArray();

        public void Put(bool value) => data.Add(value ? (byte)1 : (byte)0);

        public void Put(byte value) => data.Add(value);

        public void Put(short value) => PutLittleEndian(BitConverter.GetBytes(value));

        public void Put(int value) => PutLittleEndian(BitConverter.GetBytes(value));

        public void Put(long value) => PutLittleEndian(BitConverter.GetBytes(value));

        public void Put(float value) => PutLittleEndian(BitConverter.GetBytes(value));

        public void Put(double value) => PutLittleEndian(BitConverter.GetBytes(value));

        public void Put(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            Put(bytes.Length);
            data.AddRange(bytes);
        }

        void PutLittleEndian(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            data.AddRange(bytes);
        }
    }

    /// <summary>Reads back, in order, what a NetDataWriter wrote.</summary>
    public class NetDataReader
    {
        readonly byte[] data;
        int position;

        public NetDataReader(byte[] data)
        {
            this.data = data ?? new byte[0];
        }

        public bool GetBool() => GetByte() != 0;

        public byte GetByte() => data[position++];

        public short GetShort() => BitConverter.ToInt16(Take(2), 0);

        public int GetInt() => BitConverter.ToInt32(Take(4), 0);

        public long GetLong() => BitConverter.ToInt64(Take(8), 0);

        public float GetFloat() => BitConverter.ToSingle(Take(4), 0);

        public double GetDouble() => BitConverter.ToDouble(Take(8), 0);

        public string GetString()
        {
            int count = GetInt();
            var text = Encoding.UTF8.GetString(data, position, count);
            position += count;
            return text;
        }

        byte[] Take(int count)
        {
            if (count > data.Length - position)
                throw new IndexOutOfRangeException("NetDataReader: not enough data left.");
            var bytes = new byte[count];
            Array.Copy(data, position, bytes, 0, count);
            position += count;
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
