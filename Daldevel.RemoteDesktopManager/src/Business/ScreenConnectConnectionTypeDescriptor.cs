/*
 * Describes the ConnectionType.ScreenConnect entry type, with overrides and credentials. Host,
 * user name and password are read and written directly on connection.ScreenConnect, and the host
 * also serves as the extended host and the launch parameter.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class ScreenConnectConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public ScreenConnectConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_ScreenConnect, ConnectionType.ScreenConnect, SvgNames.ScreenConnect)
		{
			SupportConnectionOverrides = true;
			SupportCredentialRepository = true;
			SupportCredentials = true;
		}

		public override string GetHost(Connection connection)
		{
			return connection.ScreenConnect.Host;
		}

		public override string GetHostExtended(Connection connection)
		{
			return connection.ScreenConnect.Host;
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			return connection.ScreenConnect.Password;
		}

		public override string GetHostUserName(Connection connection)
		{
			return connection.ScreenConnect.UserName;
		}

		public override string GetParameter(Connection connection)
		{
			return connection.ScreenConnect.Host;
		}

		public override void SetHost(Connection connection, string host)
		{
			connection.ScreenConnect.Host = host;
		}

		public override bool SetHostPassword(Connection connection, string password)
		{
			connection.ScreenConnect.Password = password;
			return true;
		}

		public override void SetHostUserName(Connection connection, string userName)
		{
			// An empty or null user name does not clear one already stored. With "admin" saved,
			// passing "" keeps "admin". A non-empty name always replaces the stored one.
			if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(connection.ScreenConnect.UserName))
			{
				return;
			}
			connection.ScreenConnect.UserName = userName;
		}
	}
}
