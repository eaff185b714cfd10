/*
 * Drives session opening through the program's own services inside a GTK main loop. It covers
 * three cases: a pass-code prompt that decides whether BeginOpenConnection opens anything, the
 * session kind an ARD control hands to its native library, and an RDP tab that reconnects after
 * its server is killed and started again while another tab's message dialog stays open. The
 * constructor registers a GTK UI service and Dispose registers again whichever service was there
 * before, so each test leaves the locator as it found it. WaitFor pumps the main loop in short
 * slices, which the dialogs and sessions need in order to make progress.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Client.Business;
using Client.Views.Controls.Sessions;
using Client.Windows;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Opening sessions: the prompt before connecting, the reconnect of an RDP tab whose server
    /// comes back (against freerdp-shadow-cli on 127.0.0.1) and the session kind an ARD entry
    /// asks for (against a TigerVNC server).
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class SessionOpeningTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the service
        /// registered before this test's GtkUIService replaces it.
        /// </summary>
        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();

        public SessionOpeningTests()
        {
            // GTK must be initialised before any of the prompt windows or dialogs are created.
            Application.Init();
            ServiceLocator.Register<IUIService>(new GtkUIService());
        }

        public void Dispose()
        {
            ServiceLocator.Register(this.previousUI);
        }

        [Fact]
        public void TheMessageBeforeConnectingWantsItsPassCodeAndCancelOpensNothing()
        {
            var entry = new Connection { Name = "Prod", ConnectionType = ConnectionType.VNC, Events = { BeforeConnectionPromptMessage = "Production: type the code", BeforeConnectionPassCode = "4711" } };
            var wrongCodeRefused = false;
            // The handler first types a wrong code and presses OK, then types the right code and
            // presses OK again, so one prompt is asked twice.
            LoginPromptTests.Answer<BeforeConnectionPromptMessageWindow>(window =>
            {
                StartTests.FindAll<Entry>(window).Single().Text = "1234";
                LoginPromptTests.Press(window, "OK");
                // Read right after OK with the wrong code: true means the window stayed open,
                // which the test takes as the refusal.
                wrongCodeRefused = window.Visible;
                StartTests.FindAll<Entry>(window).Single().Text = "4711";
                LoginPromptTests.Press(window, "OK");
            });
            // A non-null result means the opening went ahead once the right code was entered.
            Assert.NotNull(ConnectionService.BeginOpenConnection(entry, OpenConnectionMode.Embedded));
            Assert.True(wrongCodeRefused);

            // The same prompt is now answered with Cancel, and a null result shows that nothing
            // was opened.
            LoginPromptTests.Answer<BeforeConnectionPromptMessageWindow>(window => LoginPromptTests.Press(window, "Cancel"));
            Assert.Null(ConnectionService.BeginOpenConnection(entry, OpenConnectionMode.Embedded));
        }

        [SessionTests.VncServerFact]
        public void AnArdEntryAsksForAVirtualSessionUnderTheNativeLibrarysNumber()
        {
            using (var server = new SessionTests.VncServer("ardsecret"))
            {
                // The stand-in library logs the session kind that it was given.
                var log = Path.GetTempFileName();
                // SetLogOutputFile is static and reached by reflection, taking the temp file split
                // into folder and name, so the library writes its log where the test reads it
                // afterwards.
                typeof(VNCSession).Assembly.GetType("Daldevel.NativeSessions.ARDNativeAPI").GetMethod("SetLogOutputFile").Invoke(null, new object[] { Path.GetDirectoryName(log), Path.GetFileName(log) });
                var entry = new Connection { ConnectionType = ConnectionType.AppleRemoteDesktop };
                entry.VNC.Host = "127.0.0.1";
                entry.VNC.Port = server.Configuration("ardsecret").Port;
                entry.VNC.Password = "ardsecret";
                // The assertion below expects this choice to reach the library as "ARD session
                // select type 2".
                entry.VNC.ARDSessionSelectRequestType = ARDSessionSelectRequestType.RequestWithoutUser;
                var control = new ARDControl();
                control.Setup(entry);

                // Connect returns 0 on success, as in SessionTests.
                Assert.Equal(0, control.Connect());
                control.Disconnect();
                Assert.Contains("ARD session select type 2 and", File.ReadAllText(log));
                File.Delete(log);
            }
        }

        [ShadowServerFact]
        public void AnRdpTabReconnectsToAServerBackWithinSecondsWhileAnotherTabsMessageIsOpen()
        {
            // Both entries point at the same shadow server, so stopping it ends both sessions;
            // only entry has AutoReconnection, so only its tab is expected to come back.
            var port = SessionTests.FreePort();
            var settings = TestSettings.Create("<Connections />");
            var main = TestSettings.StartBehindRegistration();
            // Reassigned inside the dialog handler, so the finally block stops whichever server
            // process is current.
            var server = StartShadowServer(port);
            var other = new Connection { Name = "Other", ConnectionType = ConnectionType.RDPConfigured, Url = "127.0.0.1:" + port };
            var entry = new Connection { Name = "Shadow", ConnectionType = ConnectionType.RDPConfigured, Url = "127.0.0.1:" + port, AutoReconnection = true };
            entry.RDP.UserName = other.RDP.UserName = "rdm";
            entry.RDP.Password = other.RDP.Password = "secret";
            try
            {
                main.Show();
                ActionManager.OpenConnection(other, OpenConnectionMode.Embedded);
                ActionManager.OpenConnection(entry, OpenConnectionMode.Embedded);
                // The tab opened last belongs to entry; the first one belongs to other.
                var view = EmbeddedViewManager.SessionViews.Last();
                Assert.True(WaitFor(() => view.IsConnected && EmbeddedViewManager.SessionViews.First().IsConnected), "the first connections were not made");

                // The other tab's message about its ended session stays open while the server is
                // away and back: this tab reconnects behind it.
                var reconnectedBehindMessage = false;
                // The handler is registered before the server is stopped, so it is ready when
                // other's tab shows its message about the ended session. While that dialog is
                // still open, the handler waits for entry's tab to drop, keeps the server away for
                // 1.5 s, starts it again and waits for the reconnect.
                LoginPromptTests.Answer<MessageDialog>(dialog =>
                {
                    var ended = WaitFor(() => !view.IsConnected);
                    TestSettings.RunLoop(TimeSpan.FromSeconds(1.5));
                    // The new process replaces the old one in server, so the finally block stops
                    // this one.
                    server = StartShadowServer(port);
                    reconnectedBehindMessage = ended && WaitFor(() => view.IsConnected);
                    dialog.Respond(ResponseType.Ok);
                });
                // Killing the first server ends both sessions; the dialog and its handler only run
                // once the loop is pumped by the WaitFor below.
                Stop(server);

                // The flag is set inside the handler, so this keeps the loop running until the
                // dialog has appeared, been handled and been answered.
                Assert.True(WaitFor(() => reconnectedBehindMessage), "the tab did not reconnect while the other tab's message was open");
                // Only one view remains, and it is the same object as before: the reconnect reused
                // the tab instead of opening a new one.
                Assert.Same(view, EmbeddedViewManager.SessionViews.Single());
            }
            finally
            {
                // Cleanup runs even when an assertion fails; Stop checks HasExited, so stopping an
                // already stopped server again does no harm.
                ActionManager.CloseConnection(other);
                ActionManager.CloseConnection(entry);
                Stop(server);
                EmbeddedViewManager.CloseDashboard();
                main.Destroy();
                // Clears the reference to the destroyed main window.
                Client.UIManager.FrmMain = null;
                Directory.Delete(settings, true);
            }
        }

        /// <summary>
        /// Runs the main loop until the condition holds (at most 30 seconds); whether it does.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before every 50 ms slice of the loop; with a condition that
            // never holds, this gives up after about 30 s.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                TestSettings.RunLoop(TimeSpan.FromMilliseconds(50));
            }

            // Evaluated once more, so a condition that turned true during the last slice still
            // counts.
            return condition();
        }

        /// <summary>
        /// FreeRDP's shadow server of this display, without authentication, on 127.0.0.1.
        /// </summary>
        private static Process StartShadowServer(int port)
        {
            // Output and error are redirected and read asynchronously, so the server never blocks
            // on a full pipe.
            var server = Process.Start(new ProcessStartInfo(ShadowServerFactAttribute.ServerPath, $"/port:{port} /bind-address:127.0.0.1 -auth") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Waits until a TCP listener on the port shows up on this machine. The result is
            // ignored, so a server that never listens shows up later as failed connections.
            WaitFor(() => System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(endPoint => endPoint.Port == port));
            return server;
        }

        private static void Stop(Process server)
        {
            // The HasExited check lets Stop be called twice for the same process, as the test's
            // body and finally block do.
            if (!server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        /// <summary>
        /// A fact skipped when FreeRDP's shadow server is not installed (freerdp2-shadow-x11).
        /// </summary>
        private sealed class ShadowServerFactAttribute : FactAttribute
        {
            public const string ServerPath = "/usr/bin/freerdp-shadow-cli";

            public ShadowServerFactAttribute()
            {
                // The file is checked when the attribute is built, so a missing server marks the
                // fact as skipped instead of failing it.
                if (!File.Exists(ServerPath))
                {
                    this.Skip = "freerdp-shadow-cli is not installed (freerdp2-shadow-x11)";
                }
            }
        }
    }
}
