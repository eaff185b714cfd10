/*
 * Drives the running program through its main window, tree and managers to check three things:
 * deleting a child entry, resolving a LastPass credential from a local vault file, and the notice
 * shown after copying a data entry field. WithProgram starts the program with the given entries
 * and refreshes both connection lists. Meanwhile a GLib timer answers every visible message dialog
 * and records its text, so confirmations never block the GTK loop. Each test then checks those
 * texts and what the data source holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Views.Login;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using PasswordManagerAccess.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// From the program's start: a sub-entry deleted, a LastPass credential resolved at opening,
    /// and the notice of a data entry's copied value.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class NestedAndLastPassTests
    {
        [Fact]
        public void ADeletedSubEntryLeavesItsParentInTheDataSource()
        {
            // One VNC parent with one child in SubConnections, both with fixed IDs.
            WithProgram("<Connections><Connection><ID>66666666-6666-6666-6666-666666666666</ID><ConnectionType>VNC</ConnectionType><Name>Lab desktop</Name>"
                + "<SubConnections><Connection><ID>77777777-7777-7777-7777-777777777777</ID><ConnectionType>VNC</ConnectionType><Name>Child</Name></Connection></SubConnections></Connection></Connections>", (main, messages) =>
            {
                ((Client.Views.Controls.ConnectionTreeView)main.TreeSource).SelectConnection(ConnectionService.Connections.Single().Children.Single());

                // The command acts on the tree's selection, which is the child selected above. Its
                // confirmation is answered by WithProgram's timer.
                ActionStateManager.DeleteConnectionState.Command(main.TreeSource);

                // Exactly one dialog is expected, and it is the confirmation naming the child.
                Assert.Equal(new[] { string.Format(MsgResources.AreYouSureYouWantToDeleteX, "Child") }, messages);
                // The parent is read back from the data source, not from the loaded list, and it
                // must still be there with no children.
                Assert.Empty(ConnectionService.DataSource.GetConnections().Single(c => c.Name == "Lab desktop").Children);
            });
        }

        [Fact]
        public void ALastPassCredentialGivesTheSiteOfItsVaultOnceTheMasterPasswordIsRight()
        {
            // The credential entry keeps the password "wrong", and its LastPassID of 1001 picks
            // the vault item. The VNC entry points to it through CredentialConnectionID.
            WithProgram("<Connections><Connection><ID>88888888-8888-8888-8888-888888888888</ID><ConnectionType>Credential</ConnectionType><Name>LastPass</Name>"
                + "<Credentials><CredentialType>LastPass</CredentialType><LastPassAccountName>jane@example.com</LastPassAccountName><LastPassPassword>wrong</LastPassPassword><LastPassID>1001</LastPassID></Credentials></Connection>"
                + "<Connection><ConnectionType>VNC</ConnectionType><Name>Lab VNC</Name><CredentialConnectionID>88888888-8888-8888-8888-888888888888</CredentialConnectionID></Connection></Connections>", (main, messages) =>
            {
                var site = new LocalVaultItem { Id = "1001", Name = "Lab", Secret = new LocalVaultSecret { Username = "vncuser", Password = "site-secret" } };
                // The vault file is saved under the account's path with "master password", so the
                // stored "wrong" password cannot open it.
                LocalVaultFile.Save(LocalVaultFile.GetPath("lastpass", "jane@example.com"), "master password", new[] { new LocalVault { Id = "v1", Name = "Personal", Items = { site } } });
                var entry = ConnectionService.Connections.Single(c => c.Name == "Lab VNC");

                // With the wrong password, resolving gives an empty host password, and the single
                // error message is the LastPass one.
                Assert.Equal(string.Empty, ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External).HostPassword);
                Assert.Equal(new[] { MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid }, messages);

                var credential = ConnectionService.Connections.Single(c => c.Name == "LastPass");
                credential.Credentials.LastPassPassword = "master password";
                // Saving the edited credential entry makes the next Prepare use the corrected
                // password.
                ConnectionEditorManager.Save(credential, null);
                var prepared = ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External);
                // Both the user name and the password come from the vault item whose Id matches
                // LastPassID 1001.
                Assert.Equal(new[] { "vncuser", "site-secret" }, new[] { prepared.HostUserName, prepared.HostPassword });
            });
        }

        [Fact]
        public void ACancelledLastPassMasterPasswordStopsTheOpeningAndTheRightOneGivesTheSite()
        {
            // No password is stored here, and LastPassAlwaysPromptForPassword makes resolving ask
            // for one each time.
            WithProgram("<Connections><Connection><ID>88888888-8888-8888-8888-888888888888</ID><ConnectionType>Credential</ConnectionType><Name>LastPass</Name>"
                + "<Credentials><CredentialType>LastPass</CredentialType><LastPassAccountName>jane@example.com</LastPassAccountName><LastPassAlwaysPromptForPassword>true</LastPassAlwaysPromptForPassword><LastPassID>1001</LastPassID></Credentials></Connection>"
                + "<Connection><ConnectionType>VNC</ConnectionType><Name>Lab VNC</Name><CredentialConnectionID>88888888-8888-8888-8888-888888888888</CredentialConnectionID></Connection></Connections>", (main, messages) =>
            {
                var site = new LocalVaultItem { Id = "1001", Name = "Lab", Secret = new LocalVaultSecret { Username = "vncuser", Password = "site-secret" } };
                LocalVaultFile.Save(LocalVaultFile.GetPath("lastpass", "jane@example.com"), "master password", new[] { new LocalVault { Id = "v1", Name = "Personal", Items = { site } } });
                var entry = ConnectionService.Connections.Single(c => c.Name == "Lab VNC");

                // Cancelling the prompt ends the opening with UserCancelConnectionException
                // instead of giving empty credentials.
                LoginPromptTests.Answer<LoginPasswordView>(prompt => prompt.Respond(ResponseType.Cancel));
                Assert.Throws<UserCancelConnectionException>(() => ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External));

                // The prompt has exactly one text field. It is filled with the vault's password
                // and then OK is clicked.
                LoginPromptTests.Answer<LoginPasswordView>(prompt => { StartTests.FindAll<Entry>(prompt).Single().Text = "master password"; EntryWindowTests.ClickOk(prompt); });
                Assert.Equal("site-secret", ConnectionService.Prepare(entry, credentialResolveMode: CredentialResolveMode.External).HostPassword);
            });
        }

        [Fact]
        public void CopyingADataEntrysCustomValueShowsTheNotice()
        {
            WithProgram("<Connections />", (main, messages) =>
            {
                var entry = new Connection { ConnectionType = ConnectionType.DataEntry, Name = "Bank" };
                // Adding the BankInfo type gives the entry its bank fields.
                entry.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.BankInfo));
                entry.DataEntry.BankAccountNumber = "12-3456";
                // Index 0 is the first of the entry's custom copy actions. The assertion below
                // expects it to be the bank account number.
                ConnectionTypeManager.Find(entry).ExecuteCustomClipboard(entry, 0);

                // The notice is a toplevel window with the Notification type hint, and Single
                // requires exactly one visible one.
                var notice = Window.ListToplevels().Single(w => w.Visible && w.TypeHint == Gdk.WindowTypeHint.Notification);
                Assert.Contains(string.Format(MsgResources.CustomDataCopiedInTheClipboard, UIResources.butBankAccountNumber), StartTests.FindAll<Label>(notice).Select(l => l.Text));
                // Destroying the notice keeps it out of the window search in later tests.
                notice.Destroy();
            });
        }

        /// <summary>
        /// Starts the program on a settings folder whose data source holds the entries and runs
        /// the test with the texts of the message dialogs, each answered Yes (or OK).
        /// </summary>
        private static void WithProgram(string connectionsXml, Action<MainWindow, List<string>> test)
        {
            var messages = new List<string>();
            // The timer runs every 50 ms on the GTK main loop, and returning true keeps it running
            // until it is removed.
            var answering = GLib.Timeout.Add(50, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
                {
                    messages.Add(dialog.Text);
                    // Texts ending in a question mark get Yes, and any other text gets OK.
                    dialog.Respond(dialog.Text.EndsWith("?") ? ResponseType.Yes : ResponseType.Ok);
                    // Hiding the dialog stops the next tick from recording and answering it a
                    // second time.
                    dialog.Hide();
                }

                return true;
            });
            try
            {
                EntryWindowTests.WithProgram(connectionsXml, () =>
                {
                    // Both the service's list and the action manager are refreshed, so the loaded
                    // entries appear in the main window's tree.
                    ConnectionService.RefreshConnections();
                    ActionManager.RefreshConnections();
                    test((MainWindow)Client.UIManager.FrmMain, messages);
                });
            }
            finally
            {
                // Removed in finally, so the timer never answers dialogs of later tests.
                GLib.Source.Remove(answering);
            }
        }
    }
}
