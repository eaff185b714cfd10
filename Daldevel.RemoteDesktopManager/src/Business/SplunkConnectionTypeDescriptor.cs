/*
 * Describes the ConnectionType.Splunk entry type, embedded only and in the Active category, with
 * overrides and credentials. User name and password are read and written directly on
 * connection.Splunk.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SplunkConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public SplunkConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_Splunk, ConnectionType.Splunk, SvgNames.Splunk)
		{
			SupportEmbedded = true;
			SupportExternal = false;
			SupportConnectionOverrides = true;
			SupportCredentialRepository = true;
			SupportCredentials = true;
			ConnectionCategory = ConnectionCategory.Active;
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			return connection.Splunk.Password;
		}

		public override string GetHostUserName(Connection connection)
		{
			return connection.Splunk.UserName;
		}

		/// <summary>
		/// Always reports success; the caller has to pass a non-null connection.
		/// </summary>
		public override bool SetHostPassword(Connection connection, string password)
		{
			connection.Splunk.Password = password;
			return true;
		}

		public override void SetHostUserName(Connection connection, string userName)
		{
			connection.Splunk.UserName = userName;
		}
	}
}
