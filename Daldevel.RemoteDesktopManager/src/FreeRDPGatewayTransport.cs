namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How FreeRDP reaches an RD gateway (IOptionService.FreeRDPGatewayTransport). No code names a value yet.
    /// </summary>
    public enum FreeRDPGatewayTransport
    {
    }
}
