/*
 * Places the type in the virtual machine category and turns on credentials, the credential
 * repository, connection overrides and built-in support. Each accessor then reads or writes one
 * field of the entry's XenServer settings. Host, user name and password have setters in this
 * class, while the port is only read. GetHostWithPort combines the guarded GetHost result with the
 * stored port through BusinessHelper.BuildHost.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Windows.Forms;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes the hypervisor console type, which uses the built-in viewer and stores host, port
    /// and credentials on its own settings.
    /// </summary>
    public class XenServerConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /*
         * Constructor
         */

        public XenServerConsoleConnectionTypeDescriptor()
            : base(
                BusinessResources.ConnectionType_XenServer,
                global::Daldevel.RemoteDesktopManager.ConnectionType.XenServer,
                SvgNames.XenServer)
        {
            base.SupportConnectionOverrides = true;
            // The category is set between the capability flags and takes no part in the accessors
            // below.
            base.ConnectionCategory = ConnectionCategory.VirtualMachine;
            base.SupportConnectionOverrides = true;
            base.SupportCredentialRepository = true;
            base.SupportCredentials = true;

            base.SupportBuiltIn = true;
        }

        public override string[] Keywords
        {
            // The keywords keep their mixed case and come back as a new array on each get.
            get { return new[] { "Citrix", "XenCenter" }; }
        }

        /*
         * Public Functions
         */

        public override string GetHost(Connection connection)
        {
            // Only GetHost and SetHost guard against a null entry; the other accessors read the
            // settings directly.
            if (connection == null)
            {
                return null;
            }

            return connection.XenServer.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.XenServer.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            // The port is returned as stored. No scheme or default port is applied here, unlike
            // the web descriptor.
            return connection.XenServer.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.XenServer.UserName;
        }

        /// <summary>
        /// Builds the host with the stored port, the same value GetHostPort returns.
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            return BusinessHelper.BuildHost(this.GetHost(connection), connection.XenServer.Port);
        }

        public override string GetParameter(Connection connection)
        {
            // The parameter is the raw stored host, without the port.
            return connection.XenServer.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.XenServer.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.XenServer.Password = password;
            // This always reports success once the password is assigned.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.XenServer.UserName = userName;
        }
    }
}
