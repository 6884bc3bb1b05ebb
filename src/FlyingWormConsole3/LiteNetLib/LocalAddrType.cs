/*
 * Address family flags; All is 3, the OR of IPv4 and IPv6.
 */
using System;

namespace FlyingWormConsole3.LiteNetLib
{
    [Flags]
    public enum LocalAddrType
    {
        IPv4 = 1,
        IPv6 = 2,
        All = 3
    }
}
