namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The colour depth of an RDP session (Kernel.RDPService.GetColorIntValue gives its bits per
    /// pixel).
    /// </summary>
    public enum ScreenColor
    {
        Colors32Bits,

        Colors24Bits,

        Colors16Bits,

        Colors15Bits,

        Colors256,
    }
}
