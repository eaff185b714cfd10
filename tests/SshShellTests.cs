using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// Runs the main loop until the condition holds (at most 20 seconds); whether it does.
        /// </summary>
        private static bool RunUntil(Func<bool> condition)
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
