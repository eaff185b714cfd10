namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Why an RDP session could not connect (RDPHelper.GetConnectError).
    /// </summary>
    public enum ConnectError
    {
        /// <summary>
        /// The session connected.
        /// </summary>
        None,

        /// <summary>
        /// The server refused the user name or the password.
        /// </summary>
        AUTHENTICATION_FAILED,

        /// <summary>
        /// Nothing answered at the host and port, or the connection was refused.
        /// </summary>
        CONNECT_FAILED,

        /// <summary>
        /// The host name does not resolve.
        /// </summary>
        DNS_NAME_NOT_FOUND,

        /// <summary>
        /// The security negotiation failed: the server wants Network Level Authentication set the
        /// other way.
        /// </summary>
        REDIRECTION_REQUIRES_NLA_ENABLED,

        /// <summary>
        /// Any other error.
        /// </summary>
        UNKNOWN,
    }
}
