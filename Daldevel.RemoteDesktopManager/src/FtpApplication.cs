namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The external program an FTP entry opens in when its sub mode is the application one.
    /// </summary>
    public enum FtpApplication
    {
        Filezilla
    }
}
