namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the two-factor windows check the user's settings with.
    /// </summary>
    public interface ISecurityManager
    {
        /// <summary>
        /// Whether Duo takes the integration's keys at that API host and the user may sign in
        /// with it; the user is told why not.
        /// </summary>
        bool IsDuoInfoValid(string integrationKey, string secretKey, string apiHostname, string userName);
    }
}
