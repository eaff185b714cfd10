namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether an RDP session goes through its RD gateway.
    /// </summary>
    public enum RDPGatewayUsageMethod
    {
        DoNotUse,

        /// <summary>
        /// Even for a host of the local network (no local bypass).
        /// </summary>
        AlwaysUse,
    }
}
