/*
 * Internal shutdown outcome: none, success, or was connected.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    internal enum ShutdownResult
    {
        None,
        Success,
        WasConnected
    }
}
