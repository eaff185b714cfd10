namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an RDP session does with the server's certificate when it can't be verified.
    /// </summary>
    public enum AuthentificationLevel
    {
        /// <summary>
        /// Connect without warning.
        /// </summary>
        RDPAuth_None,

        /// <summary>
        /// Connect over TLS whatever the certificate.
        /// </summary>
        RDPAuth_SSL,

        /// <summary>
        /// Connect with the security the server negotiates.
        /// </summary>
        RDPAuth_Negotiate,
    }
}
