using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class ConnectionConnectorDescriptor
    {
        /// <summary>
        /// The credentials an export shows for the entry: in the connection overview, when the
        /// data source resolves them there, those the entry really uses
        /// (CredentialTypeManager.GetProcessedCredentials); otherwise its own, and none when its
        /// credential type refers to another entry.
        /// </summary>
        public CredentialInfo GetCredentialInfo(Connection connection, HtmlExportMode mode)
        {
            var credentialInfo = new CredentialInfo();
            if (mode == HtmlExportMode.ConnectionOverview && DataSourceService.DataSourceSettings.ResolveCredentialsInOverview)
            {
                return CredentialTypeManager.GetProcessedCredentials(connection) ?? credentialInfo;
            }

            var descriptor = CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
            if (descriptor != null && descriptor.Category == CredentialCategory.ReferenceToOtherEntry)
            {
                return credentialInfo;
            }

            credentialInfo.UserName = ConnectionTypeService.GetHostUserName(connection, false);
            credentialInfo.Domain = ConnectionTypeService.GetHostDomain(connection, false);
            credentialInfo.Password = ConnectionTypeService.GetHostPassword(connection, false);
            return credentialInfo;
        }
    }
}
