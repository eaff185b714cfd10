/*
 * Drives the program's GTK windows for two checks. The first saves a tree selection through the
 * ribbon's play-list popover, then expects it as a menu button and in the play-list service. The
 * second expects the SSH sign-in prompt to return the typed answer. Each test answers its modal
 * dialog from a GLib timeout registered before the click or call that opens it, because that
 * dialog blocks the test thread until it gets a response.
 */
using System;
using System.Linq;
using System.Reflection;
using Client.Menus;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Rebex.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ribbon's play lists and the SSH sign-in prompt, from the program's start.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class PlayListAndPromptTests
    {
        /// <summary>
        /// Fixed IDs, so the saved play list can be matched against the two entries written into
        /// the data source XML below.
        /// </summary>
        private const string Web01 = "22222222-2222-2222-2222-222222222222";
        private const string Lab = "33333333-3333-3333-3333-333333333333";

        [Fact]
        public void TheSelectionSavedAsAPlayListIsOfferedByThePlayListMenu()
        {
            EntryWindowTests.WithProgram($@"<Connections>
  <Connection><ID>{Web01}</ID><ConnectionType>RDPConfigured</ConnectionType><Name>Web01</Name></Connection>
  <Connection><ID>{Lab}</ID><ConnectionType>VNC</ConnectionType><Name>Lab desktop</Name></Connection>
</Connections>", () =>
            {
                var main = (MainWindow)Client.UIManager.FrmMain;
                var tree = (TreeView)main.TreeSource;
                tree.ExpandAll();
                tree.Selection.SelectAll();
                // The popover is a private field of the one ribbon, read by reflection; renaming
                // that field breaks this line with a null reference.
                var popover = (Popover)typeof(MainMenu).GetField("playListSubmenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(StartTests.FindAll<MainMenu>(main).Single());
                // Polls every 100 ms. Returning true keeps the timeout alive until the name dialog
                // opened by the save button is visible. It then types the name, clicks OK and
                // returns false to stop.
                GLib.Timeout.Add(100, () =>
                {
                    var dialog = Window.ListToplevels().OfType<EnterNewNameDialog>().FirstOrDefault(w => w.Visible);
                    if (dialog == null)
                    {
                        return true;
                    }

                    StartTests.FindAll<Entry>(dialog).Single().Text = "Morning";
                    StartTests.FindAll<Button>(dialog).Single(b => b.Label == "OK").Click();
                    return false;
                });

                popover.Show();
                StartTests.FindAll<Button>(popover).Single(b => b.Label == "Save Selection as Play List").Click();
                // Hidden and shown again so the buttons are read as the popover presents them
                // after the save.
                popover.Hide();
                popover.Show();

                Assert.Contains(StartTests.FindAll<Button>(popover), b => b.Label == "Morning");
                // Single also proves the save made exactly one play list, holding both selected
                // entries.
                var saved = ServiceLocator.Get<IPlayListService>().GetPlayLists().Single();
                Assert.Contains(new Guid(Web01), saved.ConnectionIDs);
                Assert.Contains(new Guid(Lab), saved.ConnectionIDs);
            });
        }

        [Fact]
        public void TheSshSignInPromptSetsTheAnswersOfTheServersQuestions()
        {
            // This test does not start the program, so it sets up GTK and registers the UI service
            // that the prompt goes through.
            Application.Init();
            ServiceLocator.Register<IUIService>(new Client.Business.GtkUIService());
            var items = new SshAuthenticationRequestItemCollection { new SshAuthenticationRequestItem("Verification code:", true) };
            GLib.Timeout.Add(100, () =>
            {
                // The prompt is told apart from other windows by its title, which is the server
                // name passed to the call below.
                var dialog = Window.ListToplevels().OfType<Dialog>().FirstOrDefault(w => w.Visible && w.Title == "build01");
                if (dialog == null)
                {
                    return true;
                }

                StartTests.FindAll<Entry>(dialog).Single().Text = "424242";
                dialog.Respond(ResponseType.Ok);
                return false;
            });

            // Blocks until the timeout answers the dialog; after OK, Cancel stays false and the
            // typed code comes back as the item's response.
            var result = UIService.ShowPromptAuthenticationRequest("build01", "Enter the code sent to your phone.", items);

            Assert.False(result.Cancel);
            Assert.Equal("424242", result.Items.Single().Response);
        }
    }
}
