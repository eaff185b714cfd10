/*
 * Checks two paths by which entries leave a data source. An entry stored in an older data-entry
 * layout must come out migrated both when an XML data source reads it and when it is exported and
 * imported into a SQLite data source. A credential entry sent to a hub vault must keep its
 * password and take its group as a tag. Each test gets its own temporary folder, created in the
 * constructor and removed in Dispose, and the global data source is swapped inside a try block and
 * put back in finally.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Daldevel.Hub.Interoperability;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Manager;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The migration of entries of an older layout, and their export to a vault of the stand-in
    /// hub (stubs/webservices).
    /// </summary>
    public class HubAndMigrationTests : IDisposable
    {
        /// <summary>
        /// A GUID in the "N" format makes the folder name unique per test instance, so two
        /// instances do not share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-hub-tests-" + Guid.NewGuid().ToString("N"));

        public HubAndMigrationTests()
        {
            Directory.CreateDirectory(this.folder);
            // xUnit builds a new instance for every test, so the import/export service is
            // registered again before each one.
            ServiceLocator.Register<Daldevel.RemoteDesktopManager.Services.IImportExportService>(new Daldevel.RemoteDesktopManager.Kernel.Services.DefaultImportExportService());
        }

        public void Dispose()
        {
            // The recursive delete removes the XML, SQLite and export files that the test left
            // behind.
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void EntriesOfAnOlderLayoutAreMigratedInTheXmlFileAndOnTheirWayIntoSQLite()
        {
            var club = new Connection { ID = Guid.NewGuid(), Name = "Gym club", ConnectionType = ConnectionType.DataEntry };
            // A digital wallet type with a membership wallet kind is the older layout; the
            // assertions below expect it to read back as the loyalty type.
            club.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.DigitalWallet));
            club.DataEntry.WalletType = DataEntryWalletType.Membership;
            var xml = new XmlConnectionDataSource { Name = "Local", FileName = Path.Combine(this.folder, "Connections.xml") };
            xml.SaveConnection(club);
            var sqlite = new SQLiteConnectionDataSource { Name = "Team file", Database = Path.Combine(this.folder, "Team.db") };
            var exportFile = Path.Combine(this.folder, "Export.xml");

            // DataSourceService holds one current data source for the whole process, so it is
            // saved here and restored in finally even when an assertion fails.
            var previous = DataSourceService.DataSource;
            try
            {
                DataSourceService.ChangeDataSource(xml);
                Assert.True(xml.GetConnections().Single().DataEntry.HasType(DataEntryConnectionType.Loyalty));

                ImportExportService.ExportToRDMFile(exportFile, new[] { club });
                DataSourceService.ChangeDataSource(sqlite);
                // A null first argument imports without a target group; the entry must pass
                // through the RDM file into SQLite and still come out migrated.
                ImportExportService.ImportFromRDMFile(null, exportFile);
                Assert.True(sqlite.GetConnections().Single().DataEntry.HasType(DataEntryConnectionType.Loyalty));
            }
            finally
            {
                DataSourceService.ChangeDataSource(previous);
            }
        }

        [OnlineTests.OnlineServiceFact]
        public void CredentialsAreAddedToAVaultOfTheHubWithTheirFolderAsTag()
        {
            // The hub account is read from the app settings of the test configuration.
            OptionManager.Options.DaldevelAccountUsername = ConfigurationManager.AppSettings["OnlineTestAccount"];
            OptionManager.Options.DaldevelAccountApplicationPassword = ConfigurationManager.AppSettings["OnlineTestPassword"];
            var credential = new Connection { ID = Guid.NewGuid(), Name = "Backup admin", ConnectionType = ConnectionType.Credential, Group = "Servers" };
            credential.HostUserName = "backup";
            credential.HostPassword = "backup-secret";

            Assert.True(DaldevelHubManager.Login(DaldevelHubImporterManager.HubClientImporter));
            var url = DaldevelHubImporterManager.GetPasswordHubUrls().Single().Url;
            // The same URL and master key are used again below to reopen the hub and read the
            // entry back.
            Assert.True(DaldevelHubImporterManager.Connect(url, "hub-master-key"));
            var vault = DaldevelHubImporterManager.GetVaults().First();
            // ImportConnections is expected to return an empty collection for the one credential
            // sent.
            Assert.Empty(DaldevelHubImporterManager.ImportConnections(vault.ID, new[] { credential }, true));

            // A context built from the importer client's bearer token reuses the session of the
            // login above for the second connection.
            var context = new LucidContext(null, new LucidTokens { AccessToken = DaldevelHubImporterManager.HubClientImporter.BearerToken }, null);
            var entry = HubManager.Connect(url, "hub-master-key", context).GetEntry(vault.ID, credential.ID).Data;
            Assert.Equal("!Credentials", entry.EntryDefinitionKey);
            Assert.Equal("backup-secret", entry.Credential.Password);
            // The entry's group "Servers" becomes its only tag.
            Assert.Equal(new[] { "Servers" }, entry.Tags);
        }
    }
}
