/*
 * Callback that receives an NTP response packet.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    public interface INtpEventListener
    {
        void OnNtpResponse(Utils.NtpPacket packet);
    }
}
