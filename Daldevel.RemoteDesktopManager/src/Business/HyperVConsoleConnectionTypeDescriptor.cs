/*
 * Describes the Hyper-V console connection type. The generic host, domain, user name and password
 * map onto the connection's HyperV sub-object. The parameter combines the host with the virtual
 * machine name. GetParentHypervisorHost derives a separate embedded RDP entry that targets the
 * same host with the same credentials. The constructor registers where the console program is
 * installed, and GetOpenedConnections finds running sessions by its process name.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class HyperVConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_NAME = "Hyper-V";
        public const string APPLICATION_FILE_NAME = "vmconnect.exe";
        /// <summary>
        /// Process name, without extension, that GetOpenedConnections matches.
        /// </summary>
        public const string PROCESS_NAME = "vmconnect";

        public HyperVConsoleConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_HyperV, Daldevel.RemoteDesktopManager.ConnectionType.HyperV, Daldevel.RemoteDesktopManager.Managers.SvgNames.HyperV)
        {
            SupportConnectionOverrides = true;
            ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Hypervisor;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportParentHypervisorHost = true;
            RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is built on each read, so changes a caller makes to it do not carry
                // over.
                return new string[] { "VM", "MICROSOFT" };
            }
        }

        public override bool CanOpen(Connection connection)
        {
            // Returns false whenever a machine name or machine id is set. Only when both are empty
            // does the answer depend on whether the connection supports remote commands.
            if (!string.IsNullOrEmpty(connection.HyperV.MachineName) || !string.IsNullOrEmpty(connection.HyperV.MachineID))
            {
                return false;
            }
            return Daldevel.RemoteDesktopManager.Managers.RemoteCommandManager.SupportsRemoteCommands(connection);
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            // Only this getter and SetHost check for a null connection; the other HyperV accessors
            // read the sub-object directly.
            return connection.HyperV.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.HyperV.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.HyperV.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.HyperV.UserName;
        }
        public override OpenedConnection[] GetOpenedConnections()
        {
            return this.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            // Joins host and machine name with " / ". For example, host "hv01" and machine "vm1"
            // give "hv01 / vm1", and an empty machine name gives "hv01 / ".
            return string.Format("{0} / {1}", connection.HyperV.Host, connection.HyperV.MachineName);
        }

        public override Connection GetParentHypervisorHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Starts from a clone and then gives it a fresh id, so the derived entry does not
            // share an identity with the source connection.
            var conn = connection.Clone(true);
            conn.ID = System.Guid.NewGuid();
            // The derived entry is an embedded RDP session rather than a console connection.
            conn.ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.MicrosoftRdp;
            conn.OpenEmbedded = true;
            // The host and credential values, including the credential repository link, are copied
            // explicitly from the source onto the RDP entry.
            conn.Host = connection.Host;
            conn.HostUserName = connection.HostUserName;
            conn.HostDomain = connection.HostDomain;
            conn.HostPassword = connection.HostPassword;
            conn.CredentialConnectionID = connection.CredentialConnectionID;
            // Copying CredentialDynamicValue together with CredentialConnectionID keeps the same
            // credential reference on the derived entry.
            conn.CredentialDynamicValue = connection.CredentialDynamicValue;
            return conn;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            connection.HyperV.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.HyperV.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // Stores the value as given and always returns true.
            connection.HyperV.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.HyperV.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
            // Registers the console executable, expected under Program Files in a Hyper-V folder,
            // together with the settings key name, display text and category used to locate and
            // describe it.
            var infoPath = new InstallationPathInfo(string.Empty, APPLICATION_NAME, Daldevel.RemoteDesktopManager.ConnectionType.HyperV, "HyperVInstallationPath", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Hyper-V", APPLICATION_FILE_NAME, "Hyper V Manager (vmconnect.exe) " + Properties.MsgResources.InstallationPath, "Virtualization", "http://www.microsoft.com/windowsserver2008/en/us/hyperv-main.aspx", Daldevel.RemoteDesktopManager.Managers.SvgNames.HyperV);
            // Each call appends one more entry; the list is not cleared here.
            InstallationPathInfoList.Add(infoPath);
        }
    }
}
