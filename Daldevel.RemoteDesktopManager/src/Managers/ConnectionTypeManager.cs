using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The registry of entry types: one descriptor per type and the connector descriptor that
    /// opens it. At first use it creates every public, concrete ConnectionTypeDescriptor
    /// subclass of the core that has a parameterless constructor, and pairs each with the
    /// ConnectionConnectorDescriptor subclass that shares its name stem (RDPConnectionTypeDescriptor
    /// with RDPConnectionConnectorDescriptor, RootTypeDescriptor with RootConnectorDescriptor);
    /// a type without one gets a plain ConnectionConnectorDescriptor.
    /// The host and credential members read through the entry's descriptor; an entry whose type
    /// has no descriptor keeps them where ConnectionTypeDescriptor keeps them by default.
    /// </summary>
    public static class ConnectionTypeManager
    {
        private static readonly object SyncRoot = new object();

        private static readonly Dictionary<ConnectionType, ConnectionTypeDescriptor> UnregisteredDescriptors = new Dictionary<ConnectionType, ConnectionTypeDescriptor>();

        private static Dictionary<ConnectionTypeDescriptor, ConnectionConnectorDescriptor> connectors;

        private static ConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// Makes the connectors that open entries; the client sets it at its start.
        /// </summary>
        public static IConnectorFactory ConnectorFactory { get; set; }

        /// <summary>
        /// The connector descriptor of each registered type, in the order of Descriptors.
        /// </summary>
        public static ConnectionConnectorDescriptor[] ConnectorDescriptors
        {
            get
            {
                EnsureLoaded();
                return descriptors.Select(d => connectors[d]).ToArray();
            }
        }

        /// <summary>
        /// The registered entry type descriptors, ordered by class name.
        /// </summary>
        public static ConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                EnsureLoaded();
                return (ConnectionTypeDescriptor[])descriptors.Clone();
            }
        }

        /// <summary>
        /// Lets every descriptor build again the texts it keeps, after the language of the user
        /// interface changed.
        /// </summary>
        public static void CultureChanged()
        {
            foreach (var descriptor in Descriptors)
            {
                descriptor.CultureChanged();
            }
        }

        /// <summary>
        /// The descriptor of the type and sub-type; a sub-type no descriptor stands for falls back
        /// to the descriptor of the type. Null when the type has none.
        /// </summary>
        public static ConnectionTypeDescriptor Find(ConnectionType connectionType, string connectionSubType = null)
        {
            EnsureLoaded();
            return descriptors.FirstOrDefault(d => d.IsOfType(connectionType, connectionSubType))
                ?? descriptors.FirstOrDefault(d => d.ConnectionType == connectionType);
        }

        public static ConnectionTypeDescriptor Find(Connection connection)
        {
            return connection == null ? null : Find(connection.ConnectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// The connector descriptor of the type and sub-type; null when the type has no
        /// descriptor.
        /// </summary>
        public static ConnectionConnectorDescriptor FindConnector(ConnectionType connectionType, string connectionSubType = null)
        {
            var descriptor = Find(connectionType, connectionSubType);
            return descriptor == null ? null : connectors[descriptor];
        }

        public static ConnectionConnectorDescriptor FindConnector(Connection connection)
        {
            return connection == null ? null : FindConnector(connection.ConnectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// The connector descriptor paired with a registered type descriptor.
        /// </summary>
        public static ConnectionConnectorDescriptor FindConnector(ConnectionTypeDescriptor descriptor)
        {
            EnsureLoaded();
            return descriptor != null && connectors.TryGetValue(descriptor, out var connector) ? connector : null;
        }

        public static int GetDefaultPort(Connection connection)
        {
            return connection == null ? 0 : GetStorage(connection).GetDefaultPort(connection);
        }

        public static ConnectionTypeDescriptor GetDescriptor(Connection connection)
        {
            return Find(connection);
        }

        public static ConnectionTypeDescriptor GetDescriptor(ConnectionType connectionType, string connectionSubType = null)
        {
            return Find(connectionType, connectionSubType);
        }

        public static string GetHost(Connection connection)
        {
            return connection == null ? string.Empty : GetStorage(connection).GetHost(connection);
        }

        /// <summary>
        /// The domain the entry keeps. resolving is accepted for symmetry with GetHostPassword;
        /// credentials taken from other entries are resolved by CredentialTypeManager.
        /// </summary>
        public static string GetHostDomain(Connection connection, bool resolving = true)
        {
            return connection == null ? string.Empty : GetStorage(connection).GetHostDomain(connection);
        }

        public static bool GetHostHasPromptForCredentials(Connection connection)
        {
            return connection != null && GetStorage(connection).HasPromptForCredentials(connection);
        }

        /// <summary>
        /// The password the entry keeps; resolving is handed to the descriptor.
        /// </summary>
        public static string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection == null ? string.Empty : GetStorage(connection).GetHostPassword(connection, resolving);
        }

        public static int GetHostPort(Connection connection)
        {
            return connection == null ? 0 : GetStorage(connection).GetHostPort(connection);
        }

        /// <summary>
        /// The user name the entry keeps. resolving is accepted for symmetry with GetHostPassword;
        /// credentials taken from other entries are resolved by CredentialTypeManager.
        /// </summary>
        public static string GetHostUserName(Connection connection, bool resolving = true)
        {
            return connection == null ? string.Empty : GetStorage(connection).GetHostUserName(connection);
        }

        public static string GetHostWithPort(Connection connection)
        {
            return connection == null ? string.Empty : GetStorage(connection).GetHostWithPort(connection);
        }

        public static string GetParameter(Connection connection)
        {
            return connection == null ? string.Empty : GetStorage(connection).GetParameter(connection);
        }

        /// <summary>
        /// The type name shown for the entry; the name of its ConnectionType value when the type
        /// has no descriptor.
        /// </summary>
        public static string GetTypeName(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            var descriptor = Find(connection);
            return descriptor != null ? descriptor.TypeName(connection) : connection.ConnectionType.ToString();
        }

        public static void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                GetStorage(connection).SetHost(connection, host);
            }
        }

        public static void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                GetStorage(connection).SetHostDomain(connection, domain);
            }
        }

        /// <summary>
        /// Keeps the password in the entry; false when its type has nowhere to keep it.
        /// </summary>
        public static bool SetHostPassword(Connection connection, string password)
        {
            return connection != null && GetStorage(connection).SetHostPassword(connection, password);
        }

        public static void SetHostPort(Connection connection, int port)
        {
            if (connection != null)
            {
                GetStorage(connection).SetHostPort(connection, port);
            }
        }

        public static void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                GetStorage(connection).SetHostUserName(connection, userName);
            }
        }

        public static void SetHostWithPort(Connection connection, string host)
        {
            if (connection != null)
            {
                GetStorage(connection).SetHostWithPort(connection, host);
            }
        }

        /// <summary>
        /// The descriptor that reads and writes the entry's host and credentials: its type's
        /// descriptor, or one that keeps them in the default places when the type has none.
        /// </summary>
        private static ConnectionTypeDescriptor GetStorage(Connection connection)
        {
            var descriptor = Find(connection);
            if (descriptor != null)
            {
                return descriptor;
            }

            lock (SyncRoot)
            {
                if (!UnregisteredDescriptors.TryGetValue(connection.ConnectionType, out descriptor))
                {
                    descriptor = new UnregisteredTypeDescriptor(connection.ConnectionType);
                    UnregisteredDescriptors.Add(connection.ConnectionType, descriptor);
                }

                return descriptor;
            }
        }

        private static void EnsureLoaded()
        {
            if (descriptors != null)
            {
                return;
            }

            lock (SyncRoot)
            {
                if (descriptors != null)
                {
                    return;
                }

                var connectorTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
                foreach (var type in TypeDiscovery.GetCreatableTypes(typeof(ConnectionConnectorDescriptor)).Where(t => t != typeof(ConnectionConnectorDescriptor)))
                {
                    connectorTypes[BaseConnectionTypeDescriptor.GetNameStem(type)] = type;
                }

                var loadedDescriptors = new List<ConnectionTypeDescriptor>();
                var loadedConnectors = new Dictionary<ConnectionTypeDescriptor, ConnectionConnectorDescriptor>();
                foreach (var type in TypeDiscovery.GetCreatableTypes(typeof(ConnectionTypeDescriptor)).OrderBy(t => t.Name, StringComparer.Ordinal))
                {
                    try
                    {
                        var descriptor = (ConnectionTypeDescriptor)Activator.CreateInstance(type);
                        var connector = connectorTypes.TryGetValue(BaseConnectionTypeDescriptor.GetNameStem(type), out var connectorType)
                            ? (ConnectionConnectorDescriptor)Activator.CreateInstance(connectorType)
                            : new ConnectionConnectorDescriptor();
                        connector.Descriptor = descriptor;

                        loadedDescriptors.Add(descriptor);
                        loadedConnectors.Add(descriptor, connector);
                    }
                    catch (TargetInvocationException exception)
                    {
                        LogManager.LogError(exception.InnerException ?? exception);
                    }
                }

                connectors = loadedConnectors;
                descriptors = loadedDescriptors.ToArray();
            }
        }

        /// <summary>
        /// Stands for a type that has no descriptor of its own (a folder, or a type whose
        /// descriptor is not part of the program), so its entries still keep their host and
        /// credentials.
        /// </summary>
        private sealed class UnregisteredTypeDescriptor : ConnectionTypeDescriptor
        {
            public UnregisteredTypeDescriptor(ConnectionType connectionType)
                : base(connectionType.ToString(), connectionType, null)
            {
            }
        }
    }
}
