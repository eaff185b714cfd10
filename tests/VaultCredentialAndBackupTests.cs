/*
 * Resolves an entry's account through a vault credential entry held in an XML data source, and
 * reads the account's notifications, both against web services whose base URL comes from the
 * application settings. Each test instance gets its own temporary folder as its configuration
 * home; Dispose signs out, puts back the data source that was active at construction and deletes
 * the folder.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A SolroTiark vault credential and the expired online backup notification, against the
    /// stand-in web services (skipped when they do not answer). In the collection of OnlineTests,
    /// as both change the account options and its sign-in.
    /// </summary>
    [Collection("Test collection for Tests.OnlineTests")]
    public class VaultCredentialAndBackupTests : IDisposable
    {
        private static readonly string Url = ConfigurationManager.AppSettings["RDMOUrl"];

        /// <summary>
        /// A new GUID per instance keeps each test's files apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-vault-" + Guid.NewGuid().ToString("N"));

        private readonly BaseConnectionDataSource previousDataSource = DataSourceService.DataSource;

        public VaultCredentialAndBackupTests()
        {
            Directory.CreateDirectory(this.folder);
            // Code following the XDG base directory convention then keeps its configuration in
            // this folder rather than the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.folder);
        }

        public void Dispose()
        {
            RDMOManager.Logout(false);
            DataSourceService.ChangeDataSource(this.previousDataSource);
            // The folder goes last, after the data source whose XML file lives in it has been
            // replaced.
            Directory.Delete(this.folder, true);
        }

        [OnlineTests.OnlineServiceFact]
        public void AnEntryTakesTheAccountOfItsVaultCredential()
        {
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credential, Name = "Vault" };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.SolroTiark;
            credential.Credentials.SolroTiarkUrl = Url + "/solrotiark";
            credential.Credentials.SolroTiarkUsername = "vault-admin";
            credential.Credentials.SolroTiarkPassword = "vault-password";
            credential.Credentials.SolroTiarkAccountID = "11_1";
            credential.Credentials.SolroTiarkDomainSearchMethod = SolroTiarkDomainSearchMethod.Field;
            // The entry points at the credential through the string form of its ID and holds no
            // account of its own.
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Web server", CredentialConnectionID = credential.ID.ToString() };
            var dataSource = new XmlConnectionDataSource { Name = "Vault", FileName = Path.Combine(this.folder, "Connections.xml") };
            dataSource.SaveConnection(credential);
            dataSource.SaveConnection(entry);
            Assert.True(DataSourceService.ChangeDataSource(dataSource));

            // The entry is found again through the active data source, and External mode makes
            // Prepare take its user name, domain and password from the vault.
            var prepared = ConnectionService.Prepare(ConnectionService.FindConnection(entry.ID), credentialResolveMode: CredentialResolveMode.External);

            Assert.Equal(new[] { "webadmin", "web01.example.test", "web-secret" }, new[] { prepared.HostUserName, prepared.HostDomain, prepared.HostPassword });
        }

        [OnlineTests.OnlineServiceFact]
        public void TheAccountsExpiredOnlineBackupSubscriptionIsNotified()
        {
            OptionManager.Options.RDMOUrl = Url;
            // The account name and password come from the application settings; Dispose signs this
            // account out.
            OptionManager.Options.DaldevelAccountUsername = ConfigurationManager.AppSettings["OnlineTestAccount"];
            OptionManager.Options.DaldevelAccountApplicationPassword = ConfigurationManager.AppSettings["OnlineTestPassword"];

            // Single fails the test unless exactly one refreshed notification has this descriptor
            // ID.
            var notification = NotificationManager.Refresh().Single(n => n.DescriptorID == "ExpiredOnlineBackup");

            Assert.Equal(NotificationInfoLevel.High, notification.Level);
            Assert.IsType<NotificationExpiredOnlineBackupDescriptor>(NotificationManager.Find(notification.DescriptorID));
        }
    }
}
