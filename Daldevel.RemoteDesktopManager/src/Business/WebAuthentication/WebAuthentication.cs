/*
 * Signs a user in to the Daldevel account over OpenID Connect with PKCE, and also handles token
 * refresh and password-grant tokens. Every public entry point first fetches the discovery document
 * to get the endpoints. Authenticate tries a silent sign-in by replaying cookies read from a local
 * SQLite cookie file against the authorization URL. If there are no cookies, a prompt is forced,
 * or the final URL does not reach the redirect URI, it falls back to an embedded browser dialog.
 * Both paths end in GetLoginParameters, which exchanges the code using the same verifier that
 * produced the challenge.
 */
using Daldevel.Cloud.ApiWrapper;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using IdentityModel;
using IdentityModel.Client;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class WebAuthentication
    {
        public WebAuthentication(DaldevelAuthenticationContext context)
        {
            this.AuthenticationContext = context;
        }

        public DaldevelAuthenticationContext AuthenticationContext { get; }

        /// <summary>
        /// Returns null when the browser path is cancelled, no browser is set, or the identity
        /// token yields no claims. Discovery failures throw from GetEndpoints.
        /// </summary>
        public DaldevelLoginCredentials Authenticate(string defaultUser, bool persistToken = true)
        {
            Endpoints endpoints = this.GetEndpoints();
            CookieContainer cookieContainer = this.GetCookieContainer(endpoints.AuthorizeEndpoint);
            // An empty container means there is no cookie file or no cookies for the authority
            // host, so a silent attempt could not succeed.
            if (cookieContainer.Count == 0 || this.AuthenticationContext.ForcePrompt)
                return this.WebBrowserAuth(endpoints, defaultUser, persistToken);
            // The verifier generated here must reach both the request URL, as its hash, and the
            // token exchange, so it is kept in a local across both calls.
            string codeVerifier = this.GetCodeVerifier();
            string requestUrl = this.GetRequestUrl(endpoints, codeVerifier, defaultUser);
            HttpClient client = this.GetClient(cookieContainer);
            // HttpClient follows redirects by default, so the response carries the last URL
            // reached after the server's redirects.
            HttpResponseMessage result = client.GetAsync(new Uri(requestUrl)).Result;
            if (!result.IsSuccessStatusCode)
                return this.WebBrowserAuth(endpoints, defaultUser, persistToken);
            string response = result.RequestMessage.RequestUri.ToString();
            // Reaching the redirect URI means the cookies were accepted and the server issued a
            // code without showing a login page.
            if (!response.Contains(this.AuthenticationContext.RedirectUri))
                return this.WebBrowserAuth(endpoints, defaultUser, persistToken);
            return this.GetLoginParameters(response, endpoints, codeVerifier, persistToken);
        }

        /// <summary>
        /// Uses the refresh-token grant with the client id posted in the body. Both returned values
        /// are empty strings on an error response or on any exception, so callers must test for
        /// empty values rather than catch exceptions.
        /// </summary>
        public (string refreshToken, string accessToken) RefreshToken(string token)
        {
            Endpoints endpoints = this.GetEndpoints();
            HttpClient client = this.GetClient();
            try
            {
                TokenResponse result = client.RequestRefreshTokenAsync(new RefreshTokenRequest()
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = this.AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = token,
                    Parameters = (IDictionary<string, string>)new Dictionary<string, string>()
                }).Result;
                return result.IsError ? (string.Empty, string.Empty) : (result.RefreshToken, result.AccessToken);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Uses the resource-owner password grant and returns only the access token, or an empty
        /// string on an error response or exception.
        /// </summary>
        public string ApplicationPasswordToken(string username, string password)
        {
            Endpoints endpoints = this.GetEndpoints();
            HttpClient client = this.GetClient();
            try
            {
                TokenResponse result = client.RequestPasswordTokenAsync(new PasswordTokenRequest()
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = this.AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    UserName = username,
                    Password = password,
                    Parameters = (IDictionary<string, string>)new Dictionary<string, string>()
                }).Result;
                return !result.IsError ? result.AccessToken : string.Empty;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// A handler is used only when a proxy or a cookie container must be applied; otherwise a
        /// plain HttpClient with default settings is returned. Each call creates a new client.
        /// </summary>
        private HttpClient GetClient(CookieContainer container = null)
        {
            bool flag = false;
            HttpClientHandler httpClientHandler = new HttpClientHandler();
            if (this.AuthenticationContext.WebProxy != null)
            {
                flag = true;
                httpClientHandler.Proxy = this.AuthenticationContext.WebProxy;
                httpClientHandler.UseProxy = true;
            }
            if (container != null)
            {
                flag = true;
                httpClientHandler.CookieContainer = container;
            }
            return !flag ? new HttpClient() : new HttpClient((HttpMessageHandler)httpClientHandler);
        }

        private string GetCodeVerifier()
        {
            // 32 random bytes encoded as base64url give a 43-character verifier, within the 43 to
            // 128 characters that PKCE allows.
            return CryptoRandom.CreateUniqueId(32, CryptoRandom.OutputFormat.Base64Url);
        }

        private Endpoints GetEndpoints()
        {
            HttpClient discoveryClient = this.GetClient();
            DiscoveryDocumentResponse discovery = (DiscoveryDocumentResponse)null;
            // Discovery runs on its own task and races a 5-second sleep; whichever finishes first
            // releases WaitAny.
            Task task = Task.Run((Action)(() => discovery = discoveryClient.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest()
            {
                Address = this.AuthenticationContext.Authority,
                Policy = new DiscoveryPolicy()
            }).Result));
            Task timeout = Task.Run((Action)(() => Thread.Sleep(5000)));
            Task.WaitAny(task, timeout);
            // A null document covers both a discovery slower than 5 seconds and a discovery task
            // that threw, since neither one assigned the captured variable before the wait ended.
            switch (discovery)
            {
                case null:
                    throw new Exception("Unable to connect to Daldevel account.");
                default:
                    // A document returned with an error is rethrown with the server's error text
                    // and its inner exception attached.
                    if (discovery.IsError)
                        throw new Exception("Unable to connect to Daldevel account. \r\n " + discovery.Error, discovery.Exception);
                    return new Endpoints(discovery);
            }
        }

        private DaldevelLoginCredentials GetLoginParameters(
          string url,
          Endpoints endpoints,
          string codeVerifier,
          bool persistToken = true)
        {
            AuthorizeResponse authorizeResponse = new AuthorizeResponse(url);
            HttpClient client = this.GetClient();
            // The code is redeemed with the same verifier whose hash went into the request URL;
            // the token endpoint checks one against the other.
            TokenResponse result = client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest()
            {
                Address = endpoints.TokenEndpoint,
                ClientId = this.AuthenticationContext.ClientID,
                ClientCredentialStyle = ClientCredentialStyle.PostBody,
                Code = authorizeResponse.Code,
                RedirectUri = this.AuthenticationContext.RedirectUri,
                CodeVerifier = codeVerifier,
                Parameters = (IDictionary<string, string>)new Dictionary<string, string>()
            }).Result;
            // Claims come from the identity token, checked with the client id and the discovered
            // endpoints. A null result returns null and nothing is persisted.
            UserClaims claims = UserClaims.FromIdentityToken(result.IdentityToken, this.AuthenticationContext.ClientID, endpoints);
            if (claims == null)
                return (DaldevelLoginCredentials)null;
            // The refresh token is stored in the options, keyed by the username claim.
            if (persistToken)
                OptionManager.Options.AddLucidRefreshToken(claims.GetClaimValue("username"), result.RefreshToken);
            return new DaldevelLoginCredentials(claims.GetClaimValue("username"), result.AccessToken, result.RefreshToken, claims.GetClaimValue("picture"), this.AuthenticationContext);
        }

        private string GetRequestUrl(Endpoints endpoints, string codeVerifier, string defaultUser)
        {
            string str;
            // The challenge is base64url(SHA-256(UTF-8 verifier)): a 43-character verifier hashes
            // to 32 bytes, which encode to 43 characters.
            using (System.Security.Cryptography.SHA256 shA256 = System.Security.Cryptography.SHA256.Create())
                str = Base64Url.Encode(shA256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier)));
            // Nonce and state are fresh 16-byte random values of 22 base64url characters each.
            // Scope entries are joined with single spaces.
            Dictionary<string, string> dictionary = new Dictionary<string, string>()
            {
                {
                    "response_type",
                    "code"
                },
                {
                    "nonce",
                    CryptoRandom.CreateUniqueId(16, CryptoRandom.OutputFormat.Base64Url)
                },
                {
                    "state",
                    CryptoRandom.CreateUniqueId(16, CryptoRandom.OutputFormat.Base64Url)
                },
                {
                    "code_challenge",
                    str
                },
                {
                    "code_challenge_method",
                    "S256"
                },
                {
                    "client_id",
                    this.AuthenticationContext.ClientID
                },
                {
                    "scope",
                    string.Join(" ", this.AuthenticationContext.Scope)
                },
                {
                    "redirect_uri",
                    this.AuthenticationContext.RedirectUri
                }
            };
            // Optional parameters are added only when they apply: login_hint for a known user, and
            // prompt=login when a fresh login is forced.
            if (!string.IsNullOrEmpty(defaultUser))
                dictionary.Add("login_hint", defaultUser);
            if (this.AuthenticationContext.ForcePrompt)
                dictionary.Add("prompt", "login");
            // The machine name is sent as a hostname parameter when it is available. Any failure
            // reading it is ignored so that the URL is still built.
            try
            {
                string hostName = Environment.MachineName;
                if (!string.IsNullOrEmpty(hostName))
                    dictionary.Add("hostname", hostName);
            }
            catch (Exception)
            {
            }
            // Builds the authorization URL by appending the dictionary entries to the authorize
            // endpoint as a query string.
            return new RequestUrl(endpoints.AuthorizeEndpoint).Create((object)dictionary);
        }

        private DaldevelLoginCredentials WebBrowserAuth(
          Endpoints endpoints,
          string defaultUser,
          bool persistToken = true)
        {
            string codeVerifier = this.GetCodeVerifier();
            IDaldevelAuthenticationBrowser browser = this.AuthenticationContext.Browser;
            if (browser == null)
                return (DaldevelLoginCredentials)null;
            string responseUrl = string.Empty;
            // The handler captures the first navigation whose URL contains the redirect URI and
            // closes the browser. Other navigations pass through untouched.
            browser.OnNavigating += (DaldevelAuthenticationBrowserNavigatingEventHandler)((sender, uri) =>
           {
               if (!uri.ToString().Contains(this.AuthenticationContext.RedirectUri))
                   return;
               responseUrl = uri.ToString();
               sender.Close();
           });
            browser.Open(this.GetRequestUrl(endpoints, codeVerifier, defaultUser));
            // Only an OK dialog result leads to the code exchange with the captured URL; any other
            // result returns null.
            return ((IAuthenticationDialog)browser).ShowDialog() != System.Windows.Forms.DialogResult.OK ? (DaldevelLoginCredentials)null : this.GetLoginParameters(responseUrl, endpoints, codeVerifier, persistToken);
        }

        private string BuildConnectionString()
        {
            string path = Path.Combine(FileManager.ApplicationHomeDirectory, "cookies.txt");
            // An empty string signals that no cookies.txt exists in the application home
            // directory, and GetCookieContainer treats that as having no cookies.
            return File.Exists(path) ? new SqliteConnectionStringBuilder()
            {
                DataSource = path
            }.ToString() : string.Empty;
        }

        /// <summary>
        /// Any failure while reading cookies is logged and swallowed, and whatever cookies were
        /// added before it are returned.
        /// </summary>
        private CookieContainer GetCookieContainer(string url)
        {
            Uri uri = new Uri(url);
            CookieContainer cookieContainer = new CookieContainer();
            try
            {
                string connectionString = this.BuildConnectionString();
                if (string.IsNullOrEmpty(connectionString))
                    return cookieContainer;
                Daldevel.RemoteDesktopManager.Business.DataSources.SQLite.SQLiteHelper.LoadCodec();
                using (SqliteConnection connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT name, value, path FROM moz_cookies WHERE host LIKE @Host";
                        // The host is matched as a substring, so the pattern %auth.example.com%
                        // also matches rows for sub.auth.example.com.
                        command.Parameters.Add(new SqliteParameter("@Host", (object)("%" + uri.Host + "%")));
                        using (SqliteDataReader sqliteDataReader = command.ExecuteReader())
                        {
                            while (sqliteDataReader.Read())
                            {
                                string name = ((IDataReader)sqliteDataReader).GetString(0);
                                string val = ((IDataReader)sqliteDataReader).GetString(1);
                                string str = ((IDataReader)sqliteDataReader).GetString(2);
                                // Each row is added under the authorization URI with its stored
                                // name, value and path; no other stored attribute is read.
                                cookieContainer.Add(uri, new Cookie(name, val, str));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
            return cookieContainer;
        }
    }
}
