using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Client.Views.Connections.ConnectionSettings;
using Client.Views.Connections.CredentialSettings;
using Client.Views.Connections.GroupSettings;
using Client.Views.Controls.Sessions;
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
    /// The RDP and VNC pages and the credentials of the General pages, from the program's start:
    /// what the windows save is what the entry is opened with.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class EntryCredentialPageTests
    {
        private const string LinkedCredentialXml = "<Connection><ID>66666666-6666-6666-6666-666666666666</ID><ConnectionType>Credential</ConnectionType><Name>Cred-Admin</Name>"
            + "<Credentials><UserName>admin</UserName><Password>linked-secret</Password></Credentials></Connection>";

        [Fact]
        public void RdpAndVncEntriesKeepTheHostAndUserOfTheirPageAndAnEmptyHostIsRefused()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                string message = null;
                var vnc = Edit<VNCConnectionTypeDescriptor>("Lab VNC", window =>
                {
                    LoginPromptTests.Answer<MessageDialog>(dialog => { message = dialog.Text; dialog.Respond(ResponseType.Ok); });
                    Assert.Equal(ResponseType.None, EntryWindowTests.ClickOk(window));
                    SetFields(EntryWindowTests.Find<VNCConnectionSettingsView>(window), "txtHost", "127.0.0.1", "txtVncPassword", "vnc-secret", "txtUsername", "vncuser");
                    Field<SpinButton>(EntryWindowTests.Find<VNCConnectionSettingsView>(window), "spinPort").Value = 5901;
                });
                var rdp = Edit<RDPConnectionTypeDescriptor>("Lab RDP", window =>
                    SetFields(EntryWindowTests.Find<RDPConnectionSettingsView>(window), "txtHost", "127.0.0.1", "txtUsername", "rdpuser", "txtDomain", "LAB", "txtPassword", "rdp-secret"));

                Assert.Equal(MsgResources.TheHostIsRequired, message);
                ConnectionService.RefreshConnections();
                var savedVnc = ConnectionService.FindConnection(vnc.ID);
                var savedRdp = ConnectionService.FindConnection(rdp.ID);
                Assert.Equal(new object[] { "127.0.0.1", 5901, "vnc-secret", "vncuser" }, new object[] { savedVnc.VNC.Host, savedVnc.VNC.Port, savedVnc.VNC.Password, savedVnc.VNC.MsUser });
                Assert.Equal(new object[] { "127.0.0.1", "rdpuser", "LAB", "rdp-secret" }, new object[] { savedRdp.Host, savedRdp.RDP.UserName, savedRdp.RDP.Domain, savedRdp.RDP.Password });
            });
        }

        [Fact]
        public void AFolderKeepsTheCredentialsWrittenByItsEmbeddedEditor()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                var descriptor = GroupConnectionTypeManager.Descriptors.OfType<GroupFolderConnectionTypeDescriptor>().Single();
                var folder = ConnectionEditorManager.CreateConnection(descriptor, string.Empty);
                var window = ConnectionEditorManager.GetEditor(folder, descriptor, true);
                var general = EntryWindowTests.Find<GroupGeneralSettingsView>(window);
                SetFields(general, "txtName", "Servers");
                Choose(general, CredentialSourceMode.SessionCredentials);
                LoginPromptTests.Answer<TypeDescriptorSelectionWindow>(picker => EntryWindowTests.ClickOk(picker));
                LoginPromptTests.Answer<BaseConnectionSettingsWindow>(editor =>
                {
                    SetFields(EntryWindowTests.Find<UsernamePasswordCredentialSettingsView>(editor), "txtUserName", "folder-admin", "txtDomain", "LAB", "txtPassword", "folder-secret");
                    EntryWindowTests.ClickOk(editor);
                });
                Field<Button>(general, "butCredentialSettings").Click();

                Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(window));
                Assert.True(ConnectionEditorManager.Save(folder, null));

                var saved = ConnectionService.DataSource.GetConnections().Single();
                Assert.Equal(new[] { "folder-admin", "LAB", "folder-secret" }, new[] { saved.HostUserName, saved.HostDomain, saved.HostPassword });
            });
        }

        [Fact]
        public void AnRdpEntryToldToPromptOnConnectionShowsTheRdpCredentialsPrompt()
        {
            EntryWindowTests.WithProgram("<Connections><Connection><ID>77777777-7777-7777-7777-777777777777</ID><ConnectionType>RDPConfigured</ConnectionType><Name>Lab RDP</Name><Url>127.0.0.1</Url></Connection></Connections>", () =>
            {
                var entry = EditGeneral("Lab RDP", CredentialSourceMode.PasswordManagement);
                var prompted = false;
                LoginPromptTests.Answer<RDPCredentialsPromptWindow>(prompt => { prompted = true; prompt.OnCancel(null, EventArgs.Empty); });

                var control = new RDPControl();
                control.Setup(ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External), OpenConnectionMode.Embedded);

                Assert.Equal(-1, control.Connect());
                Assert.True(prompted);
            });
        }

        [Fact]
        public void ALinkedCredentialChosenOnTheGeneralPageOpensWithNoPicker()
        {
            EntryWindowTests.WithProgram("<Connections>" + LinkedCredentialXml + "<Connection><ID>88888888-8888-8888-8888-888888888888</ID><ConnectionType>VNC</ConnectionType><Name>Lab VNC</Name><VNC><Host>127.0.0.1</Host></VNC></Connection></Connections>", () =>
            {
                var entry = EditGeneral("Lab VNC", CredentialSourceMode.SessionEntry);
                var picked = false;
                LoginPromptTests.Answer<SelectEntryWindow>(picker => { picked = true; picker.Respond(ResponseType.Cancel); });

                var prepared = ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External);

                Assert.False(picked);
                Assert.Equal(new[] { "admin", "linked-secret" }, new[] { prepared.HostUserName, prepared.HostPassword });
            });
        }

        [Fact]
        public void AnEntryEditedAfterItsLinkedCredentialWasRenamedKeepsThatCredential()
        {
            EntryWindowTests.WithProgram("<Connections><Connection><ID>99999999-9999-9999-9999-999999999999</ID><ConnectionType>Credential</ConnectionType><Name>A-Other</Name><Credentials><UserName>other</UserName></Credentials></Connection>" + LinkedCredentialXml
                + "<Connection><ID>88888888-8888-8888-8888-888888888888</ID><ConnectionType>VNC</ConnectionType><Name>Lab VNC</Name><VNC><Host>127.0.0.1</Host></VNC><CredentialConnectionID>66666666-6666-6666-6666-666666666666</CredentialConnectionID><CredentialConnectionSavedPath>Cred-Link</CredentialConnectionSavedPath></Connection></Connections>", () =>
            {
                var entry = EditGeneral("Lab VNC", CredentialSourceMode.SessionEntry);

                Assert.Equal("admin", ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External).HostUserName);
            });
        }

        [Fact]
        public void AVersion9SolroTiarkCredentialIsSavedWithTheUrlOfItsPage()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                var descriptor = CredentialTypeManager.Descriptors.OfType<SolroTiarkCredentialResolverConnectionTypeDescriptor>().Single();
                var credential = ConnectionEditorManager.CreateConnection(descriptor, string.Empty);
                credential.Name = "Vault";
                credential.Credentials.SolroTiarkApiVersion = SolroTiarkApiVersion.v9;
                var window = ConnectionEditorManager.GetEditor(credential, descriptor, true);
                SetFields(EntryWindowTests.Find<SolroTiarkCredentialSettingsView>(window), "txtWebServiceURL", "https://vault.example.test");

                Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(window));
                Assert.Equal("https://vault.example.test", credential.Credentials.SolroTiarkUrl);
            });
        }

        [Fact]
        public void ASubEntryAndANestedFolderEditedAgainKeepTheirFolderAndTheCredentialsOfTheirParent()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                const string ParentCredentials = "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
                var parent = new Connection { ID = Guid.NewGuid(), Name = "Lab RDP", ConnectionType = ConnectionType.RDPConfigured, Url = "127.0.0.1" };
                var child = new Connection { ID = Guid.NewGuid(), Name = "Lab RDP console", ConnectionType = ConnectionType.RDPConfigured, Url = "127.0.0.1", Parent = parent, CredentialConnectionID = ParentCredentials };
                var descriptor = GroupConnectionTypeManager.Descriptors.OfType<GroupFolderConnectionTypeDescriptor>().Single();
                var folder = ConnectionEditorManager.CreateConnection(descriptor, "Projects\\Projects");
                folder.Name = "Projects";
                folder.Parent = parent;
                folder.CredentialConnectionID = ParentCredentials;

                Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(ConnectionEditorManager.GetEditor(child, ConnectionTypeManager.Find(child), false)));
                Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(ConnectionEditorManager.GetEditor(folder, descriptor, false)));

                Assert.Equal(new[] { ParentCredentials, ParentCredentials, "Projects\\Projects" }, new[] { child.CredentialConnectionID, folder.CredentialConnectionID, folder.Group });
            });
        }

        [MySQLTests.MySQLFact]
        public void AnEntryAndAFolderInMyVaultKeepThePrivateCredentialChosenOnTheirGeneralPage()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                Assert.True(DataSourceService.ChangeDataSource(MySQLTests.Create(Environment.GetEnvironmentVariable("RDM_MYSQL_USER"), Environment.GetEnvironmentVariable("RDM_MYSQL_PASSWORD"))));
                UIService.ViewMode = ViewMode.Personal;
                var credential = new Connection { ID = Guid.NewGuid(), Name = "Mine " + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionType.Credential };
                try
                {
                    Assert.True(ConnectionEditorManager.Save(credential, null));
                    const string PersonalCredentials = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    var entry = new Connection { ID = Guid.NewGuid(), Name = "Lab RDP", ConnectionType = ConnectionType.RDPConfigured, Url = "127.0.0.1", CredentialConnectionID = PersonalCredentials, CredentialConnectionSavedPath = credential.NameFull };
                    var descriptor = GroupConnectionTypeManager.Descriptors.OfType<GroupFolderConnectionTypeDescriptor>().Single();
                    var folder = ConnectionEditorManager.CreateConnection(descriptor, "Servers");
                    folder.Name = "Servers";
                    folder.CredentialConnectionID = PersonalCredentials;
                    folder.CredentialConnectionSavedPath = credential.NameFull;

                    Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(ConnectionEditorManager.GetEditor(entry, ConnectionTypeManager.Find(entry), false)));
                    Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(ConnectionEditorManager.GetEditor(folder, descriptor, false)));

                    Assert.Equal(new[] { credential.ID.ToString(), credential.ID.ToString() }, new[] { entry.PersonalConnectionID, folder.PersonalConnectionID });
                }
                finally
                {
                    DataSourceService.PrivateDataSource.DeleteConnection(credential);
                    UIService.ViewMode = ViewMode.Vault;
                }
            });
        }

        [SessionTests.VncServerFact]
        public void AnArdEntryIsMadeOnTheVncPageAndOpensInATab()
        {
            using (var server = new SessionTests.VncServer("ard-secret"))
            {
                EntryWindowTests.WithProgram("<Connections />", () =>
                {
                    var ard = Edit<AppleRemoteDesktopConnectionTypeDescriptor>("Lab Mac", window =>
                    {
                        SetFields(EntryWindowTests.Find<VNCConnectionSettingsView>(window), "txtHost", "127.0.0.1", "txtVncPassword", "ard-secret");
                        Field<SpinButton>(EntryWindowTests.Find<VNCConnectionSettingsView>(window), "spinPort").Value = server.Configuration("ard-secret").Port;
                    });

                    ConnectionService.RefreshConnections();
                    var saved = ConnectionService.FindConnection(ard.ID);
                    Assert.Equal(new object[] { ConnectionType.AppleRemoteDesktop, "127.0.0.1", "ard-secret" }, new object[] { saved.ConnectionType, saved.VNC.Host, saved.VNC.Password });
                    ActionManager.OpenConnection(saved, OpenConnectionMode.Default);
                    var view = EmbeddedViewManager.SessionViews.Single();
                    Assert.True(SessionOpeningTests.WaitFor(() => view.IsConnected), "the tab did not connect");
                    view.Close();
                });
            }
        }

        /// <summary>
        /// A new entry of the type, named and then set up in its settings window, saved.
        /// </summary>
        internal static Connection Edit<T>(string name, Action<ConnectionSettingsWindow> fill) where T : IConnectionTypeDescriptor
        {
            var descriptor = ConnectionTypeManager.Descriptors.OfType<T>().Single(d => d.GetType() == typeof(T));
            var connection = ConnectionEditorManager.CreateConnection(descriptor, string.Empty);
            var window = (ConnectionSettingsWindow)ConnectionEditorManager.GetEditor(connection, descriptor, true);
            SetFields(EntryWindowTests.Find<ConnectionGeneralSettingsView>(window), "txtName", name);
            fill(window);
            Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(window));
            Assert.True(ConnectionEditorManager.Save(connection, null));
            return connection;
        }

        /// <summary>
        /// The stored entry, its General page's credentials set to the mode and saved.
        /// </summary>
        private static Connection EditGeneral(string name, CredentialSourceMode mode)
        {
            ConnectionService.RefreshConnections();
            var entry = ConnectionService.Connections.Single(c => c.Name == name);
            var window = ConnectionEditorManager.GetEditor(entry, ConnectionTypeManager.Find(entry), false);
            Choose(EntryWindowTests.Find<ConnectionGeneralSettingsView>(window), mode);
            Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(window));
            Assert.True(ConnectionEditorManager.Save(entry, null));
            ConnectionService.RefreshConnections();
            return ConnectionService.Connections.Single(c => c.Name == name);
        }

        private static void Choose(Widget general, CredentialSourceMode mode)
        {
            var combo = Field<ComboBox>(general, "cbCredentialSource");
            combo.Model.Foreach((model, path, iter) =>
            {
                var found = Convert.ToInt32(model.GetValue(iter, 1)) == (int)mode;
                if (found)
                {
                    combo.SetActiveIter(iter);
                }

                return found;
            });
        }

        internal static T Field<T>(object view, string field)
        {
            return (T)view.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
        }

        internal static void SetFields(Widget view, params string[] fieldsAndTexts)
        {
            for (var i = 0; i < fieldsAndTexts.Length; i += 2)
            {
                Field<Entry>(view, fieldsAndTexts[i]).Text = fieldsAndTexts[i + 1];
            }
        }
    }
}
