/*
 * Byte-valued delivery modes; Unreliable is 4, so ReliableUnordered is the zero default.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    public enum DeliveryMethod : byte
    {
        Unreliable = 4,
        ReliableUnordered = 0,
        Sequenced = 1,
        ReliableOrdered = 2,
        ReliableSequenced = 3
    }
}
