namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which settings profile of the RD gateway an RDP entry uses; None leaves the gateway
    /// settings unapplied.
    /// </summary>
    public enum RDPGatewayProfileUsageMethod
    {
        None,
    }
}
