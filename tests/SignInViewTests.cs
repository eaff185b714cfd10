/*
 * Tests that the web sign-in views finish a sign-in: a GLib timer polls for the open dialog of a
 * given type and fills its page with a wrong password, then the right one. Each test checks what
 * comes back: account credentials, a Dropbox token, or the code from a redirect.
 */
using System;
using System.Configuration;
using System.Linq;
using Client.Business.Connectors;
using Client.Controls;
using Client.Views.Login;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web sign-in views against the stand-in sign-in page (stubs/webservices): the user first
    /// types a wrong password, which the page refuses, then the right one; the view hands back
    /// what the redirect carries.
    /// </summary>
    public class SignInViewTests
    {
        private const string Account = "demo@example.test";

        /// <summary>
        /// Fills the sign-in page in the web view of the open T dialog: a wrong password first,
        /// the right one once the page says it was refused; while running holds, when given, else
        /// until the dialog has closed.
        /// </summary>
        internal static void SignInWhenShown<T>(Func<bool> running = null) where T : Window
        {
            // Set once the dialog has been seen, so that with no running predicate, polling goes
            // on until the dialog first appears and stops after it has closed.
            var seen = false;
            GLib.Timeout.Add(300, () =>
            {
                var dialog = Window.ListToplevels().OfType<T>().FirstOrDefault(w => w.Visible);
                if (dialog == null)
                {
                    // Returning false removes the timeout. With running null, this keeps polling
                    // before the dialog shows (seen false) and stops once it is gone (seen true).
                    return running?.Invoke() ?? !seen;
                }

                seen = true;
                // The script runs on every tick, and window.tried makes it submit each loaded page
                // only once. On the first page it types 'wrong-password'. After the refusal the
                // reloaded page contains 'Invalid', so it types 'demo-password'.
                StartTests.FindAll<WebView>(dialog).Single().EvaluateJavaScript(
                    "(function(){var u=document.getElementById('username');if(!u||window.tried)return;window.tried=1;" +
                    $"u.value='{Account}';document.getElementById('password').value=" +
                    "document.body.innerText.indexOf('Invalid')<0?'wrong-password':'demo-password';document.forms[0].submit();})()");
                // While the dialog stays visible and no predicate is given, the timer keeps
                // firing.
                return running?.Invoke() ?? true;
            });
        }

        [Fact]
        public void OnlineAccountSignsInThroughTheSignInWindow()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                // The timer is added before the sign-in call, so it is already polling when the
                // window opens.
                SignInWhenShown<LucidAuthenticationView>();
                var credentials = new WebAuthentication(CloudManager.CreateAuthenticationContext()).Authenticate(Account);
                Assert.Equal(Account, credentials.Email);
                Assert.False(string.IsNullOrEmpty(credentials.RefreshToken));
            });
        }

        [Fact]
        public void OpeningADropboxEntrySignsItsAccountIn()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                var entry = new Connection { Name = "Files", ConnectionType = ConnectionType.DropBox };
                var connector = (DropBoxConnector)ConnectionTypeManager.ConnectorFactory.ConnectorForConnectionTypeDescriptor(ConnectionTypeManager.GetDescriptor(entry), true);
                SignInWhenShown<DropboxValidationView>();
                Assert.NotNull(connector.Connect(entry));
                Assert.False(string.IsNullOrEmpty(connector.Token));
            });
        }

        [Fact]
        public void AzureSignInHandsBackTheCodeOfTheRedirect()
        {
            Application.Init();
            const string redirect = "https://localhost/azure";
            string code = null;
            var closed = false;
            var view = new AzureAuthenticationView();
            view.OnNavigating += (sender, uri, html) =>
            {
                if (uri.ToString().StartsWith(redirect))
                {
                    // For a query of "?state=x&code=abc", this trims the "?", splits the pairs,
                    // takes "code=abc" and cuts its first 5 characters to get "abc". First throws
                    // if there is no code pair.
                    code = uri.Query.TrimStart('?').Split('&').First(p => p.StartsWith("code=")).Substring(5);
                    sender.Close();
                }
            };
            // Closing the view from the redirect handler is what sets this, and the assertion
            // below checks it.
            view.OnClosing += sender => closed = true;
            SignInWhenShown<AzureAuthenticationView>();
            // The redirect is escaped so that its colon and slashes stay inside a single query
            // value.
            view.Open(ConfigurationManager.AppSettings["LoginUrl"] + "/connect/authorize?response_type=code&client_id=azure&redirect_uri=" + Uri.EscapeDataString(redirect));
            Assert.False(view.Canceled);
            Assert.True(closed);
            Assert.False(string.IsNullOrEmpty(code));
        }
    }
}
