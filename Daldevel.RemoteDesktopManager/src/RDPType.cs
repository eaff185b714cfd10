namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an RDP entry connects to: a host by its address, or a Hyper-V virtual machine.
    /// </summary>
    public enum RDPType
    {
        ConnectionByAddress,
        HyperV
    }
}
