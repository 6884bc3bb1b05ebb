/*
 * Internal answer to a connection request: none, accept, reject, force reject.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    internal enum ConnectionRequestResult
    {
        None,
        Accept,
        Reject,
        RejectForce
    }
}
