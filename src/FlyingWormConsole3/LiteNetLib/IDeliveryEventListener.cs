/*
 * Callback taking the peer and user data for a delivered message.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    public interface IDeliveryEventListener
    {
        void OnMessageDelivered(NetPeer peer, object userData);
    }
}
