/*
 * Drives the entry windows of a started program to create web entries. The browser entry test
 * serves a page from a local HttpListener and puts a shell script named xdg-open first on PATH to
 * record what the program hands to the user's browser; PATH, the listener and the folder are
 * restored or removed in finally. The data entry test fills a web entry's pages and dialogs, saves
 * it and reads it back from the data source and an HTML export.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Client.Views.Connections.ConnectionSettings;
using Client.Views.Connections.DataEntrySettings;
using Client.Views.Sessions;
using Client.Windows;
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
    /// Web entries made in the program's entry windows, from its start.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class WebEntryTests
    {
        [Fact]
        public void AWebBrowserEntryRefusesAnEmptyUrlAndOpensItsUrlTypedWithoutSchemeInATabOrInTheUsersBrowser()
        {
            var prefix = "http://127.0.0.1:" + SessionTests.FreePort() + "/";
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var opened = Path.Combine(folder, "opened");
            // The script writes its first argument to the opened file, which the test reads to see
            // which URL was passed.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Waiting for the request starts before the program runs, so the page request is
            // caught whenever it comes.
            var request = listener.GetContextAsync();
            try
            {
                // Putting the folder first makes the script win over any xdg-open already on PATH.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                EntryWindowTests.WithProgram("<Connections />", () =>
                {
                    string message = null;
                    var entry = EntryCredentialPageTests.Edit<WebBrowserConnectionTypeDescriptor>("Local page", window =>
                    {
                        // The handler is set before ClickOk, which raises the message dialog.
                        LoginPromptTests.Answer<MessageDialog>(dialog => { message = dialog.Text; dialog.Respond(ResponseType.Ok); });
                        // None means the window stayed open because the URL is empty; the URL is
                        // then typed without a scheme.
                        Assert.Equal(ResponseType.None, EntryWindowTests.ClickOk(window));
                        EntryCredentialPageTests.SetFields(EntryWindowTests.Find<WebBrowserConnectionSettingsView>(window), "txtUrl", prefix.Substring("http://".Length) + "page.html");
                    });
                    Assert.Equal(MsgResources.TheUrlIsRequired, message);
                    // The entry is reloaded from the data source so the opened entry is the saved
                    // one.
                    ConnectionService.RefreshConnections();
                    var saved = ConnectionService.FindConnection(entry.ID);

                    ActionManager.OpenConnection(saved, OpenConnectionMode.Embedded);
                    var view = Assert.IsType<WebBrowserEmbeddedView>(EmbeddedViewManager.SessionViews.Single());
                    // The request path shows that the scheme-less URL reached the local server
                    // from an embedded tab.
                    Assert.True(SessionOpeningTests.WaitFor(() => request.IsCompleted), "the page was not asked for");
                    Assert.Equal("/page.html", request.Result.Request.Url.AbsolutePath);
                    // Closing the response completes the request before the view is closed.
                    request.Result.Response.Close();
                    view.Close();

                    saved.DisplayMode = ConnectionDisplayMode.External;
                    ActionManager.OpenConnection(saved, OpenConnectionMode.Default);
                    Assert.Empty(EmbeddedViewManager.SessionViews);
                    // Checking for content too avoids reading the file before the script has
                    // written it.
                    Assert.True(SessionOpeningTests.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0), "xdg-open was not run");
                    Assert.Equal(prefix + "page.html", File.ReadAllText(opened).Trim());
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                listener.Close();
                Directory.Delete(folder, true);
            }
        }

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
                // Each Answer is registered before the Press that opens its window.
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
                // This second auto-fill dialog is cancelled, so the user name stays login.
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

                // Accept means the entry window took OK this time.
                Assert.Equal(ResponseType.Accept, EntryWindowTests.ClickOk(window));
                Assert.True(ConnectionEditorManager.Save(connection, null));

                var saved = ConnectionService.DataSource.GetConnections().Single();
                var entry = saved.DataEntry;
                // login is stored as the user name control ID and BuiltIn as the entry's sub type,
                // both from the first auto-fill dialog.
                Assert.Equal(new[] { "http://127.0.0.1:8000/login", "shopper", "shop-secret", "First pet?", "Rex", "login", "BuiltIn", "https://shop.example.test" },
                    new[] { entry.Url, entry.WebUserName, entry.WebPassword, entry.SecurityQuestion1, entry.SecurityAnswer1, saved.Web.UserNameControlId, saved.ConnectionSubType, entry.EquivalentUrlItems.Single().Url });
                // The HTML export of the saved entry carries its URL and web user name.
                var html = HtmlExportManager.Export(new List<Connection> { saved }, saved.Name, new HtmlExportParameters());
                Assert.Contains("http://127.0.0.1:8000/login", html);
                Assert.Contains("shopper", html);
            });
        }
    }
}
