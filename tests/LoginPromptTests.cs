/*
 * Drives the sign-in and comment prompts of the core through the GTK user interface service,
 * answering each dialog as a user would. Answer schedules a GLib timer before the prompting call,
 * because that call blocks while its dialog runs. The timer polls the visible top-level windows
 * until one of the wanted type appears, then fills it and presses a button through Press. Each
 * test swaps in a GtkUIService and a fresh settings folder, and Dispose restores the earlier UI
 * service, resets the data source settings and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Client.Business;
using Client.Views.Login;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sign-in prompts that the core asks of the user interface, and the comment asked when
    /// an entry opens, each answered as a user would.
    /// </summary>
    public class LoginPromptTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the UI service is captured before
        /// GtkUIService replaces it.
        /// </summary>
        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();
        private readonly string settings = TestSettings.Create("<Connections />");

        public LoginPromptTests()
        {
            // GTK must be initialised before any window can be built or any of its timers can
            // fire.
            Application.Init();
            ServiceLocator.Register<IUIService>(new GtkUIService());
        }

        public void Dispose()
        {
            ServiceLocator.Register(this.previousUI);
            // A fresh DataSourceSettings drops the comment prompt flags that the comment test
            // sets.
            DataSourceService.DataSourceSettings = new DataSourceSettings();
            Directory.Delete(this.settings, true);
        }

        [Fact]
        public void TheServerLoginHandsBackTheUserAndPassword()
        {
            Answer<RDMSLoginView>(view =>
            {
                // The user name is passed in by the call, so the only masked entry (Visibility
                // false) is the password field.
                StartTests.FindAll<Entry>(view).Single(e => !e.Visibility).Text = "db-secret";
                Press(view, "Ok");
            });
            // The call returns once the dialog closes; the user name comes back unchanged and the
            // password comes back as a secure string.
            var result = UIService.ShowMySQLLogin("dbadmin", false, "rdm", false);
            Assert.False(result.Cancel);
            Assert.Equal("dbadmin", result.UserName);
            Assert.Equal("db-secret", result.Password.FromSecureString());
        }

        [Fact]
        public void AVaultPasswordIsAskedUnderItsName()
        {
            Answer<VaultLoginView>(view =>
            {
                StartTests.FindAll<Entry>(view).Single(e => !e.Visibility).Text = "bw-master";
                Press(view, "OK");
            });
            Assert.Equal("bw-master", UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge));
        }

        [Fact]
        public void OpeningAnEntryAsksTheCommentThatItsDataSourceWants()
        {
            // With both flags on, the comment window is shown and a comment is required before OK.
            DataSourceService.DataSourceSettings = new DataSourceSettings { PromptForOpenConnectionComment = true, OpenConnectionCommentRequired = true };
            var entry = new Connection { Name = "Lab", ConnectionType = ConnectionType.VNC };
            Answer<ConnectionLogOpenConnectionCommentWindow>(window => Press(window, "Cancel"));
            // Cancelling the comment stops the opening, so no result is returned.
            Assert.Null(ConnectionService.BeginOpenConnection(entry, OpenConnectionMode.Default));

            Answer<ConnectionLogOpenConnectionCommentWindow>(window =>
            {
                StartTests.FindAll<TextView>(window).Single().Buffer.Text = "Patching";
                Press(window, "OK");
            });
            Assert.Equal("Patching", ConnectionService.BeginOpenConnection(entry, OpenConnectionMode.Default).Comment);
            // An accepted comment is also put first in the most-recently-used list.
            Assert.Equal("Patching", OptionManager.OptionExtension.LastOpenPromptMru.First);

            // An optional comment typed then cleared still leaves OK enabled.
            DataSourceService.DataSourceSettings.OpenConnectionCommentRequired = false;
            Answer<ConnectionLogOpenConnectionCommentWindow>(window =>
            {
                var buffer = StartTests.FindAll<TextView>(window).Single().Buffer;
                buffer.Text = "Patching";
                buffer.Text = "";
                // OK is pressed only if it stays enabled; pressing Cancel would give a null result
                // and fail the empty-string check below.
                Press(window, StartTests.FindAll<Button>(window).Single(b => b.Label == "OK").Sensitive ? "OK" : "Cancel");
            });
            Assert.Equal("", ConnectionService.BeginOpenConnection(entry, OpenConnectionMode.Default)?.Comment);
        }

        [OnlineTests.OnlineServiceFact]
        public void DuoIsSetUpThenTakesThePasscode()
        {
            var dataSource = new XmlConnectionDataSource();
            Answer<DuoFactorWindow>(window =>
            {
                foreach (var (field, text) in new[] { ("txtIntegrationKey", "DIUY4K9GFCOW3CNT0MS3"), ("txtSecretKey", "duo-secret-key"), ("txtApiHostname", "api-standin.duosecurity.test"), ("txtDuoUsername", "demo@example.test") })
                {
                    ((Entry)typeof(DuoFactorWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).Text = text;
                }

                Press(window, "Validate");
            });
            Answer<Dialog>(dialog =>
            {
                StartTests.FindAll<Entry>(dialog).Single().Text = "123456";
                dialog.Respond(ResponseType.Ok);
            }, dialog => dialog.Title == UIResources.lblTwoFactorAuthentication);

            Assert.True(TwoFactorService.ValidateDataSourceMode(new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Duo }, dataSource));
            // Validation keeps the user name typed in the setup window on the data source.
            Assert.Equal("demo@example.test", dataSource.DuoUsername);
        }

        /// <summary>
        /// Acts on the window of that kind once it shows.
        /// </summary>
        internal static void Answer<T>(Action<T> act, Func<T, bool> match = null) where T : Window
        {
            // Returning true keeps the 100 ms timer running; it stops on the first tick that finds
            // a matching window, so each window is answered once.
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<T>().FirstOrDefault(w => w.Visible && (match == null || match(w)));
                if (window != null)
                {
                    act(window);
                }

                return window == null;
            });
        }

        internal static void Press(Widget dialog, string label)
        {
            // Single throws when no button, or more than one, carries the label, so labels must
            // match exactly: "Ok" and "OK" differ.
            StartTests.FindAll<Button>(dialog).Single(b => b.Label == label).Click();
        }
    }
}
