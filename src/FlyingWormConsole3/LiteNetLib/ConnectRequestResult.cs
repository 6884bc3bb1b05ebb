/*
 * Internal result kinds for handling an incoming connect request.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    internal enum ConnectRequestResult
    {
        None,
        P2PLose,
        Reconnection,
        NewConnection
    }
}
