using System.Linq;
using Client.Views.Login;
using Client.Windows;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sign-in prompts hand back what the user typed when OK is pressed, and nothing on
    /// Cancel.
    /// </summary>
    public class LoginViewTests
    {
        public LoginViewTests()
        {
            Application.Init();
        }

        [Fact]
        public void PasswordPromptsHandBackWhatWasTyped()
        {
            var password = new LoginPasswordView("Key file", null);
            Type(password, false, "secret-1");
            LoginPromptTests.Press(password, "OK");
            Assert.Equal("secret-1", password.Password);

            var both = new LoginUsernamePasswordView("Account", null);
            Type(both, true, "someone");
            Type(both, false, "secret-2");
            LoginPromptTests.Press(both, "OK");
            Assert.Equal("someone", both.Username);
            Assert.Equal("secret-2", both.Password);

            var share = new PromptSharePasswordView();
            Type(share, false, "secret-3");
            LoginPromptTests.Press(share, "Cancel");
            Assert.Equal(string.Empty, share.Passphrase);

            var zoho = new ZohoLoginWindow();
            Type(zoho, false, "secret-4");
            Assert.Equal("secret-4", zoho.Password);
            foreach (var window in new Window[] { password, both, share, zoho })
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Types into the dialog's password entry (hidden text) or its one other entry.
        /// </summary>
        private static void Type(Widget dialog, bool visibleEntry, string text)
        {
            StartTests.FindAll<Entry>(dialog).Single(e => e.Visibility == visibleEntry).Text = text;
        }
    }
}
