/*
 * Internal outcome of a disconnect: none, reject or disconnect.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    internal enum DisconnectResult
    {
        None,
        Reject,
        Disconnect
    }
}
