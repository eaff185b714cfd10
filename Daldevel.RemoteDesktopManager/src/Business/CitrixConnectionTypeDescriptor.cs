/*
 * Describes the ICA connection type: its capability flags, its search keyword, and how host, port
 * and launch parameter are read from and written to the connection's Citrix settings. The host is
 * stored without a port and the port is stored on its own, so the setters split a combined value
 * and GetHostWithPort joins them again through BusinessHelper. The launch parameter is a quoted
 * file name for the two certificate-issuer modes, and otherwise the raw host with an optional port
 * suffix.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CitrixConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "wfica32.exe";

        public CitrixConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_ICA, ConnectionType.ICA, Daldevel.RemoteDesktopManager.Managers.SvgNames.Citrix)
        {
            this.SupportExternal = true;
            this.SupportEmbedded = true;
            this.SupportFullscreen = true;
            this.SupportPing = true;
            this.SupportConnectionOverrides = true;
            // Installation paths are registered when the descriptor is built; CultureChanged
            // clears them and registers them again.
            this.RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get { return new string[] { "XEN" }; }
        }

        /// <summary>
        /// Clearing first means the list holds only the entries registered after the culture
        /// change.
        /// </summary>
        public override void CultureChanged()
        {
            InstallationPathInfoList.Clear();
            RegisterInstallationPaths();
        }

        public override string GetHost(Connection connection)
        {
            return BusinessHelper.TrimPort(connection.Citrix.Host);
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Citrix.Port;
        }

        public override string GetHostWithPort(Connection connection)
        {
            return BusinessHelper.BuildHost(this.GetHost(connection), connection.Citrix.Port);
        }

        public override string GetParameter(Connection connection)
        {
            // Both certificate-issuer modes launch from a file, so the parameter is the file name
            // passed through EnsureQuote instead of a host address.
            if ((connection.Citrix.CitrixType == CitrixType.IcaThroughMFCertIssuer) || (connection.Citrix.CitrixType == CitrixType.WindowsRemoteAppThroughMFCertIssuer))
            {
                return Daldevel.Utils.StringUtils.EnsureQuote(connection.Citrix.FileName, false);
            }
            else
            {
                string port = string.Empty;

                // A port of zero means none is set, so nothing is appended: host srv1 with port
                // 1494 gives srv1:1494, and with port 0 it gives just srv1.
                if (connection.Citrix.Port > 0)
                {
                    port = ":" + connection.Citrix.Port;
                }

                return connection.Citrix.Host + port;
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.Citrix.Host = BusinessHelper.TrimPort(host);
        }

        public override void SetHostPort(Connection connection, int port)
        {
            // Negative ports are clamped to zero, which GetParameter treats as no port.
            if (port < 0)
            {
                port = 0;
            }

            connection.Citrix.Port = port;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            this.SetHost(connection, host);
            // -1 is the fallback handed to ExtractPort; if that value comes back, SetHostPort
            // clamps it and 0 is stored.
            this.SetHostPort(connection, BusinessHelper.ExtractPort(host, -1));
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
