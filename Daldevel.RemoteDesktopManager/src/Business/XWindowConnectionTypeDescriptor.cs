/*
 * Describes X Window launch entries. The constructor turns off credential and credential
 * repository support and lists the supported applications. Open sessions are found by scanning
 * running processes rather than tracked sessions. The launch parameter is the file name stored on
 * the entry's XWindow settings.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Windows.Forms;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes X Window launches, whose parameter is a launch file name rather than a host; no
    /// credentials are kept.
    /// </summary>
    public class XWindowConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        // strings
        public const string APPLICATION_FILE_NAME = "xlaunch.exe";
        /// <summary>
        /// APPLICATION_NAME is one of the two SupportedApplications names.
        /// </summary>
        public const string APPLICATION_NAME = "XLaunch";
        /// <summary>
        /// PROCESS_NAME is the process name that GetOpenedConnections passes to the base process
        /// scan.
        /// </summary>
        public const string PROCESS_NAME = "xlaunch";
        /*
         * Public properties
         */
        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override string[] Keywords
        {
            get
            {
                // A new keyword array is returned on each get.
                return new[] { "LINUX", "XMING", "XLAUNCH" };
            }
        }

        /*
         * Constructor
         */

        public XWindowConnectionTypeDescriptor()
            : base(
                BusinessResources.ConnectionType_XWindow,
                global::Daldevel.RemoteDesktopManager.ConnectionType.XWindow,
                SvgNames.XWindow)
        {
            base.SupportCredentialRepository = false;
            base.SupportCredentials = false;
            base.SupportedApplications = new string[] { "Xming", APPLICATION_NAME };
            this.RegisterInstallationPaths();
        }

        /*
         * Public methods
         */

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Open sessions are detected from running "xlaunch" processes.
            return base.GetOpenedConnectionsFromProcess(XWindowConnectionTypeDescriptor.PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            // The parameter is the stored file name, not a host.
            return connection.XWindow.FileName;
        }

        /*
         * Private methods
         */

        private void RegisterInstallationPaths()
        {
        }
    }
}
