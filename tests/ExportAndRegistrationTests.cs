/*
 * Tests cover hub export, HTML export, the registration window and signing in. UI calls go to a
 * MySQLTests.RecordingUI proxy that answers master key questions with a fixed key and records
 * every call as a string to assert on. The online tests take the account from the application
 * settings and run only under OnlineServiceFact. Dispose logs out, clears the main window
 * reference and puts XDG_CONFIG_HOME back to its value when the instance was made.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ribbon's export to the hub and to HTML, and the registration window's free period and
    /// online registration, against the stand-in web services.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class ExportAndRegistrationTests : IDisposable
    {
        private readonly string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        /// <summary>
        /// Master key questions get "hub-master-key"; every other call is answered with null.
        /// </summary>
        private readonly MySQLTests.RecordingUI ui = new MySQLTests.RecordingUI { Answer = call => call.MethodName == nameof(IUIService.ShowAskMasterKey) ? "hub-master-key" : null };

        public void Dispose()
        {
            // Logging out after each test keeps one test's sign-in from carrying into the next.
            RDMOManager.Logout(false);
            Client.UIManager.FrmMain = null;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.previousConfig);
        }

        [OnlineTests.OnlineServiceFact]
        public void HubExportSaysWhichEntriesWereLeftOut()
        {
            ServiceLocator.Register<IUIService>((IUIService)this.ui.GetTransparentProxy());
            // The account name and application password are read from the appSettings keys
            // OnlineTestAccount and OnlineTestPassword.
            OptionManager.Options.DaldevelAccountUsername = ConfigurationManager.AppSettings["OnlineTestAccount"];
            OptionManager.Options.DaldevelAccountApplicationPassword = ConfigurationManager.AppSettings["OnlineTestPassword"];
            var session = new Connection { Name = "Web server", ConnectionType = ConnectionType.RDPConfigured };
            var credential = new Connection { Name = "Web admin", ConnectionType = ConnectionType.Credential };

            // A configured RDP entry and a credential are exported together; the recorded message
            // must name only "Web server" as left out.
            ActionManager.ExportConnectionsToHub(new[] { session, credential });

            Assert.Contains("ShowMessage These entries were not added to the hub: Web server", this.ui.Calls);
        }

        [Fact]
        public void ExportAllWritesTheEntriesToAnHtmlFile()
        {
            var settings = TestSettings.Create("<Connections><Connection><ConnectionType>RDPConfigured</ConnectionType><Name>Build box</Name><Url>build01.example.com</Url></Connection></Connections>");
            var window = TestSettings.StartBehindRegistration();
            var fileName = Path.Combine(settings, "Export.html");
            try
            {
                // The export opens a file chooser. Every 300 ms the timeout looks for it, points
                // it at the settings folder under the name Export.html and accepts; it keeps
                // polling while no dialog is visible.
                GLib.Timeout.Add(300, () =>
                {
                    var dialog = Window.ListToplevels().OfType<FileChooserDialog>().SingleOrDefault(d => d.Visible);
                    if (dialog != null)
                    {
                        dialog.SetCurrentFolder(settings);
                        dialog.CurrentName = "Export.html";
                        dialog.Respond(ResponseType.Accept);
                    }

                    return dialog == null;
                });
                ActionStateManager.ExportAllConnectionsState.Command(window);

                // The file is read as soon as the command returns, so the export has to have
                // written it by then.
                var html = File.ReadAllText(fileName);
                Assert.StartsWith("<!doctype html>", html);
                Assert.Contains("Build box", html);
                Assert.Contains("build01.example.com", html);
            }
            finally
            {
                window.Destroy();
                Directory.Delete(settings, true);
            }
        }

        [OnlineTests.OnlineServiceFact]
        public void WithoutFreeDaysTheOnlineRegistrationSaysNoLicenceWasFound()
        {
            var settings = TestSettings.Create("<Connections />");
            try
            {
                Application.Init();
                // Two option files are tried: one with an installation date far in the future and
                // one with no date. Both must leave "Register later" disabled.
                foreach (var options in new[] { "<Option><InstallationDate>2099-01-01T00:00:00</InstallationDate></Option>", "<Option />" })
                {
                    // The options are written to the default configuration file and reloaded, so
                    // the new window reads them.
                    File.WriteAllText(FileService.DefaultConfigurationFileName, options);
                    OptionManager.LoadOptions();
                    var expired = new RegistrationFreeOptionWindow();
                    Assert.False(StartTests.FindAll<RadioButton>(expired).Single(b => b.Label == "Register later").Sensitive);
                    expired.Destroy();
                }

                ServiceLocator.Register<IUIService>((IUIService)this.ui.GetTransparentProxy());
                OptionManager.Options.DaldevelAccountUsername = ConfigurationManager.AppSettings["OnlineTestAccount"];
                OptionManager.Options.DaldevelAccountApplicationPassword = ConfigurationManager.AppSettings["OnlineTestPassword"];
                RegisterOnline();

                // Online registration must sign in, report that no licence was found and store no
                // serial.
                Assert.True(RDMOManager.IsLogged);
                Assert.Contains("ShowMessage No licence was found for your account.", this.ui.Calls);
                Assert.True(string.IsNullOrEmpty(OptionManager.Options.RegistrationSerial));
            }
            finally
            {
                // Reloading the options drops the account settings that were set in memory.
                OptionManager.LoadOptions();
                Directory.Delete(settings, true);
            }
        }

        [OnlineTests.OnlineServiceFact]
        public void ACancelledSignInIsNotToldAndTheNextActionSignsInAgain()
        {
            var settings = TestSettings.Create("<Connections />");
            // The working URL is kept so the loop and the finally block can put it back.
            var url = OptionManager.Options.RDMOUrl;
            try
            {
                Application.Init();
                ServiceLocator.Register<IUIService>((IUIService)this.ui.GetTransparentProxy());
                OptionManager.Options.DaldevelAccountUsername = ConfigurationManager.AppSettings["OnlineTestAccount"];
                OptionManager.Options.DaldevelAccountApplicationPassword = ConfigurationManager.AppSettings["OnlineTestPassword"];

                // The service is not there when the client signs in again, through the registration
                // and then through My Account Info: the sign-in page comes and is closed (with no
                // sign-in pages registered, none shows); nothing is told and the account is out.
                ServiceLocator.Register<ILucidService>(null);
                foreach (var action in new System.Action[] { RegisterOnline, ActionManager.ShowMyAccountInfo })
                {
                    OptionManager.Options.RDMOUrl = url;
                    // Each round first signs in against the working URL. It then points the URL at
                    // a free local port and resets the web client, so the next request goes there.
                    Assert.True(RDMOManager.Login(false, true));
                    OptionManager.Options.RDMOUrl = "http://127.0.0.1:" + SessionTests.FreePort();
                    RDMOManager.WebProxy.ResetWebClient();
                    // After each action no UI call may be recorded and the account must be signed
                    // out.
                    action();
                    Assert.Empty(this.ui.Calls);
                    Assert.False(RDMOManager.IsLogged);
                }

                // With the URL restored, showing account info signs in again and gives exactly one
                // message, which contains the account name.
                OptionManager.Options.RDMOUrl = url;
                ActionManager.ShowMyAccountInfo();
                Assert.Equal("ShowMessage", this.ui.Calls.Single().Split(' ')[0]);
                Assert.Contains(OptionManager.Options.DaldevelAccountUsername, this.ui.Calls.Single());
            }
            finally
            {
                OptionManager.Options.RDMOUrl = url;
                Directory.Delete(settings, true);
            }
        }

        /// <summary>
        /// Clicks OK in the registration window with the online account chosen.
        /// </summary>
        private static void RegisterOnline()
        {
            var window = new RegistrationFreeOptionWindow();
            // The radio button is found by its exact label; activating it picks online
            // registration before OK.
            StartTests.FindAll<RadioButton>(window).Single(b => b.Label == "Register with my online account").Active = true;
            StartTests.FindAll<Button>(window).Single(b => b.Label == "OK").Click();
            window.Destroy();
        }
    }
}
