/*
 * Describes the FTP connection type to the rest of the application. The constructor sets its
 * capability flags, and the getters and setters map the generic host, user, password and port
 * values onto the connection's Ftp sub-object. When Ftp.Anonymous is set, the user-name and
 * password getters return null. The matching setters clear Anonymous whenever they write a
 * non-empty value. The sub-mode index constants tie together GetSubModes,
 * SupportEmbeddedInSubMode, SupportExternalInSubMode, the nested sub-template and
 * PreparePrivateKey. PreparePrivateKey resolves a shared, personal or generated key entry and
 * writes its key material and any override credentials back into the connection in place.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class FtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string FILEZILLA_APPLICATION_NAME = "Filezilla";
        public const string FILEZILLA_APPLICATION_FILE_NAME = "filezilla.exe";
        /// <summary>
        /// Process names that GetOpenedConnections uses to find running external clients.
        /// </summary>
        public const string FILEZILLA_PROCESS_NAME = "filezilla";

        /// <summary>
        /// Sub-mode indexes 0 to 2 match the positions of the labels that GetSubModes returns
        /// ("Application", "Built-in FTP", "Built-in SFTP"). Connection.SubMode is compared against
        /// these numbers.
        /// </summary>
        public const int SubModeApplicationIndex = 0;
        public const int SubModeNativeFTPIndex = 1;
        public const int SubModeNativeSFTPIndex = 2;
        public const int SubModeNativeSCPIndex = 3;

        public const string EXPLORER_APPLICATION_NAME = null;
        public const string EXPLORER_APPLICATION_FILE_NAME = "Explorer.exe";
        public const string WINSCP_APPLICATION_NAME = "WinSCP";
        public const string WINSCP_APPLICATION_FILE_NAME = "WinSCP.exe";
        public const string WINSCP_PROCESS_NAME = "WinSCP";

        public FtpConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_Ftp, Daldevel.RemoteDesktopManager.ConnectionType.Ftp, Daldevel.RemoteDesktopManager.Managers.SvgNames.Ftp)
        {
            SupportEmbedded = true;
            SupportPing = true;
            SupportConnectionOverrides = true;
            SupportBuiltIn = true;
            // Display names of the external clients this type can launch. Explorer appears here
            // under its display text rather than through EXPLORER_APPLICATION_NAME.
            SupportedApplications = new string[] { FILEZILLA_APPLICATION_NAME, WINSCP_APPLICATION_NAME, "Windows Explorer" };
            RegisterInstallationPaths();
            this.SupportPrivateKey = true;
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is built on every read, so a caller that changes the returned array
                // does not affect later reads.
                return new string[] { "FILEZILLA", "WINSCP", "SMARTFTP", "FTPS", "SFTP", "SCP" };
            }
        }

        public override ConnectionSubTemplateDescriptor[] SubTemplateDescriptors
        {
            get
            {
                // The only sub-template offered. Applying it puts the connection into the
                // Application sub-mode with FtpApplication.Filezilla (see
                // ConnectionFtpSubTemplateDescriptor.Apply).
                var descriptor = new ConnectionFtpSubTemplateDescriptor("FileZilla", "Filezilla", Daldevel.RemoteDesktopManager.FtpApplication.Filezilla, false);

                return new ConnectionSubTemplateDescriptor[] { descriptor };
            }
        }

        public override string GetHost(Connection connection)
        {
            return connection.Ftp.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // An anonymous connection reports no password even if one is still stored in
            // Ftp.Password, so callers see no credential to send.
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }
            return connection.Ftp.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                // -1 stands for "no port" when there is no connection.
                return -1;
            }
            return connection.Ftp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            // The same anonymous rule as GetHostPassword: a stored user name is hidden while
            // Anonymous is set.
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }
            return connection.Ftp.UserName;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Looks for running processes of both external clients, so either client's sessions
            // are listed.
            return this.GetOpenedConnectionsFromProcess(FILEZILLA_PROCESS_NAME, WINSCP_PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            // A saved session name takes precedence over the host. For example, SessionName "prod"
            // with Host "srv1" gives "prod", while an empty SessionName gives "srv1".
            if (!string.IsNullOrEmpty(connection.Ftp.SessionName))
            {
                return connection.Ftp.SessionName;
            }
            return connection.Ftp.Host;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Only connections whose type is Ftp have key data in their Ftp sub-object; every
            // other type gets null.
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.Ftp)
            {
                return null;
            }

            return connection.Ftp.ToPrivateKey();
        }

        public override string[] GetSubModes()
        {
            return new string[] { "Application", "Built-in FTP", "Built-in SFTP" };
        }

        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Stays null unless a shared or personal key entry is found. It is also null for
            // MyPersonalPrivateKey, because neither lookup runs for that type; that case is
            // handled in the final else-if.
            Connection privateKeyConnection = null;

            // Shared keys are looked up through ConnectionService and personal keys through
            // PrivateConnectionService, both by PrivateKeyConnectionID. If the id matches nothing,
            // the connection is left unchanged.
            if (connection.Ftp.PrivateKeyType == Daldevel.RemoteDesktopManager.PrivateKeyType.SharePrivateKey)
            {
                privateKeyConnection = Daldevel.RemoteDesktopManager.Kernel.ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }
            else if (connection.Ftp.PrivateKeyType == Daldevel.RemoteDesktopManager.PrivateKeyType.PersonalPrivateKey)
            {
                privateKeyConnection = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (privateKeyConnection != null)
            {
                // Overrides are applied to the result of Copy() rather than to the entry returned
                // by the lookup.
                privateKeyConnection = privateKeyConnection.Copy();
                Daldevel.RemoteDesktopManager.Kernel.ConnectionOverrideService.ApplyOverride(privateKeyConnection, Daldevel.RemoteDesktopManager.OverrideMode.InMemorySessionOnlyCredentials, true);

                // PrivateKeyType is overwritten with the linked entry's own key type. After this
                // runs, the connection no longer refers to the shared or personal entry, and a
                // second call follows the new type instead.
                connection.Ftp.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;
                // Override credentials go to the host credentials in every sub-mode except
                // built-in FTP (index 1). In that sub-mode they go to the separate
                // FtpSshUserName/FtpSshPassword fields instead.
                if (connection.SubMode != FtpConnectionTypeDescriptor.SubModeNativeFTPIndex)
                {
                    // Empty override values are skipped, so the connection's existing user name
                    // and password stay in place.
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.Ftp.FtpSshUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    }
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.Ftp.FtpSshPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
            }
            else if (connection.Ftp.PrivateKeyType == Daldevel.RemoteDesktopManager.PrivateKeyType.MyPersonalPrivateKey)
            {
                // Builds the key entry from the template service rather than looking it up by id.
                var podConnection = Daldevel.RemoteDesktopManager.Kernel.TemplateService.CreateMyPersonalPrivateKey(false);

                connection.Ftp.PrivateKeyType = podConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = podConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = podConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = podConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = podConnection.Credentials.PrivateKeyPromptForPassPhrase;

                // Unlike the linked-entry branch, the override credentials here always go to the
                // host credentials, whatever the sub-mode.
                if (!string.IsNullOrEmpty(podConnection.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = podConnection.Credentials.PrivateKeyOverrideUsername;
                }
                if (!string.IsNullOrEmpty(podConnection.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = podConnection.Credentials.PrivateKeyOverridePassword;
                }
            }
        }
        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            connection.Ftp.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            // A null or empty password is still stored but leaves Anonymous unchanged. Only a
            // non-empty password switches the connection out of anonymous mode. Returns false only
            // when there is no connection.
            connection.Ftp.Password = password;
            if (!string.IsNullOrEmpty(password))
            {
                connection.Ftp.Anonymous = false;
            }

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }
            connection.Ftp.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            connection.Ftp.UserName = userName;

            // Same rule as SetHostPassword: only a non-empty user name clears Anonymous.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.Ftp.Anonymous = false;
            }
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }

            // Non-FTP connections are ignored silently, matching GetPrivateKey.
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.Ftp)
            {
                return;
            }

            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }

        public override bool SupportEmbeddedInSubMode(int subMode)
        {
            // Embedded display is allowed for the built-in FTP (1) and built-in SFTP (2)
            // sub-modes.
            return subMode == 1 || subMode == 2;
        }

        public override bool SupportExternalInSubMode(int subMode)
        {
            // Only the Application sub-mode (0) launches an external program.
            return subMode == 0;
        }

        private void RegisterInstallationPaths()
        {

        }

        /// <summary>
        /// Sub-template that switches a connection to a given external client in the Application
        /// sub-mode.
        /// </summary>
        private class ConnectionFtpSubTemplateDescriptor : ConnectionSubTemplateDescriptor
        {
            public ConnectionFtpSubTemplateDescriptor(string subTemplateId, string name, Daldevel.RemoteDesktopManager.FtpApplication application, bool isDeprecated)
                : base(subTemplateId, name, isDeprecated)
            {
                this.Application = application;
            }

            private Daldevel.RemoteDesktopManager.FtpApplication Application { get; set; }

            public override void Apply(Connection connection)
            {
                // The two assignments come after base.Apply, so they hold their values whatever
                // the base method writes.
                base.Apply(connection);

                connection.SubMode = FtpConnectionTypeDescriptor.SubModeApplicationIndex;
                connection.Ftp.Application = this.Application;
            }
        }
    }
}
