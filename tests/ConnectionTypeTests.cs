/*
 * Checks the entry type registry and how entries store host, port and credentials through their
 * type descriptors. The type descriptors are found by reflection and compared with
 * ConnectionTypeManager.Descriptors. Connector creation is observed by putting a recording factory
 * into ConnectionTypeManager.ConnectorFactory. BusinessHelper's splitting of host and port is
 * checked on plain and IPv6 hosts.
 */
using System;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The entry type registry: every type descriptor of the core, its connector descriptor, and
    /// the host and credentials of entries read and written through them.
    /// </summary>
    public class ConnectionTypeTests
    {
        [Fact]
        public void EveryTypeDescriptorOfTheCoreIsRegisteredWithTheConnectorOfItsName()
        {
            // Collects every public, non-abstract type in the core assembly that derives from
            // ConnectionTypeDescriptor, sorted by ordinal name, so the registry must list exactly
            // these types in this order.
            var expected = typeof(ConnectionTypeDescriptor).Assembly.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && typeof(ConnectionTypeDescriptor).IsAssignableFrom(t))
                .OrderBy(t => t.Name, StringComparer.Ordinal)
                .ToArray();

            Assert.Equal(expected, ConnectionTypeManager.Descriptors.Select(d => d.GetType()).ToArray());
            Assert.Contains(typeof(RDPConnectionTypeDescriptor), expected);
            Assert.Contains(typeof(RootTypeDescriptor), expected);

            var rdp = ConnectionTypeManager.FindConnector(ConnectionType.RDPConfigured);
            Assert.IsType<RDPConnectionConnectorDescriptor>(rdp);
            Assert.IsType<RDPConnectionTypeDescriptor>(rdp.Descriptor);
            Assert.IsType<RootConnectorDescriptor>(ConnectionTypeManager.FindConnector(ConnectionType.ConnectionRoot));
            Assert.IsType<GroupConnectorDescriptor>(ConnectionTypeManager.FindConnector(ConnectionType.Group));
            Assert.IsType<SmartFolderConnectionConnectorDescriptor>(ConnectionTypeManager.FindConnector(ConnectionType.SmartFolder));
            // The descriptor found by type and the one found through an entry are the same
            // instance, not merely two equal objects.
            Assert.Same(ConnectionTypeManager.Find(ConnectionType.RDPConfigured), ConnectionTypeService.GetDescriptor(new Connection { ConnectionType = ConnectionType.RDPConfigured }));
        }

        [Fact]
        public void RdpEntriesKeepTheHostWithItsPortInUrlAndTheCredentialsInTheirSection()
        {
            var connection = new Connection { ConnectionType = ConnectionType.RDPConfigured };

            // A port written into Host is not kept: Url becomes "server.example.com" and HostPort
            // stays at -1.
            connection.Host = "server.example.com:3390";
            Assert.Equal("server.example.com", connection.Url);
            Assert.Equal(-1, connection.HostPort);

            // Setting HostPort adds it to Url as "host:3390", while Host keeps only the name. The
            // type's default port stays 3389 whatever is set.
            connection.HostPort = 3390;
            Assert.Equal("server.example.com:3390", connection.Url);
            Assert.Equal("server.example.com", connection.Host);
            Assert.Equal(3390, connection.HostPort);
            Assert.Equal(3389, ConnectionTypeService.GetDefaultPort(connection));

            // A new Host keeps the port already set, which gives "other.example.com:3390".
            connection.Host = "other.example.com";
            Assert.Equal("other.example.com:3390", connection.Url);

            // For an RDP entry these setters write to its RDP section, which is why
            // connection.UserName stays null while RDP.UserName reads "admin".
            connection.HostUserName = "admin";
            connection.HostDomain = "CORP";
            connection.HostPassword = "secret";
            Assert.Equal("admin", connection.RDP.UserName);
            Assert.Equal("CORP", ConnectionTypeService.GetHostDomain(connection));
            Assert.Equal("secret", ConnectionTypeManager.GetHostPassword(connection));
            Assert.Null(connection.UserName);

            // Changing the clone's user name leaves the original's unchanged, so the clone does
            // not share its RDP section with the original.
            var clone = connection.Clone();
            clone.HostUserName = "other";
            Assert.Equal("admin", connection.HostUserName);
        }

        [Fact]
        public void EntriesWhoseTypeHasNoDescriptorStillKeepTheirHostAndCredentials()
        {
            // Container has no descriptor, yet its host and credentials still round-trip, and its
            // type name falls back to the enum name "Container".
            var folder = new Connection { ConnectionType = ConnectionType.Container };

            folder.Host = "fileserver";
            folder.HostUserName = "backup";
            folder.HostPassword = "pw";

            Assert.Null(ConnectionTypeManager.GetDescriptor(folder));
            Assert.Equal("fileserver", folder.Host);
            Assert.Equal("backup", ConnectionTypeService.GetHostUserName(folder));
            Assert.Equal("pw", folder.HostPassword);
            Assert.Equal("Container", ConnectionTypeManager.GetTypeName(folder));
        }

        [Fact]
        public void RootAndFolderEntriesUseTheirOwnSettings()
        {
            // A root entry keeps its user name in its Root section, and its type is one that
            // cannot be opened.
            var root = new Connection { ConnectionType = ConnectionType.ConnectionRoot };
            root.HostUserName = "rootuser";
            root.HostPassword = "rootpw";
            Assert.Equal("rootuser", root.Root.UserName);
            Assert.Equal("rootpw", root.HostPassword);
            Assert.False(ConnectionTypeManager.Find(ConnectionType.ConnectionRoot).SupportOpen);

            var group = new Connection { ConnectionType = ConnectionType.Group };
            var descriptor = ConnectionTypeManager.GetDescriptor(group);
            // The group descriptor stores the connection string text in GroupDetails and gives
            // back its data source type, here SQLite.
            descriptor.SetConnectionString(group, new DataConnectionString("Data Source=db", ConnectionStringDataSourceType.SQLite, ConnectionStringDataProviderType.OleDb));
            Assert.Equal("Data Source=db", group.GroupDetails.ConnectionString);
            Assert.Equal(ConnectionStringDataSourceType.SQLite, descriptor.GetConnectionString(group).DataSourceType);

            group.HostPassword = "grouppw";
            Assert.Equal("grouppw", group.HostPassword);
            // Merge joins two group paths with a backslash, so "A" and "B" give "A\B".
            Assert.Equal(@"A\B", GroupTypeDescriptor.Merge("A", "B"));
        }

        [Fact]
        public void ConnectorsOpenEmbeddedOrExternalAsTheTypeAndTheModeAsk()
        {
            var factory = new RecordingConnectorFactory();
            // Every connector built after this goes through the recording factory, which keeps the
            // last descriptor and embedded flag it was given.
            ConnectionTypeManager.ConnectorFactory = factory;

            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            // Default mode on a plain RDP entry asks for an embedded connector.
            ConnectionTypeManager.FindConnector(rdp).CreateConnector(rdp, OpenConnectionMode.Default);
            Assert.True(factory.LastEmbedded);

            // Once the entry names an .rdp file, even Embedded mode asks for an external
            // connector.
            rdp.RDPFileName = "/tmp/server.rdp";
            ConnectionTypeManager.FindConnector(rdp).CreateConnector(rdp, OpenConnectionMode.Embedded);
            Assert.False(factory.LastEmbedded);

            // RDCommander asks for an external connector even when both the entry and the mode ask
            // for embedded.
            var commander = new Connection { ConnectionType = ConnectionType.RDCommander, OpenEmbedded = true };
            ConnectionTypeManager.FindConnector(commander).CreateConnector(commander, OpenConnectionMode.Embedded);
            Assert.False(factory.LastEmbedded);
            Assert.IsType<RDCommanderConnectionTypeDescriptor>(factory.LastDescriptor);
        }

        [Fact]
        public void HostsSplitIntoHostAndPort()
        {
            // "host:22" splits into "host" and 22. The unbracketed IPv6 address "fe80::1" yields
            // no port, so the default -1 comes back. The bracketed "[::1]:22" trims to "[::1]".
            // BuildHost brackets "::1" before adding the port and leaves out a port of 0.
            Assert.Equal("host", BusinessHelper.TrimPort("host:22"));
            Assert.Equal(22, BusinessHelper.ExtractPort("host:22", -1));
            Assert.Equal(-1, BusinessHelper.ExtractPort("fe80::1", -1));
            Assert.Equal("[::1]", BusinessHelper.TrimPort("[::1]:22"));
            Assert.Equal("[::1]:22", BusinessHelper.BuildHost("::1", 22));
            Assert.Equal("host", BusinessHelper.BuildHost("host", 0));
        }

        /// <summary>
        /// Stands in for the connector factory: it builds no real connector and only notes its
        /// arguments.
        /// </summary>
        private sealed class RecordingConnectorFactory : IConnectorFactory
        {
            public ConnectionTypeDescriptor LastDescriptor { get; private set; }

            public bool LastEmbedded { get; private set; }

            public BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded)
            {
                this.LastDescriptor = descriptor;
                this.LastEmbedded = embedded;
                return new NoConnector(descriptor, embedded);
            }

            /// <summary>
            /// The variant is dropped and the call goes to the two-argument overload, so it is
            /// recorded the same way.
            /// </summary>
            public BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded, int variant)
            {
                return this.ConnectorForConnectionTypeDescriptor(descriptor, embedded);
            }
        }

        private sealed class NoConnector : BaseConnector
        {
            public NoConnector(ConnectionTypeDescriptor descriptor, bool embedded)
                : base(descriptor, embedded)
            {
            }

            /// <summary>
            /// Opens nothing and returns a result for the connection exactly as given.
            /// </summary>
            public override ConnectionResult Connect(Connection connection)
            {
                return new ConnectionResult(connection);
            }
        }
    }
}
