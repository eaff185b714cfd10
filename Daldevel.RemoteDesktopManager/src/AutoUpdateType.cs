namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the program checks for updates (IOptionService.CheckForUpdateType). No code names a value yet.
    /// </summary>
    public enum AutoUpdateType
    {
    }
}
