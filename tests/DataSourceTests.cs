/*
 * Drives the XML and SQLite data sources directly, on files in a temporary folder that is made for
 * each test and deleted in Dispose. Each change is read back through a new instance, so the checks
 * cover what reached the file rather than what one instance holds in memory. The tests cover
 * adding, editing and deleting entries, the SQLite schema version, connection log rows,
 * attachments, passwords kept in encoded form, and the data source list saved under the settings
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Xunit;

// The tests share the program's static state (the settings folder, the current data source).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The data sources through their own classes, on files of a temporary folder.
    /// </summary>
    public class DataSourceTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test its own folder, since xUnit creates a new class instance
        /// for every test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-ds-tests-" + Guid.NewGuid().ToString("N"));

        public DataSourceTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void XmlDataSourceKeepsAddedEditedAndDeletedEntries()
        {
            var fileName = Path.Combine(this.folder, "Connections.xml");
            this.AddEditDelete(() => new XmlConnectionDataSource { FileName = fileName });
        }

        [Fact]
        public void SQLiteDataSourceKeepsAddedEditedAndDeletedEntries()
        {
            var database = Path.Combine(this.folder, "Connections.db");
            // Initialize must succeed on a new file. A second instance must then report a database
            // version equal to the number of SQLite upgrade actions, meaning every upgrade step
            // has been applied.
            Assert.True(new SQLiteConnectionDataSource { Database = database }.Initialize());
            Assert.Equal(DatabaseScripts.GetUpgradeActions(ServerType.SqlLite).Count, new SQLiteConnectionDataSource { Database = database }.Upgrader.DatabaseVersion);

            // The SQLite opener initialises each new instance before returning it; the XML opener
            // needs no such step.
            this.AddEditDelete(() =>
            {
                var dataSource = new SQLiteConnectionDataSource { Database = database };
                Assert.True(dataSource.Initialize());
                return dataSource;
            });
        }

        [Fact]
        public void SQLiteConnectionLogIsWrittenAndReadBack()
        {
            var database = Path.Combine(this.folder, "Log.db");
            var entry = new Connection { ID = Guid.NewGuid(), Name = "Build box", ConnectionType = ConnectionType.Putty };
            var dataSource = this.CreateSQLite(database);
            var opened = new LogConnectionOpenedInfo(entry) { Message = "Opened", Comment = "Patching" };
            // The close is logged with the opened record's ResultID, so both calls describe one
            // row. That row's ID is the ResultID as a Guid, it has the open message type and the
            // comment, and the close sets its end time.
            dataSource.Log.LogConnectionOpened(opened);
            dataSource.Log.LogConnectionClosed(new LogConnectionClosedInfo(entry, opened.ResultID));

            var rows = this.CreateSQLite(database).Log.GetLog(new LogFilter { ConnectionID = entry.ID });

            var row = Assert.Single(rows);
            Assert.Equal(new Guid(opened.ResultID), row.ID);
            Assert.Equal(ConnectionLogMessage.Open, row.MessageType);
            Assert.Equal("Build box", row.ConnectionName);
            Assert.Equal("Patching", row.Comment);
            Assert.NotNull(row.EndDateTime);
        }

        [Fact]
        public void SQLiteAttachmentIsStoredAndReadBack()
        {
            var database = Path.Combine(this.folder, "Attachments.db");
            var file = Path.Combine(this.folder, "notes.txt");
            File.WriteAllText(file, "root password is in the vault");
            var entry = new Connection { ID = Guid.NewGuid(), Name = "Lab desktop", ConnectionType = ConnectionType.VNC };
            var dataSource = this.CreateSQLite(database);
            dataSource.SaveConnection(entry);
            // The attachment is saved against the entry's ID together with the file path. A new
            // instance reads the Description back as the Title and the document bytes as the
            // file's UTF-8 text.
            Assert.True(dataSource.Attachment.SaveAttachment(new AttachmentItem { ConnectionID = entry.ID, Description = "Notes" }, file));

            var reader = this.CreateSQLite(database);
            var attachment = Assert.Single(reader.Attachment.GetAttachments(entry));
            Assert.Equal("Notes", attachment.Title);
            Assert.Equal("root password is in the vault", Encoding.UTF8.GetString(reader.Attachment.GetDocument(attachment)));

            // Deleting the entry also removes its attachments, since a fresh instance finds none.
            reader.DeleteConnection(entry);
            Assert.Empty(this.CreateSQLite(database).Attachment.GetAttachments(entry));
        }

        [Fact]
        public void StoredPasswordsEncryptAndDecryptBack()
        {
            // SafePassword is an encoded form that differs from the plain password, and setting it
            // on another instance gives the plain password back.
            var sqlite = new SQLiteConnectionDataSource { Password = "s3cret;pass" };
            Assert.NotEqual("s3cret;pass", sqlite.SafePassword);
            Assert.Equal("s3cret;pass", new SQLiteConnectionDataSource { SafePassword = sqlite.SafePassword }.Password);

            var fileName = Path.Combine(this.folder, "Protected.xml");
            // With a master key password the file does not contain the entry name as plain text. A
            // second instance given only SafeMasterKeyPassword reads the entry, while a wrong
            // password makes GetConnections throw CryptographicException.
            var xml = new XmlConnectionDataSource { FileName = fileName, MasterKeyPassword = "master" };
            xml.SaveConnection(new Connection { ID = Guid.NewGuid(), Name = "Firewall" });
            Assert.DoesNotContain("Firewall", File.ReadAllText(fileName));
            Assert.Equal("Firewall", new XmlConnectionDataSource { FileName = fileName, SafeMasterKeyPassword = xml.SafeMasterKeyPassword }.GetConnections().Single().Name);
            Assert.Throws<CryptographicException>(() => new XmlConnectionDataSource { FileName = fileName, MasterKeyPassword = "wrong" }.GetConnections());
        }

        [Fact]
        public void DataSourceListAndCurrentOneAreKeptInTheSettingsFolder()
        {
            // XDG_CONFIG_HOME points at the temporary folder so the data source list is loaded
            // from and saved there; the finally block restores the variable and the current data
            // source.
            var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            var previousDataSource = DataSourceService.DataSource;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.folder);
            try
            {
                DataSourceService.LoadDataSources();
                // With no saved list, loading gives only the local data source.
                Assert.Equal(DataSourceService.LocalDataSourceName, Assert.Single(DataSourceService.DataSources).Name);

                var sqlite = new SQLiteConnectionDataSource { Name = "Team file", Database = Path.Combine(this.folder, "Team.db") };
                DataSourceService.AddDataSource(sqlite);
                Assert.True(DataSourceService.ChangeDataSource(sqlite));
                Assert.True(ConnectionService.SaveConnection(sqlite, new Connection { ID = Guid.NewGuid(), Name = "Router", ConnectionType = ConnectionType.SSH }));

                // Loading again reads back both the list with the added SQLite source and that
                // source as the current one, and its saved entry is listed.
                DataSourceService.LoadDataSources();

                Assert.Equal(new[] { DataSourceService.LocalDataSourceName, "Team file" }, DataSourceService.DataSources.Select(d => d.Name));
                Assert.IsType<SQLiteConnectionDataSource>(DataSourceService.DataSource);
                Assert.Equal("Router", ConnectionService.Connections.Single().Name);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                DataSourceService.ChangeDataSource(previousDataSource);
            }
        }

        /// <summary>
        /// Opens a new instance on the file and asserts that Initialize succeeds, so each read-back
        /// uses an instance separate from the one that wrote.
        /// </summary>
        private SQLiteConnectionDataSource CreateSQLite(string database)
        {
            var dataSource = new SQLiteConnectionDataSource { Database = database };
            Assert.True(dataSource.Initialize());
            return dataSource;
        }

        /// <summary>
        /// Adds two entries, edits one and deletes the other, each step read back by a new
        /// instance of the data source.
        /// </summary>
        private void AddEditDelete(Func<BaseConnectionDataSource> open)
        {
            // The two entries differ in type and host, so the read-back checks the kept host as
            // well as the name.
            var server = new Connection { ID = Guid.NewGuid(), Name = "Server", ConnectionType = ConnectionType.RDPConfigured, Host = "10.0.0.5" };
            var desktop = new Connection { ID = Guid.NewGuid(), Name = "Desktop", ConnectionType = ConnectionType.VNC, Host = "10.0.0.6" };
            open().SaveConnection(server);
            open().SaveConnection(desktop);
            // Read order is not assumed: names are sorted before they are compared.
            Assert.Equal(new[] { "Desktop", "Server" }, open().GetConnections().Select(c => c.Name).OrderBy(n => n));

            server.Name = "Server (renamed)";
            // Saving an entry with an existing ID replaces it instead of adding another, as the
            // single entry left at the end shows.
            Assert.Equal(true, open().SaveConnection(server));
            Assert.True(open().DeleteConnection(desktop));

            var entry = Assert.Single(open().GetConnections());
            Assert.Equal(server.ID, entry.ID);
            Assert.Equal("Server (renamed)", entry.Name);
            Assert.Equal("10.0.0.5", entry.Host);
        }
    }
}
