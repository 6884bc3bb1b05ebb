/*
 * Log levels with Warning as 0, then Error, Trace and Info.
 */
namespace FlyingWormConsole3.LiteNetLib
{
    public enum NetLogLevel
    {
        Warning,
        Error,
        Trace,
        Info
    }
}
