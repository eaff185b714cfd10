/*
 * Decides whether a connection's remote commands run locally or through its data source or a proxy
 * server. The effective mode comes from the connection, then its data source, then the application
 * options. If the connection's own data source is not found, the current ConnectionService data
 * source is used instead. SupportsRemoteCommands resolves the mode inline.
 * CommandWillBeExecutedRemotely relies on GetExecutionPrerequisites, which also builds the client
 * info and, for proxy modes, a RemoteManagementClient, and forces Local mode when the context has
 * no host username.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Holds no fields; every call reads the current data source, connection and option settings
    /// through the static services.
    /// </summary>
    public static class RemoteCommandManager
    {
        /// <summary>
        /// Indicate if a given connection is supporting running remote command (local or distant)
        /// </summary>
        public static bool SupportsRemoteCommands(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }
            
            // An unknown DataSourceID falls back to the current ConnectionService data source, and
            // the code below dereferences the result without a null check.
            BaseConnectionDataSource dataSource = DataSourceService.FindDataSource(connection.DataSourceID) ?? ConnectionService.DataSource;

            
            RemoteCommandMode mode = connection.RemoteCommand.Mode;
            
            // NotDefined cascades from the connection setting to the data source setting to the
            // global option; if all three are NotDefined, the switch returns false.
            if (mode == RemoteCommandMode.NotDefined)
            {
                mode = dataSource.RemoteCommandMode;
            }

            if (mode == RemoteCommandMode.NotDefined)
            {
                mode = OptionService.RemoteToolsMode;
            }

            switch (mode)
            {
                case RemoteCommandMode.DataSource:
                    return dataSource.SupportRemoteCommandsThroughDataSource;
                    
                case RemoteCommandMode.ExistingProxyServerConnection:
                    // This only checks that the referenced proxy connection still exists, not that
                    // its server can be reached.
                    return ConnectionService.FindConnection(connection.RemoteCommand.ExistingProxyServerConnectionId) != null;
                    
                case RemoteCommandMode.CustomProxyServer:
                    return true;

                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Returns true if the command will be run remotely (close to the target host)
        /// </summary>
        public static bool CommandWillBeExecutedRemotely(Connection connection, ConnectionContext context)
        {
            if (connection == null)
            {
                return false;
            }

            // Unlike SupportsRemoteCommands, the mode here can be forced to Local by the context,
            // which makes the switch return false.
            GetExecutionPrerequisites(connection, context, out _ /*cliInfo*/, out BaseConnectionDataSource dataSource, out RemoteCommandMode mode, out _ /*client*/);
            
            switch (mode)
            {
                case RemoteCommandMode.DataSource:
                    return dataSource.SupportRemoteCommandsThroughDataSource;
                    
                case RemoteCommandMode.ExistingProxyServerConnection:
                    return ConnectionService.FindConnection(connection.RemoteCommand.ExistingProxyServerConnectionId) != null;
                    
                case RemoteCommandMode.CustomProxyServer:
                    return true;

                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Produces what running a command needs: client info built from the application
        /// descriptor, the resolved data source and mode, and a client for proxy modes, which is
        /// otherwise left null.
        /// </summary>
        private static void GetExecutionPrerequisites(Connection connection, ConnectionContext context, out ClientApplicationInfo cliInfo, out BaseConnectionDataSource dataSource, out RemoteCommandMode mode, out RemoteManagementClient client)
        {
            cliInfo = new ClientApplicationInfo
            {
                Version = ApplicationService.Version,
                ApplicationPlatform = ApplicationService.Descriptor.ClientPlatform,
                ApplicationSource = ApplicationService.Descriptor.ClientApplication
            };

            client = null;
            if (connection == null)
            {
                dataSource = null;
                mode = RemoteCommandMode.Local;
                return;
            }
            
            dataSource = DataSourceService.FindDataSource(connection.DataSourceID) ?? ConnectionService.DataSource;
            
            mode = connection.RemoteCommand.Mode;
            
            if (mode == RemoteCommandMode.NotDefined)
            {
                mode = dataSource.RemoteCommandMode;
            }
            else if (mode == RemoteCommandMode.CustomProxyServer)
            {
                // The address from ResolveHostIP is preferred; when it returns null, the
                // configured host name is passed as is.
                var host = PingService.ResolveHostIP(connection.RemoteCommand.CustomProxyServerHost) ?? connection.RemoteCommand.CustomProxyServerHost;

                client = new RemoteManagementClient(cliInfo, host, connection.RemoteCommand.CustomProxyServerPort);
            }
            else if (mode == RemoteCommandMode.ExistingProxyServerConnection)
            {
                var cliConnection = ConnectionService.FindConnection(connection.RemoteCommand.ExistingProxyServerConnectionId);

                // If the referenced proxy connection no longer exists, client stays null while the
                // mode remains ExistingProxyServerConnection.
                if (cliConnection != null)
                {
                    var host = PingService.ResolveHostIP(cliConnection.ProxyServer.Host) ?? cliConnection.ProxyServer.Host;

                    client = new RemoteManagementClient(cliInfo, host, cliConnection.ProxyServer.Port);
                }
            }

            // Reached with NotDefined only when both the connection and its data source left the
            // mode undefined; a custom proxy taken from the options uses the host setting without
            // IP resolution.
            if (mode == RemoteCommandMode.NotDefined)
            {
                mode = OptionService.RemoteToolsMode;

                if (mode == RemoteCommandMode.CustomProxyServer)
                {
                    client = new RemoteManagementClient(cliInfo, OptionService.RemoteToolsCustomProxyServerHost, OptionService.RemoteToolsCustomProxyServerPort);
                }
            }

            // This runs last, so it overrides every earlier choice. For example, CustomProxyServer
            // with an empty HostUsername becomes Local, yet the client built above is still
            // returned. A null context leaves the mode unchanged.
            if (context != null && string.IsNullOrEmpty(context.HostUsername))
            {
                mode = RemoteCommandMode.Local;
            }
        }
    }
}
