/*
 * Tests drive the entry settings windows inside a started program and check what ends up in the
 * data source. WithProgram seeds a settings folder with the given XML, shows the main window
 * started past registration and runs the test. Afterwards it destroys leftover settings windows,
 * the dashboard and the main window. Some calls open a window and wait on it; for those, a GLib
 * timeout is registered beforehand that polls every 100 ms for the visible window, acts on it and
 * returns false to stop. Find and ClickOk are shared with the other test classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Client.Views.Connections.ConnectionSettings;
using Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The entry settings windows, from the program's start: what they save lands in the data
    /// source.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class EntryWindowTests
    {
        [Fact]
        public void ANewSessionSavedByItsSettingsWindowIsKeptWithItsHost()
        {
            WithProgram("<Connections />", () =>
            {
                var descriptor = ConnectionTypeManager.Descriptors.OfType<NativeSshShellConnectionTypeDescriptor>().Single();
                var connection = ConnectionEditorManager.CreateConnection(descriptor, string.Empty);
                var window = ConnectionEditorManager.GetEditor(connection, descriptor, true);
                EntryCredentialPageTests.SetFields(Find<ConnectionGeneralSettingsView>(window), "txtName", "Build shell");
                EntryCredentialPageTests.SetFields(Find<SshShellConnectionSettingsGeneralView>(window), "txtHost", "10.0.0.5");

                Assert.Equal(ResponseType.Accept, ClickOk(window));
                // Accept only means the window passed its checks. Save is what writes the entry,
                // and the entry is then read from the data source itself.
                Assert.True(ConnectionEditorManager.Save(connection, null));

                var saved = ConnectionService.DataSource.GetConnections().Single();
                Assert.Equal("Build shell", saved.Name);
                Assert.Equal("10.0.0.5", saved.Host);
            });
        }

        [Fact]
        public void AnEmptyNameIsRefusedWithTheSessionNameMessage()
        {
            WithProgram("<Connections />", () =>
            {
                var descriptor = ConnectionTypeManager.Descriptors.OfType<NativeSshShellConnectionTypeDescriptor>().Single();
                var window = ConnectionEditorManager.GetEditor(ConnectionEditorManager.CreateConnection(descriptor, string.Empty), descriptor, true);
                string message = null;
                // The empty name makes the window show a message dialog while ClickOk is still
                // running. The timeout answers it so the click can return, and keeps returning
                // true until the dialog is visible.
                GLib.Timeout.Add(100, () =>
                {
                    var dialog = Window.ListToplevels().OfType<MessageDialog>().FirstOrDefault(d => d.Visible);
                    if (dialog == null)
                    {
                        return true;
                    }

                    message = dialog.Text;
                    dialog.Respond(ResponseType.Ok);
                    return false;
                });

                // None means OK was clicked but no response was sent, so the window stayed open
                // and nothing was stored.
                Assert.Equal(ResponseType.None, ClickOk(window));
                Assert.Equal(MsgResources.SessionNameIsRequired, message);
                Assert.Empty(ConnectionService.DataSource.GetConnections());
            });
        }

        [Fact]
        public void AnEntryAddedAsAChildIsKeptInsideItsParent()
        {
            WithProgram("<Connections><Connection><ID>44444444-4444-4444-4444-444444444444</ID><ConnectionType>VNC</ConnectionType><Name>Lab desktop</Name></Connection></Connections>", () =>
            {
                ConnectionService.RefreshConnections();
                var parent = ConnectionService.Connections.Single(c => c.Name == "Lab desktop");
                var descriptor = ConnectionTypeManager.Descriptors.OfType<NativeSshShellConnectionTypeDescriptor>().Single();
                // AddNew opens the settings window itself, so the name is typed from the timeout
                // once that window is visible.
                GLib.Timeout.Add(100, () =>
                {
                    var window = Window.ListToplevels().OfType<ConnectionSettingsWindow>().FirstOrDefault(w => w.Visible);
                    if (window == null)
                    {
                        return true;
                    }

                    EntryCredentialPageTests.SetFields(Find<ConnectionGeneralSettingsView>(window), "txtName", "Child shell");
                    ClickOk(window);
                    return false;
                });

                Assert.NotNull(ConnectionEditorManager.AddNew(descriptor, string.Empty, parent));

                ConnectionService.RefreshConnections();
                // The reload builds new objects, so the child's Parent must be the reloaded
                // parent, not the instance found before the add.
                var reloaded = ConnectionService.Connections.Single(c => c.Name == "Lab desktop");
                var child = reloaded.Children.Single();
                Assert.Equal("Child shell", child.Name);
                Assert.Same(reloaded, child.Parent);
            });
        }

        [Fact]
        public void ANewFolderIsATreeFolderOfItsKindAndARenameKeepsItOneEntry()
        {
            WithProgram("<Connections />", () =>
            {
                var descriptor = GroupConnectionTypeManager.Descriptors.OfType<GroupDatabaseConnectionTypeDescriptor>().Single();
                var folder = ConnectionEditorManager.CreateConnection(descriptor, string.Empty);
                // The folder's name and group are both set to its path, and the rename must change
                // both.
                folder.Name = folder.Group = "DB servers";
                Assert.True(ConnectionEditorManager.Save(folder, null));

                ActionManager.RenameGroup("DB servers", "DB hosts", Guid.Empty);

                var saved = ConnectionService.DataSource.GetConnections().Single();
                // Exactly one entry remains, so the rename changed the folder and did not add
                // another. It is still a Container, and the manager still maps it to the database
                // folder descriptor.
                Assert.Equal(new object[] { ConnectionType.Container, "DB hosts", "DB hosts" }, new object[] { saved.ConnectionType, saved.Name, saved.Group });
                Assert.Same(descriptor, GroupConnectionTypeManager.Find(saved));
            });
        }

        [Fact]
        public void AnEntryWhoseCredentialIsPickedAtOpeningTakesTheOnePickedInTheEntryPicker()
        {
            WithProgram("<Connections><Connection><ID>55555555-5555-5555-5555-555555555555</ID><ConnectionType>Credential</ConnectionType><Name>Lab cred</Name>"
                + "<Credentials><UserName>vncuser</UserName><Password>picked-secret</Password></Credentials></Connection>"
                + "<Connection><ConnectionType>VNC</ConnectionType><Name>Lab VNC</Name><CredentialConnectionID>00000000-0000-0000-0000-000000000000</CredentialConnectionID></Connection></Connections>", () =>
            {
                ConnectionService.RefreshConnections();
                GLib.Timeout.Add(100, () =>
                {
                    // Prepare opens the entry picker and waits; once it is visible, the credential
                    // is selected in its private tree and OK is clicked.
                    var picker = Window.ListToplevels().OfType<SelectEntryWindow>().FirstOrDefault(w => w.Visible);
                    if (picker == null)
                    {
                        return true;
                    }

                    var tree = (Client.Views.Controls.ConnectionTreeView)picker.GetType().GetField("treeView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(picker);
                    tree.SelectConnection(ConnectionService.Connections.Single(c => c.Name == "Lab cred"));
                    ClickOk(picker);
                    return false;
                });

                var prepared = ConnectionService.Prepare(ConnectionService.Connections.Single(c => c.Name == "Lab VNC"), credentialResolveMode: CredentialResolveMode.External);

                // The prepared entry carries the user and password of the credential chosen in the
                // picker.
                Assert.Equal(new[] { "vncuser", "picked-secret" }, new[] { prepared.HostUserName, prepared.HostPassword });
            });
        }

        /// <summary>
        /// Starts the program on a settings folder whose data source holds the entries, runs the
        /// test, then closes the windows (the main window's dashboard first, so a later start
        /// makes its own) and removes the folder.
        /// </summary>
        internal static void WithProgram(string connectionsXml, System.Action test)
        {
            // Create returns the settings folder's path, which is deleted at the end.
            var settings = TestSettings.Create(connectionsXml);
            var main = TestSettings.StartBehindRegistration();
            try
            {
                main.Show();
                test();
            }
            finally
            {
                // Settings windows left open by a failed test are destroyed, so later lookups for
                // visible windows cannot find them.
                foreach (var window in Window.ListToplevels().OfType<BaseConnectionSettingsWindow>())
                {
                    window.Destroy();
                }

                EmbeddedViewManager.CloseDashboard();
                main.Destroy();
                Directory.Delete(settings, true);
            }
        }

        internal static T Find<T>(Widget widget) where T : Widget
        {
            // Single needs exactly one widget of that type inside; none or several throws.
            return StartTests.FindAll<T>(widget).Single();
        }

        /// <summary>
        /// Clicks the window's OK button; the response it sent (None when it stayed open).
        /// </summary>
        internal static ResponseType ClickOk(Dialog window)
        {
            var response = ResponseType.None;
            // The handler is attached before the click, so a response sent during Click is
            // captured. Each call leaves one more handler attached to the window.
            window.Response += (sender, args) => response = args.ResponseId;
            // The OK button is found by its exact label, and there must be exactly one.
            StartTests.FindAll<Button>(window).Single(b => b.Label == "OK").Click();
            return response;
        }
    }
}
