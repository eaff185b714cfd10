using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Client.Views.Connections.ConnectionSettings;
using Client.Views.Sessions;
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
        public void AWebBrowserEntryRefusesAnEmptyUrlAndOpensItsUrlInATabOrInTheUsersBrowser()
        {
            var prefix = "http://127.0.0.1:" + SessionTests.FreePort() + "/";
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var opened = Path.Combine(folder, "opened");
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var request = listener.GetContextAsync();
            try
            {
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                EntryWindowTests.WithProgram("<Connections />", () =>
                {
                    string message = null;
                    var entry = EntryCredentialPageTests.Edit<WebBrowserConnectionTypeDescriptor>("Local page", window =>
                    {
                        EntryCredentialPageTests.Answer<MessageDialog>(dialog => { message = dialog.Text; dialog.Respond(ResponseType.Ok); });
                        Assert.Equal(ResponseType.None, EntryWindowTests.ClickOk(window));
                        EntryCredentialPageTests.SetFields(EntryWindowTests.Find<WebBrowserConnectionSettingsView>(window), "txtUrl", prefix + "page.html");
                    });
                    Assert.Equal(MsgResources.TheUrlIsRequired, message);
                    ConnectionService.RefreshConnections();
                    var saved = ConnectionService.FindConnection(entry.ID);

                    ActionManager.OpenConnection(saved, OpenConnectionMode.Embedded);
                    var view = Assert.IsType<WebBrowserEmbeddedView>(EmbeddedViewManager.SessionViews.Single());
                    Assert.True(SshShellTests.RunUntil(() => request.IsCompleted), "the page was not asked for");
                    Assert.Equal("/page.html", request.Result.Request.Url.AbsolutePath);
                    request.Result.Response.Close();
                    view.Close();

                    saved.DisplayMode = ConnectionDisplayMode.External;
                    ActionManager.OpenConnection(saved, OpenConnectionMode.Default);
                    Assert.Empty(EmbeddedViewManager.SessionViews);
                    Assert.True(SshShellTests.RunUntil(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0), "xdg-open was not run");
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
    }
}
