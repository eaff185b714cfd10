namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The ScreenConnect version that ScreenConnect entries talk to. No code names a value yet.
    /// </summary>
    public enum ScreenConnectVersion
    {
    }
}
