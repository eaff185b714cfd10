/*
 * Gives static access to the entry type registry. Every member passes its arguments unchanged to
 * the ConnectionTypeManager member of the same name and returns that result. Callers get
 * descriptors, connectors, default ports and type names, and also an entry's host, port, user
 * name, domain and password as read through its type. Any caching or validation belongs to
 * ConnectionTypeManager, because nothing is kept here.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entry types as the code reaches them: each entry's descriptor, and its host and
    /// credentials read through that descriptor. ConnectionTypeManager holds the registry.
    /// </summary>
    public static class ConnectionTypeService
    {
        public static ConnectionTypeDescriptor[] Descriptors => ConnectionTypeManager.Descriptors;

        public static ConnectionTypeDescriptor Find(Connection connection)
        {
            return ConnectionTypeManager.Find(connection);
        }

        /// <summary>
        /// The type and subtype overloads accept a null subtype by default and pass it on
        /// unchanged.
        /// </summary>
        public static ConnectionTypeDescriptor Find(ConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        public static ConnectionConnectorDescriptor FindConnector(Connection connection)
        {
            return ConnectionTypeManager.FindConnector(connection);
        }

        public static int GetDefaultPort(Connection connection)
        {
            return ConnectionTypeManager.GetDefaultPort(connection);
        }

        public static ConnectionTypeDescriptor GetDescriptor(Connection connection)
        {
            return ConnectionTypeManager.GetDescriptor(connection);
        }

        public static ConnectionTypeDescriptor GetDescriptor(ConnectionType connectionType, string connectionSubType = null)
        {
            return ConnectionTypeManager.GetDescriptor(connectionType, connectionSubType);
        }

        public static string GetHost(Connection connection)
        {
            return ConnectionTypeManager.GetHost(connection);
        }

        /// <summary>
        /// The resolving flag defaults to true and is passed straight to the manager. The same
        /// applies to GetHostPassword and GetHostUserName.
        /// </summary>
        public static string GetHostDomain(Connection connection, bool resolving = true)
        {
            return ConnectionTypeManager.GetHostDomain(connection, resolving);
        }

        public static bool GetHostHasPromptForCredentials(Connection connection)
        {
            return ConnectionTypeManager.GetHostHasPromptForCredentials(connection);
        }

        public static string GetHostPassword(Connection connection, bool resolving = true)
        {
            return ConnectionTypeManager.GetHostPassword(connection, resolving);
        }

        public static int GetHostPort(Connection connection)
        {
            return ConnectionTypeManager.GetHostPort(connection);
        }

        public static string GetHostUserName(Connection connection, bool resolving = true)
        {
            return ConnectionTypeManager.GetHostUserName(connection, resolving);
        }

        public static string GetTypeName(Connection connection)
        {
            return ConnectionTypeManager.GetTypeName(connection);
        }
    }
}
