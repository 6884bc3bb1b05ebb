/*
 * Receiver for network events: peer connects and disconnects, socket errors, messages from
 * connected peers and from unconnected endpoints, latency updates and incoming connection
 * requests. Each event arrives as one method call carrying the peer or endpoint it concerns.
 */
using FlyingWormConsole3.LiteNetLib.Utils;
using System.Net;
using System.Net.Sockets;

namespace FlyingWormConsole3.LiteNetLib
{
    public interface INetEventListener
    {
        void OnPeerConnected(NetPeer peer);

        void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo);

        void OnNetworkError(IPEndPoint endPoint, SocketError socketError);

        void OnNetworkReceive(NetPeer peer, NetPacketReader reader, DeliveryMethod deliveryMethod);

        void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType);

        void OnNetworkLatencyUpdate(NetPeer peer, int latency);

        void OnConnectionRequest(ConnectionRequest request);
    }
}
