namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The answer of a Passportal server to a user sign-in (e-mail, password, passphrase): the
    /// API key and secret of the user and the organization passphrase.
    /// </summary>
    public class PassPortalRequestUserResult
    {
        public string Key { get; set; }

        /// <summary>
        /// The error the server gave when Response is false.
        /// </summary>
        public string Message { get; set; }

        public string Passphrase { get; set; }

        /// <summary>
        /// Whether the server did what was asked; the other values are set only then.
        /// </summary>
        public bool Response { get; set; }

        public string Secret { get; set; }
    }
}
