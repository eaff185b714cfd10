namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The answer of a Passportal server to a sign-in with a key and secret: the token of the
    /// session and the user it belongs to.
    /// </summary>
    public class PassPortalAuthenticationResult
    {
        /// <summary>
        /// The error the server gave when Response is false.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Whether the server did what was asked; the other values are set only then.
        /// </summary>
        public bool Response { get; set; }

        public string Token { get; set; }

        public string UserId { get; set; }
    }
}
