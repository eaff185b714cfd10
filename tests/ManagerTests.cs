/*
 * Tests the core's managers on entries held in a temporary folder: XML export and re-import, CSV
 * export, the ribbon's export and import commands with their file choosers, a local vault read
 * through LastPassManager, data source export, a batch action that rewrites web autofill fields,
 * and interface address lookup. Tests that need a current data source swap the global
 * DataSourceService.DataSource in a try block and restore it in finally, and they handle the main
 * form and the UI service the same way. AnswerFileChooser and RefreshCountingForm act for the
 * user: one fills the next file chooser, the other counts view refreshes.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The export, import and tool managers of the core, on entries of a temporary XML data
    /// source.
    /// </summary>
    public class ManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID in the "N" format keeps each test instance's folder apart, and Dispose deletes it
        /// recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-manager-tests-" + Guid.NewGuid().ToString("N"));

        public ManagerTests()
        {
            Directory.CreateDirectory(this.folder);
            // The service is registered anew for each test instance; the CSV test fetches it from
            // the ServiceLocator directly.
            ServiceLocator.Register<Daldevel.RemoteDesktopManager.Services.IImportExportService>(new Daldevel.RemoteDesktopManager.Kernel.Services.DefaultImportExportService());
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void EntriesExportedToXmlAreImportedBack()
        {
            var exportFile = Path.Combine(this.folder, "Export.xml");
            // One entry sits in a group and one does not, to check how the import group is joined
            // to each.
            var web = new Connection { ID = Guid.NewGuid(), Name = "Intranet", ConnectionType = ConnectionType.WebBrowser, Group = "Sites" };
            var ssh = new Connection { ID = Guid.NewGuid(), Name = "Build box", ConnectionType = ConnectionType.Putty };
            ssh.Host = "build01";
            ImportExportService.ExportToRDMFile(exportFile, new[] { web, ssh });

            var previous = DataSourceService.DataSource;
            var target = new XmlConnectionDataSource { Name = "Import target", FileName = Path.Combine(this.folder, "Connections.xml") };
            try
            {
                // ChangeDataSource reports whether the switch worked; the import below writes into
                // whichever data source is current.
                Assert.True(DataSourceService.ChangeDataSource(target));
                // "Imported" is the group the entries land under.
                var imported = ImportExportService.ImportFromRDMFile("Imported", exportFile);

                Assert.Equal(2, imported.Length);
                var read = target.GetConnections();
                var readWeb = Assert.Single(read, c => c.Name == "Intranet");
                var readSsh = Assert.Single(read, c => c.Name == "Build box");
                // The import group becomes a prefix joined by a backslash: "Sites" becomes
                // "Imported\Sites", while an entry with no group gets just "Imported".
                Assert.Equal("Imported\\Sites", readWeb.Group);
                Assert.Equal("Imported", readSsh.Group);
                Assert.Equal("build01", readSsh.Host);
                // Imported entries get new IDs, so each copy is a separate entry from the one
                // exported.
                Assert.NotEqual(ssh.ID, readSsh.ID);
            }
            finally
            {
                DataSourceService.ChangeDataSource(previous);
            }
        }

        [Fact]
        public void EntriesExportedToCsvWithoutAPasswordHoldNoPasswords()
        {
            var exportFile = Path.Combine(this.folder, "Export.csv");
            var web = new Connection { ID = Guid.NewGuid(), Name = "Intranet", ConnectionType = ConnectionType.Web, WebBrowserUrl = "https://intranet.example.com" };
            web.HostUserName = "webadmin";
            web.HostPassword = "web-secret";

            // The last argument is null, and the file is then expected to hold the user name but
            // not the password.
            ServiceLocator.Get<IImportExportService>().ExportConnectionToCsvFile(new[] { web }, exportFile, null);

            var csv = File.ReadAllText(exportFile);
            Assert.Contains("webadmin", csv);
            Assert.DoesNotContain("web-secret", csv);
        }

        [Fact]
        public void TheRibbonExportsAllEntriesToAnXmlFileAndImportsThemIntoAnotherDataSource()
        {
            // The ribbon commands open GTK file choosers, so GTK is initialised first.
            Application.Init();
            var exportFile = Path.Combine(this.folder, "Ribbon export.xml");
            var source = new XmlConnectionDataSource { Name = "Source", FileName = Path.Combine(this.folder, "Source.xml") };
            source.SaveConnection(new Connection { ID = Guid.NewGuid(), Name = "Intranet", ConnectionType = ConnectionType.Web });
            var target = new XmlConnectionDataSource { Name = "Target", FileName = Path.Combine(this.folder, "Target.xml") };

            var previous = DataSourceService.DataSource;
            try
            {
                DataSourceService.ChangeDataSource(source);
                // The chooser is answered from a timer scheduled before the command, since the
                // command waits on the dialog.
                AnswerFileChooser(exportFile);
                // The export command writes every entry of the current data source, which here is
                // the one saved to Source.xml.
                ActionStateManager.ExportAllConnectionsXmlState.Command(null);
                Assert.True(File.Exists(exportFile));

                DataSourceService.ChangeDataSource(target);
                AnswerFileChooser(exportFile);
                // The import command reads the chosen file into the current data source, which is
                // now the target.
                ActionStateManager.ImportConnectionState.Command(null);
                Assert.Single(target.GetConnections(), c => c.Name == "Intranet");
            }
            finally
            {
                DataSourceService.ChangeDataSource(previous);
            }
        }

        [Fact]
        public void LastPassSitesAreReadFromTheAccountsVault()
        {
            var previousFolder = PasswordManagerAccess.Common.LocalVaultFile.Folder;
            // Vault files are written and read under LocalVaultFile.Folder, so it points to the
            // test folder here and is put back in finally.
            PasswordManagerAccess.Common.LocalVaultFile.Folder = this.folder;
            var previousUI = ServiceLocator.TryGet<IUIService>();
            try
            {
                var site = new PasswordManagerAccess.Common.LocalVaultItem
                {
                    Id = "1001",
                    Name = "Webmail",
                    Url = "https://mail.example.com",
                    Path = "Work",
                    Secret = new PasswordManagerAccess.Common.LocalVaultSecret { Username = "jane", Password = "s3cret" }
                };
                var vaults = new[] { new PasswordManagerAccess.Common.LocalVault { Id = "v1", Name = "Personal", Items = { site } } };
                // The path is derived from the kind and the account name, and the vault is saved
                // with the same master password that Init is given below.
                PasswordManagerAccess.Common.LocalVaultFile.Save(PasswordManagerAccess.Common.LocalVaultFile.GetPath("lastpass", "jane@example.com"), "master password", vaults);

                // Init loads the vault of the account named in the connection, using the password
                // it was saved with.
                LastPassManager.Init(new CredentialsConnection { LastPassAccountName = "jane@example.com", LastPassPassword = "master password" }, CredentialResolveMode.None);

                Assert.True(LastPassManager.IsInitialized);
                var account = Assert.Single(LastPassManager.AccountList());
                Assert.Equal("Webmail", account.Name);
                Assert.Equal("jane", account.Username);
                Assert.True(LastPassManager.TryGetItem("1001", out var found));
                // TryGetItem finds an item by its Id, here "1001", and hands back its secret.
                Assert.Equal("s3cret", found.Password);

                // An entry of another account is picked from that account's vault, not from the one loaded.
                var payroll = new PasswordManagerAccess.Common.LocalVaultItem { Id = "2001", Name = "Payroll", Url = "https://pay.example.com", Secret = new PasswordManagerAccess.Common.LocalVaultSecret { Username = "john", Password = "pay" } };
                PasswordManagerAccess.Common.LocalVaultFile.Save(PasswordManagerAccess.Common.LocalVaultFile.GetPath("lastpass", "john@example.com"), "john's password", new[] { new PasswordManagerAccess.Common.LocalVault { Id = "v2", Name = "Personal", Items = { payroll } } });
                // The recording UI answers only the entry selection prompt, choosing item "2001"
                // without cancelling; every other UI call gets null.
                var ui = new MySQLTests.RecordingUI { Answer = call => call.MethodName == nameof(IUIService.ShowSelectLastPassEntry) ? new SelectLastPassEntryResult(false, "2001") : null };
                // The proxy is registered as the UI service, and the earlier UI service is
                // restored in finally.
                ServiceLocator.Register((IUIService)ui.GetTransparentProxy());
                var picked = LastPassManager.SelectLastPassEntry(new CredentialsConnection { LastPassAccountName = "john@example.com", LastPassPassword = "john's password" });
                // After the selection, the account list holds only the other account's item, so
                // that account's vault has replaced the one loaded above.
                Assert.Equal(new[] { "Payroll" }, LastPassManager.AccountList().Select(a => a.Name));
                Assert.Equal("pay", picked?.Password);
            }
            finally
            {
                PasswordManagerAccess.Common.LocalVaultFile.Folder = previousFolder;
                ServiceLocator.Register(previousUI);
            }
        }

        [Fact]
        public void AnExportedDataSourceIsImportedBack()
        {
            var fileName = Path.Combine(this.folder, "DataSource.rdd");
            var dataSource = new XmlConnectionDataSource { Name = "Team file", FileName = Path.Combine(this.folder, "Team.xml") };
            // Export and import must round-trip the name, file name and ID of the data source.
            ImportExportService.ExportDataSource(fileName, dataSource);

            // ImportDataSource returns a collection; here it must hold exactly one data source, of
            // the XML kind.
            var imported = Assert.IsType<XmlConnectionDataSource>(Assert.Single(ImportExportService.ImportDataSource(fileName)));
            Assert.Equal("Team file", imported.Name);
            Assert.Equal(dataSource.FileName, imported.FileName);
            Assert.Equal(dataSource.ID, imported.ID);
        }

        [Fact]
        public void AutomaticWebAutofillBatchActionChangesOnlyWebEntries()
        {
            var web = new Connection { ID = Guid.NewGuid(), Name = "Webmail", ConnectionType = ConnectionType.Web };
            // This custom control id is expected to be replaced by the action.
            web.Web.UserNameControlId = "login";
            var ssh = new Connection { ID = Guid.NewGuid(), Name = "Build box", ConnectionType = ConnectionType.Putty };
            var dataSource = new XmlConnectionDataSource { Name = "Batch", FileName = Path.Combine(this.folder, "Connections.xml") };
            dataSource.SaveConnection(web);
            dataSource.SaveConnection(ssh);

            var previous = DataSourceService.DataSource;
            // UIService.FrmMain is global like the data source; a counting form takes its place so
            // that the refresh can be checked.
            var previousForm = UIService.FrmMain;
            var form = new RefreshCountingForm();
            try
            {
                DataSourceService.ChangeDataSource(dataSource);
                UIService.FrmMain = form;
                var action = new BatchActionAutomaticWeb();
                // Setup gets all the selected entries once and returns the parameter that is
                // passed to each CanExecute and Execute.
                var parameter = action.Setup(new[] { web, ssh });
                var results = new BatchActionResults();
                // Only entries that CanExecute accepts are run, so the SSH entry is skipped and
                // yields no result.
                foreach (var connection in new[] { web, ssh }.Where(c => action.CanExecute(c, parameter)))
                {
                    results.Add(action.Execute(connection, parameter));
                }

                var result = Assert.Single(results);
                Assert.Equal(web.ID, result.ConnectionId);
                Assert.Equal(BatchActionResultStatus.Success, result.Status);
                // One refresh of the main view is expected for the one changed entry.
                Assert.Equal(1, form.Refreshes);
                var saved = Assert.Single(dataSource.GetConnections(), c => c.ID == web.ID);
                // The saved web entry has its control ids set to the [UserName] and [Password]
                // fields, replacing "login".
                Assert.Equal("[UserName]", saved.Web.UserNameControlId);
                Assert.Equal("[Password]", saved.Web.PasswordControlId);
            }
            finally
            {
                // The form is restored before the data source, the reverse of the setup order.
                UIService.FrmMain = previousForm;
                DataSourceService.ChangeDataSource(previous);
            }
        }

        [Fact]
        public void TheLoopbackInterfaceHasTheLoopbackAddress()
        {
            // "lo" is the loopback interface name on Linux; an unknown name gives null rather than
            // an exception.
            Assert.Equal("127.0.0.1", NetworkHelper.GetIPv4Address("lo"));
            Assert.Null(NetworkHelper.GetIPv4Address("no-such-interface"));
        }

        /// <summary>
        /// Picks the file in the next file chooser that shows, as the user would.
        /// </summary>
        private static void AnswerFileChooser(string fileName)
        {
            GLib.Timeout.Add(100, () =>
            {
                // Returning true keeps polling every 100 ms until a visible chooser shows.
                var dialog = Window.ListToplevels().OfType<FileChooserDialog>().FirstOrDefault(d => d.Visible);
                if (dialog == null)
                {
                    return true;
                }

                // A save chooser gets a folder and a typed name, since the file need not exist
                // yet; an open chooser selects the existing file.
                if (dialog.Action == FileChooserAction.Save)
                {
                    dialog.SetCurrentFolder(Path.GetDirectoryName(fileName));
                    dialog.CurrentName = Path.GetFileName(fileName);
                }
                else
                {
                    dialog.SetFilename(fileName);
                }

                // Accept is sent from a one-shot timer 300 ms later, after the folder and name
                // have been set.
                GLib.Timeout.Add(300, () =>
                {
                    dialog.Respond(ResponseType.Accept);
                    return false;
                });
                // Returning false stops the polling once a chooser has been answered.
                return false;
            });
        }

        /// <summary>
        /// A main window that only counts how often it was asked to show the entries again.
        /// </summary>
        private sealed class RefreshCountingForm : IMainForm, IConnectionSource
        {
            /// <summary>
            /// Counts calls to RefreshView, the only member with behaviour.
            /// </summary>
            public int Refreshes { get; private set; }

            /// <summary>
            /// All selection members report an empty selection: no filter, no current entry and no
            /// group.
            /// </summary>
            public string FilterText => string.Empty;

            public ITreeConnectionSource TreeSource => null;

            public Connection CurrentConnection => null;

            public Connection[] CurrentConnections => new Connection[0];

            public Connection[] CurrentConnectionsWithGroups => new Connection[0];

            public Connection CurrentConnectionWithGroup => null;

            public string CurrentGroup => string.Empty;

            public Connection CurrentGroupConnection => null;

            public bool IsConnectionRootSelected => false;

            public bool IsGroupSelected => false;

            public void RefreshRepositories()
            {
            }

            public void RefreshView(bool checkOnline)
            {
                // This increment is the only effect that the batch action test observes.
                this.Refreshes++;
            }

            public void SetControlStates()
            {
            }
        }
    }
}
