/*
 * Checks the type registry for session types that keep their host and credentials in a section of
 * their own, and how their connectors choose between embedded and external opening. CheckSection
 * writes a host, user name and password through the generic properties of a new entry. It expects
 * them in the type's section, with the generic UserName and Password left null. The connector test
 * replaces the registry's process-wide ConnectorFactory with a recording factory, so the class
 * runs in a collection with parallel runs turned off. Open creates the connector for an entry and
 * mode and checks that it carries the entry's descriptor.
 */
using System;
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
    /// Session types whose settings live in a section of their own (board consoles, VMware,
    /// XenServer, ScreenConnect, PuTTY, web, WebDAV, ...): their entries made through the
    /// registry, their host and credentials written and read through their descriptors, and the
    /// way their connectors open them.
    /// </summary>
    [Collection(SessionDescriptorTestsB.ConnectorFactoryCollection)]
    public class SessionDescriptorTestsB
    {
        /// <summary>
        /// The tests that set the registry's connector factory run one at a time.
        /// </summary>
        public const string ConnectorFactoryCollection = "SessionDescriptorTestsB.ConnectorFactory";

        [Fact]
        public void EntriesKeepTheirHostAndCredentialsInTheSectionOfTheirType()
        {
            CheckSection<ILOConnectionTypeDescriptor>(ConnectionType.HpILO, "https://ilo.example.com/", "ilo.example.com", c => c.ILO.UserName, c => c.ILO.Password);
            CheckSection<IntelAMTConnectionTypeDescriptor>(ConnectionType.IntelAMT, "amt1:16992", "amt1", c => c.Intel.Username, c => c.Intel.Password);
            CheckSection<ScreenConnectConnectionTypeDescriptor>(ConnectionType.ScreenConnect, "support.example.com", "support.example.com", c => c.ScreenConnect.UserName, c => c.ScreenConnect.Password);
            CheckSection<VMwareVmrcConnectionTypeDescriptor>(ConnectionType.VMRC, "vcenter", "vcenter", c => c.VMRC.UserName, c => c.VMRC.Password);
            CheckSection<XenServerConsoleConnectionTypeDescriptor>(ConnectionType.XenServer, "xen1", "xen1", c => c.XenServer.UserName, c => c.XenServer.Password);
        }

        [Fact]
        public void IntelAmtEntriesKeepTheirPortApartFromTheirHost()
        {
            var connection = new Connection { ConnectionType = ConnectionType.IntelAMT };

            // Host and port are set apart; GetHostWithPort joins them as amt1:16993.
            connection.Host = "amt1";
            connection.HostPort = 16993;

            Assert.Equal("amt1", connection.Intel.Host);
            Assert.Equal(16993, connection.HostPort);
            Assert.Equal("amt1:16993", ConnectionTypeManager.GetHostWithPort(connection));
        }

        [Fact]
        public void PortForwardEntriesSplitTheHostFromItsPortAndKeepThePortWhenNoneIsGiven()
        {
            var connection = new Connection { ConnectionType = ConnectionType.PortForward };

            // The host goes into the terminal section and 2222 into HostPort.
            ConnectionTypeManager.SetHostWithPort(connection, "bastion.example.com:2222");
            Assert.Equal("bastion.example.com", connection.Terminal.Host);
            Assert.Equal(2222, connection.HostPort);

            // A host given without a port keeps the earlier port 2222.
            ConnectionTypeManager.SetHostWithPort(connection, "jump.example.com");
            Assert.Equal("jump.example.com:2222", ConnectionTypeManager.GetHostWithPort(connection));

            // Port 0 counts as none, so the bare host comes back.
            connection.HostPort = 0;
            Assert.Equal("jump.example.com", ConnectionTypeManager.GetHostWithPort(connection));
        }

        [Fact]
        public void AnonymousWebDavEntriesReportNoCredentialsUntilSomeAreWritten()
        {
            var connection = new Connection { ConnectionType = ConnectionType.WebDav };
            connection.WebDav.UserName = "kept";
            connection.WebDav.Anonymous = true;

            // Anonymous hides both the user name and the password.
            Assert.Null(connection.HostUserName);
            Assert.Null(connection.HostPassword);

            // An empty password does not end anonymous mode; the non-empty one below does and
            // shows the kept user name.
            connection.HostPassword = string.Empty;
            Assert.True(connection.WebDav.Anonymous);

            connection.HostPassword = "secret";
            Assert.False(connection.WebDav.Anonymous);
            Assert.Equal("kept", connection.HostUserName);
            Assert.Equal("secret", connection.HostPassword);
        }

        [Fact]
        public void PuttyEntriesUseTheSavedSessionFieldsOnlyInThePuttySubMode()
        {
            var connection = new Connection { ConnectionType = ConnectionType.Putty };
            // While the saved session is in use, Host reads the cached session host.
            connection.Putty.UseSession = true;
            connection.Putty.CachedSessionHost = "saved.example.com";

            Assert.Equal("saved.example.com", connection.Host);

            // In the default sub mode, host, port and password go into the session fields.
            ConnectionTypeManager.SetHostWithPort(connection, "prod.example.com:2222");
            connection.HostPassword = "session-pw";
            Assert.Equal("prod.example.com", connection.Putty.SessionHost);
            Assert.Equal(2222, connection.Putty.SessionPort);
            Assert.Equal("session-pw", connection.Putty.SessionPassword);

            // After the switch to the shell sub mode, the same properties write the shell fields
            // and leave the session fields as they were.
            connection.SubMode = PuttyConnectionTypeDescriptor.SubModeSshShellIndex;
            connection.Host = "shell.example.com";
            connection.HostPassword = "shell-pw";
            Assert.Equal("shell.example.com", connection.Putty.Host);
            Assert.Equal("shell-pw", connection.Putty.Password);
            Assert.Equal("prod.example.com", connection.Putty.SessionHost);
            Assert.Equal("session-pw", connection.Putty.SessionPassword);
        }

        [Fact]
        public void WebEntriesMakeTheirAddressFromTheHostWrittenToThem()
        {
            var connection = new Connection { ConnectionType = ConnectionType.Web };

            // A host with a port gives an http address, and the host and port are split into
            // intranet and 8080.
            connection.Host = "intranet:8080";
            Assert.Equal("http://intranet:8080", connection.WebBrowserUrl);
            Assert.Equal("intranet", connection.Host);
            Assert.Equal(8080, connection.HostPort);

            // Port 443 turns the scheme to https and is left out of the address; the default port
            // then reads 443.
            connection.Host = "bank.example.com:443";
            Assert.Equal("https://bank.example.com", connection.WebBrowserUrl);
            Assert.Equal(443, ConnectionTypeService.GetDefaultPort(connection));

            // An address holding $HOST$ is kept as a template, and the next host written fills it
            // in.
            connection.WebBrowserUrl = "https://$HOST$/admin";
            connection.Host = "router1";
            Assert.Equal("https://router1/admin", connection.WebBrowserUrl);

            // ForceHttps rewrites an http address given as the host to https.
            connection.Web.ForceHttps = true;
            connection.Host = "http://plain.example.com/login";
            Assert.Equal("https://plain.example.com/login", connection.WebBrowserUrl);
        }

        [Fact]
        public void ConnectorsFollowTheEmbeddingRulesOfTheirType()
        {
            // Replaces the registry's factory for the whole process; the collection keeps other
            // tests in it from running at the same time.
            ConnectionTypeManager.ConnectorFactory = new RecordingConnectorFactory();

            // The hardware console only opens embedded, whatever is asked.
            Assert.True(Open(new Connection { ConnectionType = ConnectionType.IntelAMT }, OpenConnectionMode.External).Embedded);

            // The board consoles: an external open mode wins over the entry's own setting.
            var ilo = new Connection { ConnectionType = ConnectionType.HpILO, OpenEmbedded = true };
            Assert.False(Open(ilo, OpenConnectionMode.External).Embedded);
            Assert.True(Open(ilo, OpenConnectionMode.Default).Embedded);

            // VMRC: a new tab means an external window, even for an entry that opens embedded.
            var vmrc = new Connection { ConnectionType = ConnectionType.VMRC, OpenEmbedded = true };
            Assert.False(Open(vmrc, OpenConnectionMode.NewTab).Embedded);
            Assert.True(Open(vmrc, OpenConnectionMode.Default).Embedded);

            // PuTTY: the sub mode picks the connector variant; the SSH tunnel always opens
            // embedded, the native telnet follows the open mode.
            var putty = new Connection { ConnectionType = ConnectionType.Putty, OpenEmbedded = true, SubMode = PuttyConnectionTypeDescriptor.SubModeSshTunnelIndex };
            var tunnel = (RecordedConnector)Open(putty, OpenConnectionMode.NewTab);
            Assert.True(tunnel.Embedded);
            // The tunnel sub mode asks the factory for variant 3 and native telnet asks for
            // variant 1; both values come from the connector descriptor.
            Assert.Equal(3, tunnel.Variant);
            putty.SubMode = PuttyConnectionTypeDescriptor.SubModeTelnetIndex;
            var telnet = (RecordedConnector)Open(putty, OpenConnectionMode.NewTab);
            Assert.False(telnet.Embedded);
            Assert.Equal(1, telnet.Variant);
        }

        private static void CheckSection<TDescriptor>(ConnectionType type, string host, string expectedHost, Func<Connection, string> sectionUserName, Func<Connection, string> sectionPassword)
        {
            Assert.IsType<TDescriptor>(ConnectionTypeManager.Find(type));

            var connection = new Connection { ConnectionType = type };
            connection.Host = host;
            connection.HostUserName = "admin";
            connection.HostPassword = "secret";

            Assert.Equal(expectedHost, connection.Host);
            Assert.Equal("admin", sectionUserName(connection));
            Assert.Equal("secret", sectionPassword(connection));
            Assert.Equal("admin", connection.HostUserName);
            Assert.Equal("secret", connection.HostPassword);
            Assert.Null(connection.UserName);
            Assert.Null(connection.Password);
        }

        private static BaseConnector Open(Connection connection, OpenConnectionMode mode)
        {
            var connector = ConnectionTypeManager.FindConnector(connection).CreateConnector(connection, mode);
            // The connector must carry the same descriptor object that the registry finds for the
            // entry.
            Assert.Same(ConnectionTypeManager.Find(connection), connector.Descriptor);
            return connector;
        }

        /// <summary>
        /// Builds RecordedConnector objects that keep the embedded flag and the variant asked for;
        /// the form without a variant records -1.
        /// </summary>
        private sealed class RecordingConnectorFactory : IConnectorFactory
        {
            public BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded)
            {
                return new RecordedConnector(descriptor, embedded, -1);
            }

            public BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded, int variant)
            {
                return new RecordedConnector(descriptor, embedded, variant);
            }
        }

        /// <summary>
        /// A connector that opens nothing, so the tests can read which embedded flag and variant
        /// were chosen.
        /// </summary>
        private sealed class RecordedConnector : BaseConnector
        {
            public RecordedConnector(ConnectionTypeDescriptor descriptor, bool embedded, int variant)
                : base(descriptor, embedded)
            {
                this.Variant = variant;
            }

            /// <summary>
            /// The variant the connector descriptor asked for; -1 when it asked for none.
            /// </summary>
            public int Variant { get; }

            public override ConnectionResult Connect(Connection connection)
            {
                // Returns a bare result for the entry without opening any session.
                return new ConnectionResult(connection);
            }
        }
    }

    /// <summary>
    /// Runs the tests that set ConnectionTypeManager.ConnectorFactory apart from the others.
    /// </summary>
    [CollectionDefinition(SessionDescriptorTestsB.ConnectorFactoryCollection, DisableParallelization = true)]
    public class SessionDescriptorTestsBCollection
    {
    }
}
