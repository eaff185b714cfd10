namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a Citrix (ICA) entry starts: straight to its host, or from a launch file that a
    /// certificate issuer hands out (a published desktop or a published application).
    /// </summary>
    public enum CitrixType
    {
        /// <summary>
        /// A plain ICA session to the entry's host and port (the default).
        /// </summary>
        Ica,
        IcaThroughMFCertIssuer,
        WindowsRemoteAppThroughMFCertIssuer
    }
}
