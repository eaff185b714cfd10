/*
 * Maps the generic host, port, credential, CSV and image operations of a connection type onto a
 * web-browser session. Reads take host, port and full host from the main URL: GetHost, GetHostPort
 * and GetHostWithPort parse it with System.Uri and fall back to null or 80 when parsing throws.
 * Writes rebuild the stored URL in SetHost, and SetHostPort routes through it too. Credentials are
 * read from and written to the connection's Web settings. The constructor sets fixed capability
 * flags, icon fields per browser sub-type and the supported-application list, then appends
 * installation path entries to InstallationPathInfoList.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Managers.Command;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes the web session type: the URL is the single source for host, port and full host,
    /// while credentials live on the Web settings.
    /// </summary>
    public class WebBrowserConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        // strings
        public const string FIREFOX_APPLICATION_FILE_NAME = "firefox.app";

        /// <summary>
        /// The *_APPLICATION_NAME constants are display names reused in SupportedApplications and
        /// in the installation path entries; the *_FILE_NAME constants are the file names those
        /// entries carry.
        /// </summary>
        public const string FIREFOX_APPLICATION_NAME = "Firefox";

        public const string GOOGLE_CHROME_APPLICATION_FILE_NAME = "chrome.app";
        public const string GOOGLE_CHROME_APPLICATION_NAME = "Google Chrome";

        public const string SAFARI_APPLICATION_FILE_NAME = "safari.app";
        public const string SAFARI_APPLICATION_NAME = "Apple Safari";

        public const string XUL_RUNNER_APPLICATION_FILE_NAME = "xulrunner.app";
        public const string XUL_RUNNER_APPLICATION_NAME = "GeckoFX xulrunner";

        /// <summary>
        /// Each browser sub-type has its own small and large icon, chosen by GetLargeImage and
        /// GetSmallImage with a string comparison against WebBrowserApplication names.
        /// </summary>
        private readonly Image largeImageChrome;
        private readonly Image largeImageDefault;
        private readonly Image largeImageEdge;
        private readonly Image largeImageFirefoxMozNET;
        private readonly Image largeImageIE;
        private readonly Image largeImageOpera;
        private readonly Image largeImageSafari;

        private readonly Image smallImageChrome;
        private readonly Image smallImageDefault;
        private readonly Image smallImageEdge;
        private readonly Image smallImageFirefoxMozNET;
        private readonly Image smallImageIE;
        private readonly Image smallImageOpera;
        private readonly Image smallImageSafari;

        private readonly Image xlargeImageChrome;
        private readonly Image xlargeImageDefault;
        private readonly Image xlargeImageEdge;
        private readonly Image xlargeImageFirefoxMozNET;
        private readonly Image xlargeImageIE;
        private readonly Image xlargeImageOpera;
        private readonly Image xlargeImageSafari;

        /// <summary>
        /// Sub-type icons are preloaded once here so the image lookups below only compare strings
        /// and return fields.
        /// </summary>
        public WebBrowserConnectionTypeDescriptor()
            : base(
                BusinessResources.ConnectionType_WebBrowser,
                global::Daldevel.RemoteDesktopManager.ConnectionType.Web,
                SvgNames.Web)
        {
            // These capability flags are fixed for every web entry; GetCsvValues checks
            // SupportCredentials, so clearing that flag would blank all exported credential cells.
            base.SupportEmbedded = true;
            base.SupportExternal = true;
            base.SupportPreConnect = true;
            base.SupportBatchEdit = true;
            base.SupportCredentialRepository = true;
            base.SupportCredentials = true;
            base.SupportConnectionOverrides = true;
            base.SupportNetworkScan = true;

            // Default, large and extra-large images share the same large resource for every
            // browser.
            this.smallImageDefault = ImageResources.SessionWebBrowserSmall;
            this.largeImageDefault = ImageResources.SessionWebBrowserLarge;
            this.xlargeImageDefault = ImageResources.SessionWebBrowserLarge;

            this.smallImageFirefoxMozNET = ImageResources.SessionFirefoxSmall;
            this.largeImageFirefoxMozNET = ImageResources.SessionFirefoxLarge;
            this.xlargeImageFirefoxMozNET = ImageResources.SessionFirefoxLarge;

            this.smallImageIE = ImageResources.SessionIESmall;
            this.largeImageIE = ImageResources.SessionIELarge;
            this.xlargeImageIE = ImageResources.SessionIELarge;

            this.smallImageSafari = ImageResources.SessionSafariSmall;
            this.largeImageSafari = ImageResources.SessionSafariLarge;
            this.xlargeImageSafari = ImageResources.SessionSafariLarge;

            this.smallImageChrome = ImageResources.SessionGoogleChromeSmall;
            this.largeImageChrome = ImageResources.SessionGoogleChromeLarge;
            this.xlargeImageChrome = ImageResources.SessionGoogleChromeLarge;

            this.smallImageChrome = ImageResources.SessionGoogleChromeSmall;
            this.largeImageChrome = ImageResources.SessionGoogleChromeLarge;
            this.xlargeImageChrome = ImageResources.SessionGoogleChromeLarge;

            this.smallImageEdge = ImageResources.SessionEdgeSmall;
            this.largeImageEdge = ImageResources.SessionEdgeLarge;
            this.xlargeImageEdge = ImageResources.SessionEdgeLarge;

            this.smallImageOpera = ImageResources.SessionOperaSmall;
            this.largeImageOpera = ImageResources.SessionOperaLarge;
            this.xlargeImageOpera = ImageResources.SessionOperaLarge;

            // BuiltIn is also the first value offered by ConnectionSubTypeValues.
            base.SupportBuiltIn = true;
            // These display names are matched against installation path entries, so they must stay
            // in step with the names registered below.
            base.SupportedApplications = new string[]
            {
                SAFARI_APPLICATION_NAME,
                GOOGLE_CHROME_APPLICATION_NAME,
                "Internet Explorer",
                FIREFOX_APPLICATION_NAME,
                "Microsoft Edge",
                "Opera"
            };

            // Runs last in the constructor and appends three installation path entries each time a
            // descriptor is constructed.
            this.RegisterInstallationPaths();
        }

        /// <summary>
        /// Order here is the order the sub-types are offered; the image lookups accept each of
        /// these values.
        /// </summary>
        public override string[] ConnectionSubTypeValues
        {
            get
            {
                // A fresh array is built on every read, so a caller that changes it does not
                // affect later reads.
                return new string[]
                {
                    WebBrowserApplication.BuiltIn.ToString(),
                    WebBrowserApplication.Firefox.ToString(),
                    WebBrowserApplication.Chrome.ToString(),
                    WebBrowserApplication.IE11WithHeader.ToString(),
                    WebBrowserApplication.Safari.ToString(),
                    WebBrowserApplication.Opera.ToString(),
                    WebBrowserApplication.Edge.ToString()
                };
            }
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override string[] Keywords
        {
            // Keywords are returned upper-case in a new array on each call.
            get { return new[] { "CHROME", "FIREFOX", "IE", "INTERNET EXPLORER", "GOOGLE", "SAFARI", "GECKO", "MOZNET", "EDGE", "OPERA" }; }
        }

        /// <summary>
        /// Column order must match the value order built in GetCsvValues, since the rows are
        /// written positionally.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
        {
            // The six fixed columns come first, and GetCsvColumnsCustom then appends any extra
            // columns to the same list, in the same way GetCsvValuesCustom extends the values.
            var list = new List<string>(new string[] { "Host", "URL", "Port", "CredentialUserName", "CredentialDomain", "CredentialPassword" });
            this.GetCsvColumnsCustom(connection, list);
            return list.ToArray();
        }

        public override string[] GetCsvValues(Connection connection, bool allowPassword)
        {
            // The host comes through ConnectionTypeService, while url is the stored WebBrowserUrl
            // rather than the WebBrowserUrlMain value that the getters below use.
            string host = ConnectionTypeService.GetHost(connection);
            string url = connection.WebBrowserUrl;
            // A port of zero or below is exported as an empty cell, letting the URL carry the
            // effective port.
            string port = connection.HostPort > 0 ? connection.HostPort.ToString(CultureInfo.InvariantCulture) : string.Empty;
            string userName = string.Empty;
            string domain = string.Empty;
            string password = string.Empty;

            // Credentials stay empty when the type does not support them, and the password stays
            // empty unless the export allows it and revealing is both enabled and allowed for this
            // entry.
            if (this.SupportCredentials)
            {
                userName = ConnectionTypeService.GetHostUserName(connection, false);
                domain = ConnectionTypeService.GetHostDomain(connection, false);

                if (allowPassword && !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false))
                {
                    password = ConnectionTypeService.GetHostPassword(connection, false);
                }
            }

            // Values are listed in exactly the column order of GetCsvColumns; reordering either
            // list alone would shift every cell under the wrong header.
            var list = new List<string>(new string[] { host, url, port, userName, domain, password });
            this.GetCsvValuesCustom(connection, list);
            return list.ToArray();
        }

        public override int GetDefaultPort(Connection connection)
        {
            if (connection == null)
            {
                // Without a connection there is no URL to inspect, so the plain web port is
                // assumed.
                return 80;
            }

            // A main URL that begins with the https scheme, in any letter case, gives 443; plain
            // http, a URL with no scheme, or anything else gives 80.
            if (connection.WebBrowserUrlMain.ToUpperInvariant().StartsWith("HTTPS://"))
            {
                return 443;
            }

            return 80;
        }

        /// <summary>
        /// A URL that Uri cannot parse, such as one without a scheme, gives null instead of
        /// throwing.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            try
            {
                // The Uri constructor throws for a relative or scheme-less value such as a bare
                // host name, which the catch below turns into null.
                Uri uri = new Uri(connection.WebBrowserUrlMain);
                return uri.Host;
            }
            catch
            {
                return null;
            }
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Web.Domain;
        }

        public override string GetHostFull(Connection connection)
        {
            return connection.WebBrowserUrlMain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Web.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            try
            {
                Uri uri = new Uri(connection.WebBrowserUrlMain);
                return uri.Port;
            }
            catch
            {
                return 80;
            }
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Web.UserName;
        }

        public override string GetHostWithPort(Connection connection)
        {
            try
            {
                Uri uri = new Uri(connection.WebBrowserUrlMain);

                if (uri.Port == 80)
                {
                    return uri.Host;
                }

                return uri.Host + ":" + uri.Port;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only a "$DYNAMIC_PORT$" placeholder in the URL is replaced; a URL without it is passed
        /// to SetHost unchanged.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            this.SetHost(connection, connection.WebBrowserUrl.Replace("$DYNAMIC_PORT$", port.ToString()));
        }

        /// <summary>
        /// Unknown or null sub-types fall back to the base default image rather than failing.
        /// </summary>
        public override Image GetLargeImage(string connectionSubType)
        {
            // The == comparison on strings is ordinal and case-sensitive, so a sub-type that
            // differs from the enum name only in letter case falls through to the default image.
            if (connectionSubType == WebBrowserApplication.BuiltIn.ToString())
            {
                return this.largeImageDefault;
            }
            else if (connectionSubType == WebBrowserApplication.Firefox.ToString())
            {
                return this.largeImageFirefoxMozNET;
            }
            else if (connectionSubType == WebBrowserApplication.IE11WithHeader.ToString())
            {
                return this.largeImageIE;
            }
            else if (connectionSubType == WebBrowserApplication.Chrome.ToString())
            {
                return this.largeImageChrome;
            }
            else if (connectionSubType == WebBrowserApplication.Safari.ToString())
            {
                return this.largeImageSafari;
            }
            else if (connectionSubType == WebBrowserApplication.Opera.ToString())
            {
                return this.largeImageOpera;
            }
            else if (connectionSubType == WebBrowserApplication.Edge.ToString())
            {
                return this.largeImageEdge;
            }

            return this.DefaultLargeImage;
        }

        public override string GetParameter(Connection connection)
        {
            // GetParameter, GetHostFull and GetUrl all return the same main URL, so the launch
            // parameter and the displayed full host stay identical.
            return connection.WebBrowserUrlMain;
        }

        public override Image GetSmallImage(string connectionSubType)
        {
            // Same string checks and fallback as GetLargeImage, returning the small icon fields
            // instead.
            if (connectionSubType == WebBrowserApplication.BuiltIn.ToString())
            {
                return this.smallImageDefault;
            }
            else if (connectionSubType == WebBrowserApplication.Firefox.ToString())
            {
                return this.smallImageFirefoxMozNET;
            }
            else if (connectionSubType == WebBrowserApplication.IE11WithHeader.ToString())
            {
                return this.smallImageIE;
            }
            else if (connectionSubType == WebBrowserApplication.Chrome.ToString())
            {
                return this.smallImageChrome;
            }
            else if (connectionSubType == WebBrowserApplication.Safari.ToString())
            {
                return this.smallImageSafari;
            }
            else if (connectionSubType == WebBrowserApplication.Opera.ToString())
            {
                return this.smallImageOpera;
            }
            else if (connectionSubType == WebBrowserApplication.Edge.ToString())
            {
                return this.smallImageEdge;
            }

            return this.DefaultSmallImage;
        }

        public override string GetUrl(Connection connection)
        {
            return connection.WebBrowserUrlMain;
        }

        /// <summary>
        /// The sub-type is ignored, so every browser variant counts as a web entry.
        /// </summary>
        public override bool IsOfType(global::Daldevel.RemoteDesktopManager.ConnectionType connectionType, string connectionSubType)
        {
            // base.ConnectionType is the Web value passed to the base constructor, so only the
            // type itself decides the match.
            return base.ConnectionType == connectionType;
        }

        /// <summary>
        /// Null or empty input leaves the existing URL untouched.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (string.IsNullOrEmpty(host))
                return;


            // Input already starting with a scheme replaces the whole URL; with ForceHttps set, a
            // leading http scheme is upgraded case-insensitively.
            if (host.ToUpper().StartsWith("HTTP"))
            {
                // Upgrading only happens for input that already names the http scheme; an https
                // URL or another scheme is stored as given.
                if (host.ToUpper().StartsWith("HTTP://") && connection.Web.ForceHttps)
                    host = Regex.Replace(host, "http://", "https://", RegexOptions.IgnoreCase);
                // The whole URL, including any path and query, replaces the stored one.
                connection.WebBrowserUrl = host;
            }
            else
            {
                // -1 is the marker for a host with no port.
                int port = BusinessManager.HelperService.ExtractPort(host, -1);               
                
                // The stored URL is read before any change, because the template check below
                // depends on its current content.
                string url = connection.WebBrowserUrl;

                // A URL template holding host variables keeps its path and only has the variables
                // filled, so a bare host does not discard it.
                if (url != null && (url.Contains(VariableManager.HostVariable) || url.Contains(VariableManager.HostParentVariable) || url.Contains(VariableManager.HostWithoutDomainVariable)))
                {
                    // Both host variables receive the host exactly as given, while the
                    // without-domain variable receives the result of GetHostWithoutDomain; once
                    // filled, the variables are gone, so a later SetHost call takes one of the
                    // branches below and rebuilds the URL from scratch.
                    connection.WebBrowserUrl = connection.WebBrowserUrl.Replace(VariableManager.HostVariable, host);
                    connection.WebBrowserUrl = connection.WebBrowserUrl.Replace(VariableManager.HostParentVariable, host);
                    connection.WebBrowserUrl = connection.WebBrowserUrl.Replace(VariableManager.HostWithoutDomainVariable, VariableManager.GetHostWithoutDomain(host));
                }
                else if (port == 443 || connection.Web.ForceHttps)
                {
                    // The host is passed through TrimPort before the https scheme is prefixed.
                    connection.WebBrowserUrl = "https://" + BusinessManager.HelperService.TrimPort(host);
                }
                else
                {
                    connection.WebBrowserUrl = "http://" + host;
                }
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            // Domain, password and user name setters write straight to the Web settings, which the
            // matching getters and GetCsvValues read back.
            connection.Web.Domain = domain;
        }

        public override void SetHostFull(Connection connection, string host)
        {
            // Unlike SetHost, the value is stored unchanged, with no ForceHttps upgrade and no
            // template substitution.
            connection.WebBrowserUrl = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Web.Password = password;
            // The password is always stored, so the call always reports success.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Web.UserName = userName;
        }

        /*
         * Private methods
         */

        private void RegisterInstallationPaths()
        {
            // All browsers are registered under the Program Files folder of the running process.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // Each entry passes a display name, the Web connection type, a key string, the Program
            // Files folder, a file name constant and a label built from
            // MsgResources.InstallationPath, followed by positional flags and a final name; only
            // the second entry passes true as its second boolean flag.
            InstallationPathInfoList.Add(new InstallationPathInfo(String.Empty, GOOGLE_CHROME_APPLICATION_NAME, global::Daldevel.RemoteDesktopManager.ConnectionType.Web, "GoogleChromeInstallationPath", path, GOOGLE_CHROME_APPLICATION_FILE_NAME, "Google Chrome (chrome.exe) " + MsgResources.InstallationPath, "Web", "http://www.google.com/chrome", SvgNames.GoogleChrome, false, false, false, "GoogleChrome"));
            InstallationPathInfoList.Add(new InstallationPathInfo(String.Empty, FIREFOX_APPLICATION_NAME, global::Daldevel.RemoteDesktopManager.ConnectionType.Web, "FirefoxInstallationPath", path, FIREFOX_APPLICATION_FILE_NAME, "Mozilla Firefox (firefox.exe) " + MsgResources.InstallationPath, "Web", "http://www.mozilla.com/en-US/firefox/firefox.html", SvgNames.Firefox, false, true, false, FIREFOX_APPLICATION_NAME));
            InstallationPathInfoList.Add(new InstallationPathInfo(String.Empty, SAFARI_APPLICATION_NAME, global::Daldevel.RemoteDesktopManager.ConnectionType.Web, "SafariInstallationPath", path, SAFARI_APPLICATION_FILE_NAME, "Safari (safari.exe) " + MsgResources.InstallationPath, "Web", "http://www.apple.com/safari/download/", SvgNames.Safari, false, false, false, "safari"));
        }
    }
}
