using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Client.Views.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SSH shell entries opened from the program's start against the sshd that .ci/run starts
    /// (RDM_SSH_PORT, RDM_SSH_KEY; user rdmftp).
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class SshShellTests
    {
        [SftpDataSourceTests.SshFact]
        public void AnSshShellSignsInWithItsPasswordOrKeyShowsTheCommandsOutputAndClosingEndsIt()
        {
            var shell = "<Connection><ConnectionType>SSH</ConnectionType><Name>{0}</Name><Terminal><Host>127.0.0.1</Host><HostPort>" + Environment.GetEnvironmentVariable("RDM_SSH_PORT")
                + "</HostPort><Username>rdmftp</Username>{1}<AfterLoginCommands>echo ssh-$((6*7))-$$</AfterLoginCommands></Terminal></Connection>";
            var settings = TestSettings.Create("<Connections>" + string.Format(shell, "With password", "<Password>rdmftp-password</Password>")
                + string.Format(shell, "With key", "<PrivateKeyFileName>" + Environment.GetEnvironmentVariable("RDM_SSH_KEY") + "</PrivateKeyFileName>") + "</Connections>");
            var main = TestSettings.StartBehindRegistration();
            try
            {
                main.Show();
                foreach (var name in new[] { "With password", "With key" })
                {
                    ActionManager.OpenConnection(ConnectionService.Connections.Single(c => c.Name == name), OpenConnectionMode.Default);
                    var view = (SshShellEmbeddedView)EmbeddedViewManager.SessionViews.Single();
                    Assert.True(RunUntil(() => Regex.IsMatch(view.Text, @"ssh-42-\d+")), view.Text);
                    Assert.True(view.IsConnected);
                    var shellPid = Regex.Match(view.Text, @"ssh-42-(\d+)").Groups[1].Value;

                    // The remote shell (a process of this machine) ends with the tab.
                    view.Close();
                    Assert.Empty(EmbeddedViewManager.SessionViews);
                    Assert.True(RunUntil(() => !Directory.Exists("/proc/" + shellPid)), "the remote shell still runs");
                }
            }
            finally
            {
                main.Destroy();
                Directory.Delete(settings, true);
            }
        }

        [SftpDataSourceTests.SshFact]
        public void AnSshShellWithItsProxyPageSetGoesThroughThatSocks5Proxy()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var log = Path.GetTempFileName();
            var sshPort = Environment.GetEnvironmentVariable("RDM_SSH_PORT");
            var proxy = Process.Start("ssh", $"-v -E {log} -N -D 127.0.0.1:{port} -o BatchMode=yes -p {sshPort} -i {Environment.GetEnvironmentVariable("RDM_SSH_KEY")} rdmftp@127.0.0.1");
            var settings = TestSettings.Create("<Connections><Connection><ConnectionType>SSH</ConnectionType><Name>Proxied</Name><Terminal><Host>127.0.0.1</Host><HostPort>" + sshPort
                + "</HostPort><Username>rdmftp</Username><Password>rdmftp-password</Password><ProxyMode>Proxy</ProxyMode><ProxyType>Socks5</ProxyType><ProxyHost>127.0.0.1</ProxyHost><ProxyHostPort>"
                + port + "</ProxyHostPort><AfterLoginCommands>echo proxied-$((6*7))</AfterLoginCommands></Terminal></Connection></Connections>");
            var main = TestSettings.StartBehindRegistration();
            try
            {
                main.Show();
                Assert.True(RunUntil(() => File.ReadAllText(log).Contains("Local forwarding listening")), File.ReadAllText(log));
                ActionManager.OpenConnection(ConnectionService.Connections.Single(), OpenConnectionMode.Default);
                var view = (SshShellEmbeddedView)EmbeddedViewManager.SessionViews.Single();
                Assert.True(RunUntil(() => view.Text.Contains("proxied-42")), view.Text);
                Assert.Contains("dynamic-tcpip", File.ReadAllText(log));
                view.Close();
            }
            finally
            {
                proxy.Kill();
                main.Destroy();
                Directory.Delete(settings, true);
                File.Delete(log);
            }
        }

        /// <summary>
        /// Runs the main loop until the condition holds (at most 20 seconds); whether it does.
        /// </summary>
        internal static bool RunUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                TestSettings.RunLoop(TimeSpan.FromMilliseconds(200));
            }

            return condition();
        }
    }
}
