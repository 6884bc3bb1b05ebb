/*
 * Marks a NAT address as internal (0) or external (1).
 */
namespace FlyingWormConsole3.LiteNetLib
{
    public enum NatAddressType
    {
        Internal,
        External
    }
}
