/*
 * Sets up and uses the online data source inside a running program. WithProgram starts the program
 * with no entries and, while the job runs, has SignInViewTests answer each sign-in page for as
 * long as the running flag is true. The finally block clears the flag so that the answering stops
 * once the job ends. One test goes through the data source view and picks the first vault from the
 * list window on a timer. The other saves and deletes an entry through the services.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Client.Views.DataSources;
using Client.Views.Login;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The online data source as the data sources window sets it up and the main window uses it,
    /// against the stand-in online service (stubs/webservices).
    /// </summary>
    public class OnlineDataSourceViewTests
    {
        private const string Account = "demo@example.test";
        private static readonly string Url = ConfigurationManager.AppSettings["RDMOUrl"];

        private static void WithProgram(System.Action job)
        {
            // The sign-in helper reads this flag each time it looks for a page, and false makes it
            // stop.
            var running = true;
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                SignInViewTests.SignInWhenShown<LucidAuthenticationView>(() => running);
                try
                {
                    job();
                }
                finally
                {
                    running = false;
                }
            });
        }

        [Fact]
        public void OnlineDataSourceIsSetUpWithAVaultPickedAfterSigningIn()
        {
            WithProgram(() =>
            {
                // Creates the data source from the only online type that the view supports.
                var dataSource = (RDMOConnectionDataSource)DataSourceTypeManager.CreateDataSource(BaseDataSourceView.SupportedDataSourceTypes.OfType<RDMOConnectionDataSource>().Single());
                var view = BaseDataSourceView.Create(dataSource, false);
                EntryCredentialPageTests.Field<Entry>(view, "txtUsername").Text = Account;
                // The timer is started before the handler is invoked, because the handler shows
                // the list window and waits on it. The timer retries every 300 ms until the list
                // is visible, then picks a row, closes the list and stops by returning false.
                GLib.Timeout.Add(300, () =>
                {
                    var list = Window.ListToplevels().OfType<SelectFromListWindow>().FirstOrDefault(w => w.Visible);
                    if (list == null)
                    {
                        return true;
                    }

                    var tree = StartTests.FindAll<TreeView>(list).Single();
                    // Path "0" is the first row, so the first vault is chosen.
                    tree.Selection.SelectPath(new TreePath("0"));
                    list.Respond(ResponseType.Ok);
                    return false;
                });
                // The view's private handler is invoked through reflection with a null sender, as
                // the button would invoke it.
                view.GetType().GetMethod("OnDatabaseSelect", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { null, EventArgs.Empty });

                Assert.True(view.Save());
                Assert.Equal(Account, dataSource.UserName);
                Assert.False(string.IsNullOrEmpty(dataSource.DataSourceID));
                // The saved data source points at the configured service URL.
                Assert.Equal(Url, dataSource.Server);
            });
        }

        [Fact]
        public void EntriesAreListedSavedAndDeletedInTheOnlineDataSource()
        {
            WithProgram(() =>
            {
                // Takes the first vault that the account lists.
                var vault = new RDMOConnectionDataSource { UserName = Account }.GetDataSources(Url, Account).First();
                var dataSource = new RDMOConnectionDataSource { Name = "Online", UserName = Account, DataSourceID = vault.DataSourceID };
                DataSourceService.AddDataSource(dataSource);
                Assert.True(DataSourceService.ChangeDataSource(dataSource));

                var entry = new Connection { ID = Guid.NewGuid(), Name = "Online router", ConnectionType = ConnectionType.SSH };
                Assert.True(ConnectionService.SaveConnection(dataSource, entry));
                Assert.Contains(ConnectionService.Connections, c => c.ID == entry.ID);

                Assert.True(ConnectionService.DataSource.DeleteConnection(entry));
                // The delete went through the data source directly, so the service's list is
                // refreshed before it is checked.
                ConnectionService.RefreshConnections();
                Assert.DoesNotContain(ConnectionService.Connections, c => c.ID == entry.ID);
            });
        }
    }
}
