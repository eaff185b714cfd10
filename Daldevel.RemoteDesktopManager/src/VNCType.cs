namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The VNC viewer a VNC entry opens in by default (IOptionService.DefaultVNCApplication). No code names a value yet.
    /// </summary>
    public enum VNCType
    {
    }
}
