/*
 * Describes the ConnectionType.S3 cloud entry type, embedded only, with credentials and credential
 * repository support. The access key ID serves as both the launch parameter and the user name, and
 * the secret access key serves as the password; all three are read from connection.S3.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class S3ConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public S3ConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_S3, ConnectionType.S3,SvgNames.S3)
        {
            ConnectionCategory = ConnectionCategory.Cloud;
            SupportEmbedded = true;
            SupportExternal = false;
            SupportBuiltIn = true;
            SupportConnectionOverrides = false;
            SupportCredentialRepository = true;
            SupportCredentials = true;
        }

        public override string DefaultOS => "None";

        public override string[] Keywords => new[] { "AMAZON", "CLOUD" };

        public override string GetParameter(Connection connection)
        {
            return connection.S3.AccessKeyId;
        }
        
        /// <summary>
        /// Returns null, not an empty string, for a null connection; GetHostPassword does the same.
        /// </summary>
        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            
            return connection.S3.AccessKeyId;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.S3.SecretAccessKeyID;
        }
    }
}
