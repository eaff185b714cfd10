/*
 * Describes the ConnectionType.Spiceworks entry type, embedded only and in the Other category,
 * with overrides and credentials. User name and password are read and written directly on
 * connection.Spiceworks.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SpiceworksConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public SpiceworksConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_Spiceworks, ConnectionType.Spiceworks, SvgNames.Spiceworks)
		{
			SupportEmbedded = true;
			SupportExternal = false;
			SupportConnectionOverrides = true;
			SupportCredentialRepository = true;
			SupportCredentials = true;
			ConnectionCategory = ConnectionCategory.Other;
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			return connection.Spiceworks.Password;
		}

		public override string GetHostUserName(Connection connection)
		{
			return connection.Spiceworks.UserName;
		}

		/// <summary>
		/// Always returns true; there is no null check, so the connection passed in must not be
		/// null.
		/// </summary>
		public override bool SetHostPassword(Connection connection, string password)
		{
			connection.Spiceworks.Password = password;
			return true;
		}

		public override void SetHostUserName(Connection connection, string userName)
		{
			connection.Spiceworks.UserName = userName;
		}
	}
}
