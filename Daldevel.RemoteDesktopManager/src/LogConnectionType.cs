namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How opened sessions are logged (Option.LogConnection); Default is the only choice the
    /// program has.
    /// </summary>
    public enum LogConnectionType
    {
        Default
    }
}
