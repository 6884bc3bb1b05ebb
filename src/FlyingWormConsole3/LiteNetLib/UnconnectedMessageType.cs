/*
 * Kind of unconnected message: basic (0) or broadcast (1).
 */
namespace FlyingWormConsole3.LiteNetLib
{
    public enum UnconnectedMessageType
    {
        BasicMessage,
        Broadcast
    }
}
