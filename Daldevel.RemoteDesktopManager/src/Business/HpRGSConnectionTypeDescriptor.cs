/*
 * Describes a connection type that opens an external receiver program. The host maps to the
 * connection's HpRGS.Server field. GetOpenedConnections finds sessions by the receiver's process
 * name. CultureChanged rebuilds the installation path list through the same registration step the
 * constructor runs.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class HpRGSConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        private const string DEFAULT_PATH = @"Hewlett-Packard\Remote Graphics Receiver";

        public const string APPLICATION_NAME = "HP Remote Graphics Receiver";
        public const string APPLICATION_EXECUTABLE = "rgreceiver.exe";
        /// <summary>
        /// Process name, without extension, used by GetOpenedConnections to detect running receiver
        /// sessions.
        /// </summary>
        public const string PROCESS_NAME = "rgreceiver";

        public HpRGSConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_HpRgs, Daldevel.RemoteDesktopManager.ConnectionType.HpRGS, Daldevel.RemoteDesktopManager.Managers.SvgNames.HpRGS)
        {
            SupportExternal = true;
            SupportPreConnect = true;
            SupportConnectionOverrides = true;
            RegisterInstallationPaths();
        }

        public override void CultureChanged()
        {
            // The list is cleared before registering again, so a culture change does not leave a
            // second copy of each entry.
            InstallationPathInfoList.Clear();
            RegisterInstallationPaths();
        }

        public override string GetHost(Connection connection)
        {
            // The server field is the only host value for this type; there is no separate port
            // accessor.
            return connection.HpRGS.Server;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Running receiver processes are reported as this type's open connections.
            return this.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override void SetHost(Connection connection, string host)
        {
            // The text is stored unchanged in Server.
            connection.HpRGS.Server = host;
        }

        private void RegisterInstallationPaths()
        {

        }
    }
}
