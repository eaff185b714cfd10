/*
 * Opens data sources through DataSourceService while a recording UI service sits in the
 * ServiceLocator. Its answers come from a queue that each test fills: a two-factor prompt takes
 * the next string, and a SQLite login or change-password prompt takes the next string as the
 * password, with a null answer used for cancelling. The tests check that a source locked by a
 * failed second factor shows no entries, that an entry saved in the personal view lands in the
 * private data source, and how a SQLite file's password is asked for, changed and removed.
 * Construction records the previous UI service and data source and creates a settings folder;
 * Dispose restores both and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Business;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using OtpNet;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the current data source shows as it is opened: nothing behind a failed second
    /// factor, its personal vault, a SQLite file's password.
    /// </summary>
    public class DataSourceStateTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body registers the recording UI, so this
        /// captures the UI service that was in force before the test, which Dispose restores.
        /// </summary>
        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();
        private readonly BaseConnectionDataSource previousDataSource = DataSourceService.DataSource;
        /// <summary>
        /// The returned folder path holds this test's files and is deleted in Dispose.
        /// </summary>
        private readonly string settings = TestSettings.Create("<Connections />");
        private readonly Queue<string> answers = new Queue<string>();
        private readonly MySQLTests.RecordingUI ui = new MySQLTests.RecordingUI();

        public DataSourceStateTests()
        {
            // Peek runs before Dequeue in the argument list, so both read the same answer, and any
            // other UI call answers null. Each prompt dequeues one answer, so a test must enqueue
            // one answer per prompt it expects, or Dequeue throws on an empty queue.
            this.ui.Answer = call => call.MethodName == nameof(IUIService.ShowPassPortalTwoFactorLogin) ? this.answers.Dequeue()
                : call.MethodName == nameof(IUIService.ShowSQLiteLogin) || call.MethodName == nameof(IUIService.ShowSQLiteChangePassword) ? new SQLiteLoginResult(this.answers.Peek() == null, this.answers.Dequeue()) : (object)null;
            ServiceLocator.Register((IUIService)this.ui.GetTransparentProxy());
            ServiceLocator.Register<ILocalizationService>(new DefaultLocalizationService());
        }

        public void Dispose()
        {
            // Set back to Vault because the personal vault test switches the view to Personal.
            UIService.ViewMode = ViewMode.Vault;
            DataSourceService.ChangeDataSource(this.previousDataSource);
            ServiceLocator.Register(this.previousUI);
            Directory.Delete(this.settings, true);
        }

        [Fact]
        public void AFailedSecondFactorShowsNoEntries()
        {
            var fileName = Path.Combine(this.settings, "Locked.xml");
            new XmlConnectionDataSource { FileName = fileName }.SaveConnection(new Connection { ID = Guid.NewGuid(), Name = "Firewall" });
            // A random 20-byte key, Base32-encoded, becomes the authenticator secret, so only a
            // TOTP computed from that key passes.
            var key = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
            var dataSource = new XmlConnectionDataSource { FileName = fileName, GoogleAuthenticator = key, TwoFactorInfo = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.GoogleAuth } };

            this.answers.Enqueue("wrong");
            // A wrong code makes ChangeDataSource fail and leaves the source locked; refreshing
            // then fails and the connection list stays empty.
            Assert.False(DataSourceService.ChangeDataSource(dataSource));
            Assert.True(dataSource.IsTwoFactorLocked);
            Assert.False(ConnectionManager.RefreshConnections());
            Assert.Empty(ConnectionService.Connections);

            // The current TOTP from the same key passes, so the source opens and its one entry is
            // listed.
            this.answers.Enqueue(new Totp(Base32Encoding.ToBytes(key)).ComputeTotp());
            Assert.True(DataSourceService.ChangeDataSource(dataSource));
            Assert.True(ConnectionManager.RefreshConnections());
            Assert.Equal("Firewall", ConnectionService.Connections.Single().Name);

            // Opening again asks for the code again, and a wrong one locks the source once more,
            // so an earlier success is not carried over.
            this.answers.Enqueue("wrong");
            Assert.False(DataSourceService.ChangeDataSource(dataSource));
            Assert.False(ConnectionManager.RefreshConnections());
        }

        [MySQLTests.MySQLFact]
        public void AnEntrySavedInThePersonalVaultIsReadBackFromIt()
        {
            // The fresh GUID in the name keeps this folder apart on a shared server. The group is
            // set to the name, and the folder is later looked up by that name.
            var folder = new Connection { ID = Guid.NewGuid(), Name = "Mine " + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionType.Container };
            folder.Group = folder.Name;
            Assert.True(DataSourceService.ChangeDataSource(MySQLTests.Create(Environment.GetEnvironmentVariable("RDM_MYSQL_USER"), Environment.GetEnvironmentVariable("RDM_MYSQL_PASSWORD"))));
            Assert.True(PrivateConnectionManager.IsSupported);
            // In the personal view, ConnectionEditorManager.Save writes to the private data
            // source.
            UIService.ViewMode = ViewMode.Personal;
            Assert.True(ConnectionEditorManager.Save(folder, null));

            Assert.True(DataSourceService.ChangeDataSource(MySQLTests.Create(Environment.GetEnvironmentVariable("RDM_MYSQL_USER"), Environment.GetEnvironmentVariable("RDM_MYSQL_PASSWORD"))));
            // After reopening, the folder is found on the private side and not among the regular
            // connections; it is then deleted, leaving the database as it was.
            Assert.Equal(folder.ID, PrivateConnectionManager.FindConnectionGroup(folder.Name).ID);
            Assert.DoesNotContain(ConnectionService.Connections, c => c.ID == folder.ID);
            Assert.True(DataSourceService.PrivateDataSource.DeleteConnection(folder));
        }

        [Fact]
        public void ASQLiteFileIsGivenAPasswordAskedForThenChangedAndRemoved()
        {
            var database = Path.Combine(this.settings, "Protected.db");
            var dataSource = new SQLiteConnectionDataSource { Database = database, RequiresPassword = true, Password = "first-pass" };
            Assert.True(DataSourceService.ChangeDataSource(dataSource));
            ConnectionService.SaveConnection(dataSource, new Connection { ID = Guid.NewGuid(), Name = "Router", ConnectionType = ConnectionType.SSH });
            // With a password set, the file no longer starts with the plain SQLite header text;
            // the header returns once the password is removed.
            Assert.DoesNotContain("SQLite format 3", File.ReadAllText(database));

            var reopened = new SQLiteConnectionDataSource { Database = database };
            // Answers in prompt order: a wrong password, which shows one invalid-password error
            // and asks again; the right one; then the new password and an empty one for the two
            // ManagePassword calls.
            new[] { "wrong", "first-pass", "second-pass", string.Empty }.ToList().ForEach(this.answers.Enqueue);
            Assert.True(DataSourceService.ChangeDataSource(reopened));
            Assert.Equal("Router", ConnectionService.Connections.Single().Name);
            Assert.Single(this.ui.Calls, c => c.StartsWith("ShowErrorMessage " + MsgResources.TheDatabasePasswordIsInvalid));

            // A recording proxy stands in for the main form while ManagePassword runs, and is
            // cleared after the second call.
            UIService.FrmMain = (IMainForm)new MySQLTests.RecordingUI(typeof(IMainForm)).GetTransparentProxy();
            SQLiteConnectionDataSource.ManagePassword(reopened);
            Assert.True(DataSourceService.ChangeDataSource(new SQLiteConnectionDataSource { Database = database, RequiresPassword = true, Password = "second-pass" }));
            Assert.Equal("Router", ConnectionService.Connections.Single().Name);

            SQLiteConnectionDataSource.ManagePassword(reopened);
            UIService.FrmMain = null;
            DataSourceService.RemoveDataSource(reopened);
            Assert.StartsWith("SQLite format 3", File.ReadAllText(database));
            Assert.True(DataSourceService.ChangeDataSource(new SQLiteConnectionDataSource { Database = database }));
            Assert.Equal("Router", ConnectionService.Connections.Single().Name);
        }

        [Fact]
        public void OneCancelOfTheAskedPasswordLeavesTheSQLiteFileUnopened()
        {
            var database = Path.Combine(this.settings, "Asked.db");
            Assert.True(DataSourceService.ChangeDataSource(new SQLiteConnectionDataSource { Database = database, RequiresPassword = true, Password = "asked-pass" }));

            this.answers.Enqueue(null);
            // AlwaysAskForPassword makes opening prompt even though a password is set; one null
            // answer gives up, so the source stays unopened and only one prompt is shown.
            Assert.False(DataSourceService.ChangeDataSource(new SQLiteConnectionDataSource { Database = database, RequiresPassword = true, AlwaysAskForPassword = true }));
            Assert.False(ConnectionManager.RefreshConnections());
            Assert.Single(this.ui.Calls, c => c.StartsWith("ShowSQLiteLogin"));
        }
    }
}
