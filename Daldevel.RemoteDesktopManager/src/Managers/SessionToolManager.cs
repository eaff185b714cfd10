using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The tools run for an entry (remote commands, file transfers, ...).
    /// </summary>
    public static class SessionToolManager
    {
        /// <summary>
        /// Resolves the credentials that the entry's tools run with into its tools section
        /// (ToolsConnection.PreparedUserName, PreparedPassword, PreparedDomain): those of the
        /// credential entry the section links to, when it is found, else the section's own.
        /// </summary>
        public static void PrepareCredentials(Connection connection)
        {
            var tools = connection?.Tools;
            if (tools == null)
            {
                return;
            }

            var credential = string.IsNullOrEmpty(tools.CredentialConnectionID) ? null : ConnectionService.FindConnection(tools.CredentialConnectionID);
            if (credential != null)
            {
                tools.PreparedUserName = credential.HostUserName;
                tools.PreparedPassword = credential.HostPassword;
                tools.PreparedDomain = credential.HostDomain;
                return;
            }

            tools.PreparedUserName = tools.UserName;
            tools.PreparedPassword = tools.Password;
            tools.PreparedDomain = tools.Domain;
        }
    }
}
