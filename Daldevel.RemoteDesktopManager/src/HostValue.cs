namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which host of an entry is chosen (IOptionService.SelectHostByOption). No code names a value yet.
    /// </summary>
    public enum HostValue
    {
    }
}
