/*
 * NTP modes used here, client 3 and server 4, as in the protocol.
 */
namespace FlyingWormConsole3.LiteNetLib.Utils
{
    public enum NtpMode
    {
        Client = 3,
        Server = 4
    }
}
