/*
 * Describes a connection type and its lifecycle: CreateConnector builds a BaseConnector from a
 * connection and open mode, AfterConnect receives the connection, and AfterClose receives the
 * ConnectionResult.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public interface IConnectionConnectorDescriptor
	{
		ConnectionTypeDescriptor Descriptor { get; }

		void AfterConnect(Connection connection);
		void AfterClose(ConnectionResult connectionResult);
		BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode);
	}
}
