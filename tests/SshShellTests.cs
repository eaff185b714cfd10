/*
 * Opens SSH shell entries through the running program against a local sshd. The entries are
 * written as connection XML into a fresh program by EntryWindowTests.WithProgram. One test signs
 * in with a password and then with a private key, reads the shell's PID from the terminal text and
 * checks that the process ends when the tab closes. The other sends one entry through a SOCKS5
 * forward made by ssh -D, and another through a small HTTP proxy that records its requests, so the
 * test can check how the proxy credentials arrive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Views.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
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
            // {0} is the entry name and {1} its credential element. In the remote shell, $((6*7))
            // expands to 42 and $$ to the shell's PID, so "ssh-42-<pid>" proves the command ran in
            // a shell and tells which process to watch.
            var shell = "<Connection><ConnectionType>SSH</ConnectionType><Name>{0}</Name><Terminal><Host>127.0.0.1</Host><HostPort>" + Environment.GetEnvironmentVariable("RDM_SSH_PORT")
                + "</HostPort><Username>rdmftp</Username>{1}<AfterLoginCommands>echo ssh-$((6*7))-$$</AfterLoginCommands></Terminal></Connection>";
            EntryWindowTests.WithProgram("<Connections>" + string.Format(shell, "With password", "<Password>rdmftp-password</Password>")
                + string.Format(shell, "With key", "<PrivateKeyFileName>" + Environment.GetEnvironmentVariable("RDM_SSH_KEY") + "</PrivateKeyFileName>") + "</Connections>", () =>
            {
                foreach (var name in new[] { "With password", "With key" })
                {
                    ActionManager.OpenConnection(ConnectionService.Connections.Single(c => c.Name == name), OpenConnectionMode.Default);
                    // Single holds on each pass because the previous tab was closed at the end of
                    // the loop.
                    var view = (SshShellEmbeddedView)EmbeddedViewManager.SessionViews.Single();
                    // The terminal text is the failure message, so a failed sign-in shows what the
                    // shell printed.
                    Assert.True(SessionOpeningTests.WaitFor(() => Regex.IsMatch(view.Text, @"ssh-42-\d+")), view.Text);
                    Assert.True(view.IsConnected);
                    var shellPid = Regex.Match(view.Text, @"ssh-42-(\d+)").Groups[1].Value;

                    // The remote shell (a process of this machine) ends with the tab.
                    view.Close();
                    Assert.Empty(EmbeddedViewManager.SessionViews);
                    // The sshd runs on this machine, so /proc/<pid> disappears once the remote
                    // shell has exited.
                    Assert.True(SessionOpeningTests.WaitFor(() => !Directory.Exists("/proc/" + shellPid)), "the remote shell still runs");
                }
            });
        }

        [SftpDataSourceTests.SshFact]
        public void AnSshShellWithItsProxyPageSetGoesThroughThatSocks5ProxyAndGivesTheProxyUserToNcAlone()
        {
            var port = SessionTests.FreePort();
            var log = Path.GetTempFileName();
            var sshPort = Environment.GetEnvironmentVariable("RDM_SSH_PORT");
            // -D opens a dynamic SOCKS forward on the free port, -N runs no remote command,
            // BatchMode signs in with the key without prompting, and -E sends the verbose log to
            // the temp file that the test reads.
            var proxy = Process.Start("ssh", $"-v -E {log} -N -D 127.0.0.1:{port} -o BatchMode=yes -p {sshPort} -i {Environment.GetEnvironmentVariable("RDM_SSH_KEY")} rdmftp@127.0.0.1");

            // An HTTP proxy that asks nc for its user once, then refuses: the requests it read.
            var httpProxy = new TcpListener(IPAddress.Loopback, 0);
            httpProxy.Start();
            // Accepts exactly two connections, in order. The first is answered with 407 and the
            // second with 403. For each, it returns the request's header lines, reading at most 20
            // and stopping at the blank line. ToArray forces the lazy Select inside the task.
            var requests = Task.Run(() => new[] { "407 Proxy Authentication Required", "403 Forbidden" }.Select(answer =>
            {
                using (var client = httpProxy.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    var request = string.Join("\n", Enumerable.Range(0, 20).Select(_ => reader.ReadLine()).TakeWhile(line => !string.IsNullOrEmpty(line)).ToArray());
                    var reply = Encoding.ASCII.GetBytes($"HTTP/1.0 {answer}\r\n\r\n");
                    client.GetStream().Write(reply, 0, reply.Length);
                    return request;
                }
            }).ToArray());
            // {2} is the proxy port; ProxyMode, ProxyType and the proxy host and port send the SSH
            // connection through the proxy.
            var shell = "<Connection><ConnectionType>SSH</ConnectionType><Name>{0}</Name><Terminal><Host>127.0.0.1</Host><HostPort>" + sshPort
                + "</HostPort><Username>rdmftp</Username><Password>rdmftp-password</Password><ProxyMode>Proxy</ProxyMode>{1}<ProxyHost>127.0.0.1</ProxyHost><ProxyHostPort>{2}</ProxyHostPort><AfterLoginCommands>echo proxied-$((6*7))</AfterLoginCommands></Terminal></Connection>";
            try
            {
                EntryWindowTests.WithProgram("<Connections>" + string.Format(shell, "Proxied", "<ProxyType>Socks5</ProxyType>", port)
                    + string.Format(shell, "Http", $"<ProxyType>Http</ProxyType><ProxyUsername>u$(touch {log}-made)</ProxyUsername><ProxyPassword>proxy-pass</ProxyPassword>", ((IPEndPoint)httpProxy.LocalEndpoint).Port) + "</Connections>", () =>
                {
                    // The Proxied entry is opened only after ssh reports that its forwarding is
                    // listening.
                    Assert.True(SessionOpeningTests.WaitFor(() => File.ReadAllText(log).Contains("Local forwarding listening")), File.ReadAllText(log));
                    ActionManager.OpenConnection(ConnectionService.Connections.Single(c => c.Name == "Proxied"), OpenConnectionMode.Default);
                    var view = (SshShellEmbeddedView)EmbeddedViewManager.SessionViews.Single();
                    Assert.True(SessionOpeningTests.WaitFor(() => view.Text.Contains("proxied-42")), view.Text);
                    // ssh logs a dynamic-tcpip channel when a connection comes through its SOCKS
                    // forward, which shows the session took that path.
                    Assert.Contains("dynamic-tcpip", File.ReadAllText(log));
                    view.Close();

                    string message = null;
                    // The Http entry's connection fails once the proxy refuses it; the message
                    // dialog's text is recorded and the dialog answered.
                    LoginPromptTests.Answer<MessageDialog>(dialog => { message = dialog.Text; dialog.Respond(ResponseType.Ok); });
                    ActionManager.OpenConnection(ConnectionService.Connections.Single(c => c.Name == "Http"), OpenConnectionMode.Default);
                    Assert.True(SessionOpeningTests.WaitFor(() => message != null));
                    Assert.False(File.Exists(log + "-made"));
                    // The second request only arrives if nc asked again after the 407, this time
                    // with its credentials.
                    Assert.True(requests.Wait(TimeSpan.FromSeconds(10)), "nc did not ask the proxy again with its user");
                    var authorization = Regex.Match(requests.Result[1], "Proxy-Authorization: Basic (\\S+)").Groups[1].Value;
                    // The Basic credentials decode to user:password, with the user exactly as
                    // configured and its $(…) left as text.
                    Assert.Equal($"u$(touch {log}-made):proxy-pass", Encoding.ASCII.GetString(Convert.FromBase64String(authorization)));
                });
            }
            finally
            {
                // The forward is killed, the listener stopped and both files removed even when an
                // assertion fails.
                proxy.Kill();
                httpProxy.Stop();
                File.Delete(log);
                File.Delete(log + "-made");
            }
        }
    }
}
