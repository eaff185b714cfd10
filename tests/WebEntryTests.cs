using System.Collections.Generic;
using System.Linq;
using Client.Views.Connections.DataEntrySettings;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace Tests
{
    [Collection(nameof(SettingsCollection))]
    public class WebEntryTests
    {
        [Fact]
        public void AWebDataEntryKeepsItsLoginItsSecurityQuestionsAndTheAutoFillSettingsOfTheWindowsOk()
        {
            EntryWindowTests.WithProgram("<Connections />", () =>
            {
                var descriptor = DataEntryConnectionTypeManager.Find(DataEntryConnectionType.Web);
                var connection = ConnectionEditorManager.CreateConnection(descriptor, string.Empty);
                var window = ConnectionEditorManager.GetEditor(connection, descriptor, true);
                var page = EntryWindowTests.Find<WebDataEntrySettingsView>(window);
                EntryWindowTests.Find<Entry>(EntryWindowTests.Find<DataEntryGeneralSettingsView>(window)).Text = "Shop";
                EntryCredentialPageTests.SetFields(page, "txtUrl", "http://127.0.0.1:8000/login", "txtUsername", "shopper", "txtPassword", "shop-secret");
                LoginPromptTests.Answer<WebDataEntrySecurityQuestionsWindow>(w =>
                {
                    EntryCredentialPageTests.SetFields(w, "txtQuestion1", "First pet?", "txtAnswer1", "Rex");
                    EntryWindowTests.ClickOk(w);
                });
                LoginPromptTests.Press(page, "Security questions...");
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                LoginPromptTests.Answer<WebDataEntryAdvancedSettingsWindow>(w =>
                {
                    w.Username = "login";
                    w.WebBrowser = WebBrowserApplication.BuiltIn;
                    EntryWindowTests.ClickOk(w);
                });
                LoginPromptTests.Press(page, "Auto-fill settings...");
                LoginPromptTests.Answer<WebDataEntryAdvancedSettingsWindow>(w =>
                {
                    w.Username = "other";
                    w.Respond(ResponseType.Cancel);
                });
                LoginPromptTests.Press(page, "Auto-fill settings...");

                LoginPromptTests.Answer<EquivalentUrlsWindow>(w =>
                {
                    LoginPromptTests.Press(w, "Add");
                    StartTests.FindAll<Entry>(w).Single().Text = "https://shop.example.test";
                    EntryWindowTests.ClickOk(w);
                });
                LoginPromptTests.Press(page, "Equivalent URLs");

                Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(window));
                Assert.True(ConnectionEditorManager.Save(connection, null));

                var saved = ConnectionService.DataSource.GetConnections().Single();
                var entry = saved.DataEntry;
                Assert.Equal(new[] { "http://127.0.0.1:8000/login", "shopper", "shop-secret", "First pet?", "Rex", "login", "BuiltIn", "https://shop.example.test" },
                    new[] { entry.Url, entry.WebUserName, entry.WebPassword, entry.SecurityQuestion1, entry.SecurityAnswer1, saved.Web.UserNameControlId, saved.ConnectionSubType, entry.EquivalentUrlItems.Single().Url });
                var html = HtmlExportManager.Export(new List<Connection> { saved }, saved.Name, new HtmlExportParameters());
                Assert.Contains("http://127.0.0.1:8000/login", html);
                Assert.Contains("shopper", html);
            });
        }
    }
}
