namespace Daldevel.RemoteDesktopManager.Common
{
    /// <summary>
    /// Whether the offline copy of a data source opens by itself or asks for the user's offline
    /// password.
    /// </summary>
    public enum PromptForOfflinePassword
    {
        Automatic,

        Always,
    }
}
