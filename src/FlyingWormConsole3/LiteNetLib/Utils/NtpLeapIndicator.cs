/*
 * NTP leap indicator codes 0 to 3, matching the protocol's two-bit field.
 */
namespace FlyingWormConsole3.LiteNetLib.Utils
{
    public enum NtpLeapIndicator
    {
        NoWarning = 0,
        LastMinuteHas61Seconds = 1,
        LastMinuteHas59Seconds = 2,
        AlarmCondition = 3
    }
}
