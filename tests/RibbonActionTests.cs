/*
 * Starts the program on an empty data source, saves the given connections into it and refreshes
 * the connection service and the action manager. It then clicks ribbon buttons and checks the
 * clipboard or the saved file. The copy tests check that a linked credential entry supplies the
 * user name and password, and that the host copy leaves out the port. The password test checks the
 * denial message when reveal is turned off. The batch test reads the XML file back from disk, so
 * it proves the change was saved and not only made in memory.
 */
using System;
using System.Linq;
using Client.Menus;
using Client.Views.Controls;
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
    /// The ribbon's copies and its batch edit, from the program's start.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class RibbonActionTests
    {
        [Fact]
        public void TheCopiesPutWhatTheSelectedEntryUsesOnTheClipboard()
        {
            // A credential entry whose user name and password the VNC entry below takes through
            // CredentialConnectionID; the VNC entry has none of its own.
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credential, Name = "Administrator" };
            credential.HostUserName = "root";
            credential.HostPassword = "linked-secret";
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Lab desktop", CredentialConnectionID = credential.ID.ToString() };
            // Written through the type registry, so port 5901 is split from the host; the host
            // copy below expects only lab.example.test.
            ConnectionTypeManager.SetHostWithPort(entry, "lab.example.test:5901");
            WithProgram(new[] { credential, entry }, (main, menu, file) =>
            {
                ((ConnectionTreeView)main.TreeSource).SelectConnection(ConnectionService.FindConnection(entry.ID));
                EntryCredentialPageTests.Field<Button>(menu, "mnuClipboardUserNameAndPassword").Click();
                // Runs the GTK loop for half a second so the clipboard has been set before it is
                // read.
                TestSettings.RunLoop(TimeSpan.FromSeconds(0.5));
                // The user name and password come from the linked credential, joined by a tab.
                Assert.Equal("root\tlinked-secret", ClipboardService.GetText());

                EntryCredentialPageTests.Field<Button>(menu, "mnuClipboardHost").Click();
                TestSettings.RunLoop(TimeSpan.FromSeconds(0.5));
                Assert.Equal("lab.example.test", ClipboardService.GetText());
            });
        }

        [Fact]
        public void DisableRevealPasswordKeepsThePasswordOffTheClipboard()
        {
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Lab desktop" };
            entry.HostPassword = "hidden-secret";
            WithProgram(new[] { entry }, (main, menu, file) =>
            {
                // Set on the loaded data source after start, so the password button finds the
                // right to reveal withheld.
                DataSourceService.DataSource.DisableRevealPassword = true;
                // A known text, so the test can tell that the clipboard was left untouched.
                ClipboardManager.SetText("before");
                ((ConnectionTreeView)main.TreeSource).SelectConnection(ConnectionService.FindConnection(entry.ID));
                string message = null;
                // Records the text of the first visible message box and closes it; returning
                // dialog == null keeps polling until one appears.
                GLib.Timeout.Add(100, () =>
                {
                    var dialog = Window.ListToplevels().OfType<MessageDialog>().FirstOrDefault(w => w.Visible);
                    message = dialog?.Text;
                    dialog?.Respond(ResponseType.Ok);
                    return dialog == null;
                });
                EntryCredentialPageTests.Field<Button>(menu, "mnuClipboardPassword").Click();
                TestSettings.RunLoop(TimeSpan.FromSeconds(0.5));
                Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.YouDoNotHaveTheRightToViewThePassword, message);
                Assert.Equal("before", ClipboardService.GetText());
            });
        }

        [Fact]
        public void ABatchActionOfTheBatchEditMenuChangesAndSavesTheSelectedEntries()
        {
            var entries = Enumerable.Range(1, 3).Select(i => new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Web, Name = "Site " + i }).ToArray();
            WithProgram(entries, (main, menu, file) =>
            {
                ((ConnectionTreeView)main.TreeSource).SelectConnections(entries.Select(e => ConnectionService.FindConnection(e.ID)).ToArray());
                // Confirms the batch action's question with OK once it appears, and keeps polling
                // until then.
                GLib.Timeout.Add(100, () =>
                {
                    var dialog = Window.ListToplevels().OfType<MessageDialog>().FirstOrDefault(w => w.Visible);
                    dialog?.Respond(ResponseType.Ok);
                    return dialog == null;
                });
                // The batch-edit popover is a private field reached through the helper; the button
                // label picks the action.
                StartTests.FindAll<Button>(EntryCredentialPageTests.Field<Popover>(menu, "batchEditSubmenu")).Single(b => b.Label == "Automatic autofill web").Click();

                var saved = new XmlConnectionDataSource { FileName = file }.GetConnections();
                // Each of the three sites must carry the control id [UserName] in the file read
                // back from disk.
                Assert.All(entries, e => Assert.Equal("[UserName]", saved.Single(c => c.ID == e.ID).Web.UserNameControlId));
            });
        }

        [Fact]
        public void ShowingTheSelectedEntryOnTheDashboardLeavesItsPasswordVariableAllowed()
        {
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Lab desktop", AllowPasswordVariable = true };
            WithProgram(new[] { entry }, (main, menu, file) =>
            {
                ((ConnectionTreeView)main.TreeSource).SelectConnection(ConnectionService.FindConnection(entry.ID));
                TestSettings.RunLoop(TimeSpan.FromSeconds(0.5));
                // The entry is read again through the service after the dashboard has shown it,
                // and the flag must still be true.
                Assert.True(ConnectionService.FindConnection(entry.ID).AllowPasswordVariable);
            });
        }

        /// <summary>
        /// Runs the test in the program started on a data source that holds the entries, with
        /// its main window, ribbon and data source file.
        /// </summary>
        private static void WithProgram(Connection[] connections, Action<Client.Windows.MainWindow, MainMenu, string> test)
        {
            // Starts from an empty list, so each test builds its own set of entries through the
            // data source.
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                var main = (Client.Windows.MainWindow)Client.UIManager.FrmMain;
                Array.ForEach(connections, c => ConnectionService.DataSource.SaveConnection(c));
                // Both the service and the action manager are refreshed, so the tree and the
                // ribbon know the saved entries before the test selects them.
                ConnectionService.RefreshConnections();
                ActionManager.RefreshConnections();
                test(main, StartTests.FindAll<MainMenu>(main).Single(), ((XmlConnectionDataSource)ConnectionService.DataSource).FileName);
            });
        }
    }
}
