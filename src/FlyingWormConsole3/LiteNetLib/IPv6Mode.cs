namespace FlyingWormConsole3.LiteNetLib
{
    /// <summary>
    /// Disabled is declared first, so it is value 0 and the value of any unassigned field, which is
    /// the default setting its summary describes.
    /// </summary>
    public enum IPv6Mode
    {
        /// <summary>
        /// Disable IPv6 support. IPv6 sockets will be unable to send or receive
        /// data. This is the default setting.
        /// </summary>
        Disabled,

        /// <summary>
        /// Separate sockets will be used when IPv4 or IPv6 addresses are
        /// selected. If an IPv4 address is selected, then packets will
        /// be sent to and received from IPv4 endpoints. Similarly, if
        /// an IPv6 address is selected, packets will be sent and received
        /// via IPv6.
        /// </summary>
        SeparateSocket,

        /// <summary>
        /// The IPv4 socket will listen for packets on an IPv6
        /// address, and the IPv6 address will listen for packets
        /// on an IPv4 address.
        /// <para>
        /// If both sockets are bound to the same port, then loopback can be used
        /// to connect to an IPv6 endpoint via an IPv4 endpoint.
        /// </para>
        /// </summary>
        DualMode
    }
}
