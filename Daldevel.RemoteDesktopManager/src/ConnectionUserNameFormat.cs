namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the user name of an entry is written when it is sent. Default keeps the entry's own
    /// setting; Format2307 takes the format of the credential entry it resolves to.
    /// </summary>
    public enum ConnectionUserNameFormat
    {
        Default,
        Format2307
    }
}
