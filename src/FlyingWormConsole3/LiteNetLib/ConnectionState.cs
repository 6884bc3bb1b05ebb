/*
 * Connection states as byte flags, one bit each from bit 1 upward.
 */
using System;

namespace FlyingWormConsole3.LiteNetLib
{
    [Flags]
    public enum ConnectionState : byte
    {
        Outgoing = 1 << 1,            //0x02
        Connected = 1 << 2,           //0x04
        ShutdownRequested = 1 << 3,   //0x08
        Disconnected = 1 << 4,        //0x10
        /// <summary>
        /// Equals 0x0E; Disconnected (0x10) is not included.
        /// </summary>
        Any = Outgoing | Connected | ShutdownRequested,
    }
}
