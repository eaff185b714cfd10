namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The answer of a Passportal server to a list of the passwords of a client folder.
    /// </summary>
    public class PassPortalPasswordsResult
    {
        /// <summary>
        /// The error the server gave when Response is false.
        /// </summary>
        public string Message { get; set; }

        public PassPortalPassword[] Passwords { get; set; }

        /// <summary>
        /// Whether the server did what was asked; the other values are set only then.
        /// </summary>
        public bool Response { get; set; }
    }
}
