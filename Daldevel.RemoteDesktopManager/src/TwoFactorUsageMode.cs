namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a second factor being set up protects.
    /// </summary>
    public enum TwoFactorUsageMode
    {
        DataSource
    }
}
