/*
 * Checks, without any window, how the type registry routes an entry's host, port and credentials
 * into the section of its session type, and how each type's descriptor builds its launch
 * parameter. Each test creates a Connection of one type and finds its descriptor through
 * ConnectionTypeManager. It writes values through the generic properties or the descriptor and
 * reads them back from the type's own section. The cases cover a cleared port, anonymous modes
 * that hide credentials until some are typed, a shared section that still takes only its own
 * connection string, and sub modes that decide embedded or external opening.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Session types B..H (Citrix, gateway, database, cloud drives, ...): their host and
    /// credentials written and read back through the registry and their descriptors.
    /// </summary>
    public class SessionDescriptorTestsA
    {
        [Fact]
        public void CitrixEntriesKeepThePortApartFromTheHostAndStartCertIssuerModesFromTheirFile()
        {
            var connection = new Connection { ConnectionType = ConnectionType.ICA };
            var descriptor = ConnectionTypeManager.Find(connection);
            Assert.IsType<CitrixConnectionTypeDescriptor>(descriptor);

            // Example: farm.example.com:1494 splits into host farm.example.com and port 1494, and
            // the parameter joins them again.
            descriptor.SetHostWithPort(connection, "farm.example.com:1494");
            Assert.Equal("farm.example.com", connection.Host);
            Assert.Equal(1494, connection.HostPort);
            Assert.Equal("farm.example.com:1494", descriptor.GetParameter(connection));

            // A port of -1 counts as none, so the parameter is the bare host.
            connection.HostPort = -1;
            Assert.Equal("farm.example.com", descriptor.GetParameter(connection));

            // In the certificate-issuer mode the parameter is the launch file path instead, quoted
            // because it holds a space.
            connection.Citrix.CitrixType = CitrixType.WindowsRemoteAppThroughMFCertIssuer;
            connection.Citrix.FileName = "/tmp/launch app.ica";
            Assert.Equal("\"/tmp/launch app.ica\"", descriptor.GetParameter(connection));
        }

        [Fact]
        public void GatewayEntriesUseTheGatewayFieldsOfTheRdpSectionNotTheSessionCredentials()
        {
            var gateway = new Connection { ConnectionType = ConnectionType.Gateway };

            // Written through the generic host and credential properties; for a gateway they land
            // in the RDP section's gateway fields, while the RDP user name and the URL stay null.
            gateway.Host = "gw.example.com";
            gateway.HostUserName = "gwuser";
            gateway.HostDomain = "CORP";
            gateway.HostPassword = "gwpass";

            Assert.Equal("gw.example.com", gateway.RDP.GatewayHostname);
            Assert.Equal("gwuser", gateway.RDP.GatewayUserName);
            Assert.Equal("gwpass", ConnectionTypeService.GetHostPassword(gateway));
            Assert.Null(gateway.RDP.UserName);
            Assert.Null(gateway.Url);
            Assert.IsType<GatewayConnectionConnectorDescriptor>(ConnectionTypeManager.FindConnector(gateway));
        }

        [Fact]
        public void DatabaseAndDataReportEntriesShareTheirSectionButEachTakesOnlyItsOwnConnectionString()
        {
            var database = new Connection { ConnectionType = ConnectionType.Database };
            var databaseDescriptor = ConnectionTypeManager.Find(database);
            var reportDescriptor = ConnectionTypeManager.Find(ConnectionType.DataReport);
            var connectionString = new DataConnectionString("Data Source=inventory.db", ConnectionStringDataSourceType.SQLite, ConnectionStringDataProviderType.OleDb);

            // The report descriptor stores nothing on a database entry, so its section and its
            // read-back both stay null.
            reportDescriptor.SetConnectionString(database, connectionString);
            Assert.Null(database.DataReport.ConnectionString);
            Assert.Null(reportDescriptor.GetConnectionString(database));

            databaseDescriptor.SetConnectionString(database, connectionString);
            Assert.Equal(ConnectionStringDataSourceType.SQLite, databaseDescriptor.GetConnectionString(database).DataSourceType);

            // A database entry keeps its credentials in the shared report section, and for this
            // type HostPassword then reads back null.
            database.HostUserName = "sa";
            database.HostPassword = "dbpass";
            Assert.Equal("sa", database.DataReport.UserName);
            Assert.Equal("dbpass", database.DataReport.Password);
            Assert.Null(database.HostPassword);
        }

        [Fact]
        public void AnonymousGoogleDriveEntriesHideTheirCredentialsUntilAUserNameIsSet()
        {
            var drive = new Connection { ConnectionType = ConnectionType.GoogleDrive };
            drive.GoogleDrive.Password = "drivepass";
            // With Anonymous on, the stored password is hidden from the generic properties.
            drive.GoogleDrive.Anonymous = true;

            Assert.Null(drive.HostPassword);
            // An empty user name keeps the entry anonymous. The real one below ends anonymous mode
            // and shows the stored password again.
            drive.HostUserName = string.Empty;
            Assert.True(drive.GoogleDrive.Anonymous);

            drive.HostUserName = "someone@example.com";
            Assert.False(drive.GoogleDrive.Anonymous);
            Assert.Equal("someone@example.com", drive.HostUserName);
            Assert.Equal("drivepass", drive.HostPassword);
        }

        [Fact]
        public void AnonymousFtpEntriesReportNoCredentialsUntilAPasswordIsTyped()
        {
            var ftp = new Connection { ConnectionType = ConnectionType.Ftp };
            var descriptor = ConnectionTypeManager.Find(ftp);
            ftp.Host = "files.example.com";
            ftp.HostPort = 2121;
            ftp.Ftp.UserName = "uploader";
            ftp.Ftp.Anonymous = true;

            // With Anonymous on, the section's user name is hidden as well.
            Assert.Null(ftp.HostUserName);
            // Typing a password turns Anonymous off, so the stored user name shows again; port
            // 2121 is kept.
            ftp.HostPassword = "uppass";
            Assert.False(ftp.Ftp.Anonymous);
            Assert.Equal("uploader", ftp.HostUserName);
            Assert.Equal("uppass", ftp.HostPassword);
            Assert.Equal(2121, ftp.HostPort);

            Assert.Equal("files.example.com", descriptor.GetParameter(ftp));
            // A saved session name takes the place of the host in the parameter.
            ftp.Ftp.SessionName = "Saved site";
            Assert.Equal("Saved site", descriptor.GetParameter(ftp));
        }

        [Fact]
        public void FtpSubModesAndTheFileZillaTemplateDecideWhereTheEntryOpens()
        {
            var ftp = new Connection { ConnectionType = ConnectionType.Ftp, SubMode = FtpConnectionTypeDescriptor.SubModeNativeSFTPIndex };
            var descriptor = ConnectionTypeManager.Find(ftp);

            // The native SFTP sub mode opens embedded only.
            Assert.True(descriptor.SupportEmbeddedInSubMode(ftp.SubMode));
            Assert.False(descriptor.SupportExternalInSubMode(ftp.SubMode));

            // The single template switches the entry to the external application sub mode and sets
            // the application.
            descriptor.SubTemplateDescriptors.Single().Apply(ftp);
            Assert.Equal(FtpConnectionTypeDescriptor.SubModeApplicationIndex, ftp.SubMode);
            Assert.Equal(FtpApplication.Filezilla, ftp.Ftp.Application);
            Assert.True(descriptor.SupportExternalInSubMode(ftp.SubMode));

            descriptor.SetPrivateKey(ftp, new DataPrivateKey { PrivateKeyType = PrivateKeyType.File, PrivateKeyFileName = "/home/u/.ssh/id_rsa" });
            Assert.Equal("/home/u/.ssh/id_rsa", descriptor.GetPrivateKey(ftp).PrivateKeyFileName);
            // A type with no private key setting returns null.
            Assert.Null(descriptor.GetPrivateKey(new Connection { ConnectionType = ConnectionType.Host }));
        }

        [Fact]
        public void CommandLineEntriesDropThePortFromTheHostExceptWhenGivenWithIt()
        {
            var command = new Connection { ConnectionType = ConnectionType.CommandLine, CommandLine = "ping -c 1 $HOST$" };
            var descriptor = ConnectionTypeManager.Find(command);

            // Written through Host, the port is dropped: server:8080 leaves only server in the
            // command section.
            command.Host = "server:8080";
            Assert.Equal("server", command.Cmd.Host);

            // Written through SetHostWithPort, the text is kept whole; the parameter is the
            // command line with its $HOST$ marker left as written.
            descriptor.SetHostWithPort(command, "server:8080");
            Assert.Equal("server:8080", command.Host);
            Assert.Equal("ping -c 1 $HOST$", descriptor.GetParameter(command));

            // The user name lands in the command section.
            command.HostUserName = "ops";
            command.HostPassword = "opspass";
            Assert.Equal("ops", command.Cmd.UserName);
            Assert.Equal("opspass", command.HostPassword);
        }
    }
}
