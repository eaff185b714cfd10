/*
 * Exercises the online account sign-in, vault data sources, the drive data source and the FTP data
 * source against servers whose addresses come from the application settings. Each test gets its
 * own settings folder through XDG_CONFIG_HOME, and the account options are filled from the
 * settings; Dispose signs out and deletes the folder. Several tests first get a refresh token
 * straight from the login server's token endpoint and store it in the options, then list the
 * account's vaults and build an RDMOConnectionDataSource on the first one. The two fact attributes
 * probe their servers when tests are discovered and skip when they get no answer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Client;
using Client.Menus;
using Client.Views.Controls;
using Client.Views.Login;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.RemoteDesktopManager.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The online service, the online drive and the FTP data source, against the stand-ins that
    /// .ci/run starts (stubs/webservices/server.py, vsftpd); each test is skipped, saying why,
    /// when its server does not answer.
    /// </summary>
    public class OnlineTests : IDisposable
    {
        private static readonly string Url = ConfigurationManager.AppSettings["RDMOUrl"];
        private static readonly string Account = ConfigurationManager.AppSettings["OnlineTestAccount"];
        private static readonly string Password = ConfigurationManager.AppSettings["OnlineTestPassword"];

        /// <summary>
        /// A new folder name for each test instance, since xUnit builds one instance per test. The
        /// folder may not exist until something writes to it.
        /// </summary>
        private readonly string settings = Path.Combine(Path.GetTempPath(), "rdm-online-tests-" + Guid.NewGuid().ToString("N"));

        public OnlineTests()
        {
            // The variable applies to the whole process, so every settings path built after this
            // points into the test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.settings);
            OptionManager.Options.RDMOUrl = Url;
            OptionManager.Options.DaldevelAccountUsername = Account;
            OptionManager.Options.DaldevelAccountApplicationPassword = Password;
        }

        public void Dispose()
        {
            // Signs the account out, so the next test starts with no session.
            RDMOManager.Logout(false);
            if (Directory.Exists(this.settings))
            {
                // Deleted only when something created the folder, with everything inside it.
                Directory.Delete(this.settings, true);
            }
        }

        [OnlineServiceFact]
        public void SignInWithUserNameAndPassword()
        {
            // Signs in with the user name and application password set in the constructor.
            Assert.True(RDMOManager.Login(false, true));
            Assert.True(RDMOManager.IsLogged);
            Assert.Equal(Account, RDMOManager.LoggedUserName);
        }

        [OnlineServiceFact]
        public void SignInWithWrongPasswordIsRefused()
        {
            // Only the password is changed, so the refusal comes from the password alone.
            OptionManager.Options.DaldevelAccountApplicationPassword = "not-the-password";
            Assert.False(RDMOManager.Login(false, true));
            Assert.False(RDMOManager.IsLogged);
        }

        [OnlineServiceFact]
        public void EntriesAreSavedListedAndDeletedOnTheOnlineService()
        {
            // The session that the sign-in page leaves: a refresh token of the account.
            OptionManager.Options.AddLucidRefreshToken(Account, RequestRefreshToken());
            // Lists the vaults with the stored token and takes the first one.
            var vault = new RDMOConnectionDataSource { Server = Url, UserName = Account }.GetDataSources(Url, Account).First();
            var dataSource = new RDMOConnectionDataSource { Server = Url, UserName = Account, DataSourceID = vault.DataSourceID };
            var entry = new Connection { Name = "Online " + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionType.RDPConfigured, Group = "Servers" };

            Assert.True(dataSource.SaveConnection(entry));
            // Single proves the save kept the entry's ID and wrote exactly one copy.
            var saved = dataSource.GetConnections().Single(c => c.ID == entry.ID);
            Assert.Equal(entry.Name, saved.Name);
            Assert.Equal("Servers", saved.Group);

            Assert.True(dataSource.DeleteConnection(entry));
            Assert.DoesNotContain(dataSource.GetConnections(), c => c.ID == entry.ID);
        }

        [OnlineServiceFact]
        public void AFolderSavedAfterDuoShowsAfterTheQuietSignInAgain()
        {
            OptionManager.Options.AddLucidRefreshToken(Account, RequestRefreshToken());
            var vault = new RDMOConnectionDataSource { Server = Url, UserName = Account }.GetDataSources(Url, Account).First();
            // Setting two-factor to Duo makes opening this data source ask the UI for a passcode.
            var dataSource = new RDMOConnectionDataSource { Server = Url, UserName = Account, DataSourceID = vault.DataSourceID, TwoFactorInfo = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Duo } };
            (dataSource.DuoIntegrationKey, dataSource.DuoSecretKey, dataSource.DuoApiHostname, dataSource.DuoUsername) = ("DIUY4K9GFCOW3CNT0MS3", "duo-secret-key", "api-standin.duosecurity.test", Account);
            var previousUI = ServiceLocator.TryGet<IUIService>();
            var previousDataSource = DataSourceService.DataSource;
            // The first passcode is expected to be refused and the second accepted, which matches
            // the false and then true results of the two openings below.
            var passcodes = new Queue<string>(new[] { "000000", "123456" });
            // Only the two-factor prompt is answered, with the next queued passcode. Every other
            // UI call gets the recorder's defaults.
            var ui = new MySQLTests.RecordingUI { Answer = call => call.MethodName == nameof(IUIService.ShowPassPortalTwoFactorLogin) ? passcodes.Dequeue() : null };
            ServiceLocator.Register((IUIService)ui.GetTransparentProxy());
            try
            {
                Assert.False(DataSourceService.ChangeDataSource(dataSource));
                Assert.True(DataSourceService.ChangeDataSource(dataSource));

                // The account's sign-in leaves the service's session without the vault: the
                // vault's next call is refused, and its client signs out and in again quietly.
                Assert.True(RDMOManager.Login(false, true));
                var folder = new Connection { Name = "After Duo", ConnectionType = ConnectionType.Group };
                // The save is still expected to succeed, after the quiet sign-in that the comment
                // above describes.
                Assert.True(dataSource.SaveConnection(folder));
                Assert.True(ConnectionManager.RefreshConnections());
                Assert.Contains(ConnectionService.Connections, c => c.ID == folder.ID);
                // Removes the folder so repeated runs do not pile folders up in the vault.
                dataSource.DeleteConnection(folder);
            }
            finally
            {
                // The data source and UI service active before the test are restored even when it
                // fails.
                DataSourceService.ChangeDataSource(previousDataSource);
                ServiceLocator.Register(previousUI);
            }
        }

        [OnlineServiceFact]
        public void TheAccountSignedInWithoutANameLeavesItsNewTokenToTheDataSource()
        {
            // With the user name cleared, the sign-in has only the stored refresh token to go on.
            // Listing vaults afterwards must still work with the token that the sign-in left.
            OptionManager.Options.DaldevelAccountUsername = string.Empty;
            OptionManager.Options.AddLucidRefreshToken(Account, RequestRefreshToken());
            Assert.True(RDMOManager.Login(false, true));
            Assert.NotEmpty(new RDMOConnectionDataSource { Server = Url, UserName = Account }.GetDataSources(Url, Account));
        }

        [OnlineServiceFact]
        public void ACancelledSignInLeavesTheVaultUnopenedOrEndsTheSaveAloneAndTheNextOneSignsInAgain()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                // The entry is saved through a separate data source while the token exists.
                OptionManager.Options.AddLucidRefreshToken(Account, RequestRefreshToken());
                var vault = new RDMOConnectionDataSource { Server = Url, UserName = Account }.GetDataSources(Url, Account).First();
                var entry = new Connection { Name = "Copied " + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionType.RDPConfigured, Host = "lab.example.test" };
                Assert.True(new RDMOConnectionDataSource { Server = Url, UserName = Account, DataSourceID = vault.DataSourceID }.SaveConnection(entry));
                // Removing the token then means the next opening needs an interactive sign-in.
                OptionManager.Options.RemoveLucidRefreshToken(Account);
                var dataSource = new RDMOConnectionDataSource { Server = Url, UserName = Account, DataSourceID = vault.DataSourceID };

                // Each sign-in page is closed (Escape) while cancelling holds.
                var (pages, cancelling, message) = (0, true, (string)null);
                // Checks for a sign-in page every 100 ms. Pages counts how many were cancelled,
                // and later steps compare against that count.
                var closer = GLib.Timeout.Add(100, () =>
                {
                    var page = Gtk.Window.ListToplevels().OfType<LucidAuthenticationView>().FirstOrDefault(w => w.Visible);
                    if (cancelling && page != null)
                    {
                        pages++;
                        page.Respond(Gtk.ResponseType.Cancel);
                    }

                    return true;
                });
                // Records the text of an error dialog if one appears. The null check further down
                // shows whether any did.
                LoginPromptTests.Answer<Gtk.MessageDialog>(dialog => message = dialog.Text);
                // One cancelled page makes the opening fail without showing a second page.
                Assert.False(DataSourceService.ChangeDataSource(dataSource));
                Assert.Equal(1, pages);

                cancelling = false;
                // From here the next sign-in page is answered instead of cancelled.
                SignInViewTests.SignInWhenShown<LucidAuthenticationView>();
                Assert.True(DataSourceService.ChangeDataSource(dataSource));
                ActionManager.RefreshConnections();
                var main = (MainWindow)UIManager.FrmMain;
                ((ConnectionTreeView)main.TreeSource).SelectConnection(ConnectionService.FindConnection(entry.ID));
                // The clone button is found through its field name on the main menu.
                var duplicate = EntryCredentialPageTests.Field<Gtk.Button>(StartTests.FindAll<MainMenu>(main).Single(), "mnuCloneConnection");

                // The service's session ends with no token left to renew it: the copy's save asks.
                OptionManager.Options.RemoveLucidRefreshToken(Account);
                // Replacing the bearer token makes the next service call fail. With no refresh
                // token left, the client has to show a sign-in page.
                dataSource.Client.WebClient.DaldevelLoginCredentials.BearerToken = "ended";
                cancelling = true;
                // The copy's settings window is confirmed with OK, so that the save is attempted.
                LoginPromptTests.Answer<ConnectionSettingsWindow>(window => EntryWindowTests.ClickOk(window));
                duplicate.Click();
                // The save asked once more, and its page was cancelled.
                Assert.Equal(2, pages);
                // No error dialog appeared, so the cancelled sign-in ended only the save.
                Assert.Null(message);

                cancelling = false;
                SignInViewTests.SignInWhenShown<LucidAuthenticationView>();
                LoginPromptTests.Answer<ConnectionSettingsWindow>(window => EntryWindowTests.ClickOk(window));
                duplicate.Click();
                // The original entry and its copy share one name, so a completed copy makes two.
                Assert.Equal(2, ConnectionService.Connections.Count(c => c.Name == entry.Name));
                GLib.Source.Remove(closer);
            });
        }

        [OnlineServiceFact]
        public void OnlineDriveDataSourceSavesAndOpensItsFile()
        {
            var fileName = "tests-" + Guid.NewGuid().ToString("N") + ".dod";
            // Signs in to the drive with the user name and application password.
            var writer = new DaldevelOnlineDriveConnectionDataSource { Server = Url, UserName = Account, ApplicationPassword = Password, Name = "Drive", FileName = fileName };
            writer.Login();
            var entry = new Connection { Name = "Drive entry", ConnectionType = ConnectionType.RDPConfigured };
            Assert.True(writer.SaveConnection(entry));

            // Another data source of the same file (its own local copy) reads it from the drive.
            var reader = new DaldevelOnlineDriveConnectionDataSource { Server = Url, UserName = Account, ApplicationPassword = Password, Name = "Drive", FileName = fileName };
            // The reader is a second instance keeping its own local copy, so the entry it finds
            // must have come from the drive.
            reader.Login();
            Assert.Contains(reader.GetConnections(), c => c.ID == entry.ID && c.Name == "Drive entry");
        }

        [OnlineServiceFact]
        public void LicenceOfTheAccountIsRefused()
        {
            Assert.True(RDMOManager.Login(false, true));
            // The service is expected to refuse any serial for this account.
            Assert.Equal(RDMOApplyLicenseResult.Refused, ((RDMOWebApiClient)RDMOManager.WebProxy).ApplyLicense("ANY-SERIAL"));
        }

        [FtpServerFact]
        public void FtpDataSourceLoadsAndSaves()
        {
            // The shared routine takes a factory that builds the data source for a given file
            // name.
            SftpDataSourceTests.SavesAndReadsBack(CreateFtpDataSource);
        }

        private static FtpConnectionDataSource CreateFtpDataSource(string fileName)
        {
            var dataSource = new FtpConnectionDataSource { Name = "FTP", Filename = fileName };
            dataSource.FtpConnection.Host = ConfigurationManager.AppSettings["FtpTestHost"];
            // Port, user name and password come from the settings like the host.
            dataSource.FtpConnection.Port = int.Parse(ConfigurationManager.AppSettings["FtpTestPort"]);
            dataSource.FtpConnection.UserName = ConfigurationManager.AppSettings["FtpTestUser"];
            dataSource.FtpConnection.Password = ConfigurationManager.AppSettings["FtpTestPassword"];
            return dataSource;
        }

        private static string RequestRefreshToken()
        {
            using (var http = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "password" },
                    { "client_id", CloudManager.GetLoginParameters().ClientID },
                    { "username", Account },
                    { "password", Password }
                });
                // Blocks on the result, because the test runs synchronously.
                var answer = http.PostAsync(ConfigurationManager.AppSettings["LoginUrl"] + "/connect/token", form).Result.Content.ReadAsStringAsync().Result;
                // The response is JSON, and only its refresh_token field is used.
                return (string)JObject.Parse(answer)["refresh_token"];
            }
        }

        /// <summary>
        /// A fact skipped, saying why, when the stand-in web services do not answer.
        /// </summary>
        internal sealed class OnlineServiceFactAttribute : FactAttribute
        {
            public OnlineServiceFactAttribute()
            {
                try
                {
                    // Probes the login server's discovery document with a 3-second limit. Any
                    // exception, whether a timeout, a refusal or an HTTP error, skips the test.
                    var request = WebRequest.Create(ConfigurationManager.AppSettings["LoginUrl"] + "/.well-known/openid-configuration");
                    request.Timeout = 3000;
                    using (request.GetResponse())
                    {
                    }
                }
                catch (Exception)
                {
                    this.Skip = "The stand-in web services do not answer at " + Url + " (python3 stubs/webservices/server.py; .ci/run starts them)";
                }
            }
        }

        /// <summary>
        /// A fact skipped, saying why, when no FTP server listens where the settings say.
        /// </summary>
        private sealed class FtpServerFactAttribute : FactAttribute
        {
            public FtpServerFactAttribute()
            {
                var host = ConfigurationManager.AppSettings["FtpTestHost"];
                // Falls back to port 21, the standard FTP port, when the setting is missing.
                var port = int.Parse(ConfigurationManager.AppSettings["FtpTestPort"] ?? "21");
                try
                {
                    using (var client = new TcpClient())
                    {
                        // Wait gives false after 3 seconds without a connection. Throwing then
                        // sends a slow server to the same skip as a refused connection.
                        if (!client.ConnectAsync(host, port).Wait(3000))
                        {
                            throw new SocketException();
                        }
                    }
                }
                catch (Exception)
                {
                    this.Skip = $"No FTP server listens on {host}:{port} (vsftpd with the test user; .ci/run starts it)";
                }
            }
        }
    }
}
