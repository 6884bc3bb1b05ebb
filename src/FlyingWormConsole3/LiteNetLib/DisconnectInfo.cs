/*
 * Groups a disconnect reason, a socket error code and a packet reader for additional data.
 */
using FlyingWormConsole3.LiteNetLib.Utils;
using System.Net.Sockets;

namespace FlyingWormConsole3.LiteNetLib
{
    public struct DisconnectInfo
    {
        public DisconnectReason Reason;
        public SocketError SocketErrorCode;
        public NetPacketReader AdditionalData;
    }
}
