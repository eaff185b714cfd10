/*
 * Describes the remote assistance entry type, with credentials and the credential repository
 * turned off. Opened connections are found by PROCESS_NAME, and the launch parameter comes from
 * connection.RemoteAssistance.
 */
using Daldevel.RemoteDesktopManager.App;
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class RemoteAssistanceConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public const string APPLICATION_NAME = "Microsoft Remote Assistance";
		public const string APPLICATION_FILE_NAME = "msra.exe";
		public const string PROCESS_NAME = @"msra";

		public RemoteAssistanceConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_RemoteAssistance, ConnectionType.RemoteAssistance, SvgNames.RemoteAssistance)
		{
			SupportCredentialRepository = false;
			SupportCredentials = false;
			RegisterInstallationPaths();
		}

		public override string[] Keywords => new[] { "MICROSOFT"};

		public override OpenedConnection[] GetOpenedConnections()
		{
			return this.GetOpenedConnectionsFromProcess(PROCESS_NAME);
		}

		/// <summary>
		/// The parameter is the stored host alone, with no port or credentials added.
		/// </summary>
		public override string GetParameter(Connection connection)
		{
			return connection.RemoteAssistance.Host;
		}

		private void RegisterInstallationPaths()
		{
		}
	}
}
