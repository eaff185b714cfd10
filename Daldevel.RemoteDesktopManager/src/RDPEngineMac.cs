namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The RDP engine of the macOS program (IOptionService.EngineMac). No code names a value yet.
    /// </summary>
    public enum RDPEngineMac
    {
    }
}
