/*
 * Describes the ConnectionType.Radmin entry type, with credentials and the credential repository
 * turned off. Host and password are read from connection.Radmin, and opened connections are found
 * by PROCESS_NAME.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class RadminConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public const string APPLICATION_NAME = "Radmin Viewer";
		public const string APPLICATION_FILE_NAME = "radmin.exe";
		public const string PROCESS_NAME = @"radmin";

		public RadminConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_Radmin, ConnectionType.Radmin, SvgNames.Radmin)
		{
			SupportCredentials = false;
			SupportCredentialRepository = false;
			RegisterInstallationPaths();
		}

		public override string GetHost(Connection connection)
		{
			return connection.Radmin.Host;
		}

		public override OpenedConnection[] GetOpenedConnections()
		{
			return GetOpenedConnectionsFromProcess(PROCESS_NAME);
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			return connection.Radmin.Password;
		}

		/// <summary>
		/// A null connection is ignored and nothing is stored.
		/// </summary>
		public override void SetHost(Connection connection, string host)
		{
			if (connection == null)
			{
				return;
			}

			connection.Radmin.Host = host;
		}

		private void RegisterInstallationPaths()
		{
		}
	}
}
