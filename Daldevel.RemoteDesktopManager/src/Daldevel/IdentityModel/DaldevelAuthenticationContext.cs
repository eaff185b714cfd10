using System.Configuration;
using System.Net;

namespace Daldevel.IdentityModel
{
    /// <summary>
    /// Where and how an account signs in: the sign-in service (Authority), the program's client
    /// ID and redirect address, the scopes asked for and the browser that shows the pages.
    /// </summary>
    public class DaldevelAuthenticationContext
    {
        /// <summary>
        /// The setting (appSettings of the program's .config) that names the sign-in service of
        /// this installation; when absent the authority given by the caller is used.
        /// </summary>
        public const string AuthoritySetting = "LoginUrl";

        public DaldevelAuthenticationContext(IDaldevelAuthenticationBrowser browser, string authority, string redirectUri, string clientID, string[] scope)
        {
            this.Browser = browser;
            var configured = ConfigurationManager.AppSettings[AuthoritySetting];
            this.Authority = string.IsNullOrWhiteSpace(configured) ? authority : configured.Trim();
            // A redirect address under the given authority moves with it to the configured service.
            this.RedirectUri = authority != null && redirectUri != null && redirectUri.StartsWith(authority) ? this.Authority.TrimEnd('/') + redirectUri.Substring(authority.Length) : redirectUri;
            this.ClientID = clientID;
            this.Scope = scope ?? new string[0];
        }

        public string Authority { get; }

        public IDaldevelAuthenticationBrowser Browser { get; }

        public string ClientID { get; }

        /// <summary>
        /// Whether the user must sign in again even with a live session of the service.
        /// </summary>
        public bool ForcePrompt { get; set; }

        public string RedirectUri { get; }

        public string[] Scope { get; }

        /// <summary>
        /// The proxy to reach the sign-in service through; none by default.
        /// </summary>
        public IWebProxy WebProxy { get; set; }
    }
}
