/*
 * Exercises the native VNC and RDP sessions directly and checks how a VNC entry stores its server
 * and chooses its connector. VncServer writes a password file with vncpasswd and starts Xtigervnc
 * on a free X display and TCP port. It blocks until that port accepts connections, builds
 * VNCConfiguration objects that point at it, and its Dispose ends the process and deletes the
 * file. VncServerFact skips tests when either tool is missing. FreePort is also used by the other
 * test classes to pick loopback ports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client.Business;
using Client.Business.Connectors;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The native sessions over the stand-in libraries (a VNC session against a TigerVNC server
    /// that the test starts on 127.0.0.1, an RDP session against a closed port) and how a VNC
    /// entry reaches its session.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// The password the server is started with; passing it, or another string, to Configuration
        /// gives a matching or a wrong login.
        /// </summary>
        private const string VncPassword = "vncsecret";

        [VncServerFact]
        public void VncSessionConnectsAndReceivesAFrame()
        {
            using (var server = new VncServer(VncPassword))
            {
                var updated = new ManualResetEventSlim();
                // The callback sets the event for any updated region, so the test thread can wait
                // for the first frame.
                var session = new VNCSession { Configuration = server.Configuration(VncPassword), RegionUpdated = (x, y, width, height) => updated.Set() };

                Assert.Equal(0, session.Connect());
                try
                {
                    // 320 x 240 matches the -geometry the server is started with.
                    Assert.Equal(new[] { 320, 240 }, new[] { session.Width, session.Height });
                    session.StartUpdateProcess();
                    // Asked for after StartUpdateProcess; a frame must arrive within 10 s.
                    Assert.True(updated.Wait(TimeSpan.FromSeconds(10)), "no frame came from the server");
                }
                finally
                {
                    session.Disconnect();
                }
            }
        }

        [VncServerFact]
        public void VncSessionWithAWrongPasswordFails()
        {
            using (var server = new VncServer(VncPassword))
            {
                var session = new VNCSession { Configuration = server.Configuration("wrong") };

                // With the wrong password, Connect returns -1 and the session is not left running.
                Assert.Equal(-1, session.Connect());
                Assert.False(session.IsRunning);
            }
        }

        [Fact]
        public void RdpSessionToAClosedPortGivesTheConnectError()
        {
            var session = new RDPSession
            {
                Width = 640,
                Height = 480,
                Configuration = new RDPConfiguration { Host = "127.0.0.1", Port = FreePort(), Username = "alice", Password = "secret".ToSecureString(), UseTLS = true, UseNLA = true },
            };

            // RDPHelper.GetConnectError turns Connect's result code into a ConnectError to
            // compare.
            Assert.Equal(ConnectError.CONNECT_FAILED, RDPHelper.GetConnectError(session.Connect()));
        }

        [Fact]
        public void VncEntriesKeepTheirServerInTheVncSectionAndOpenInATab()
        {
            var connection = new Connection { ConnectionType = ConnectionType.VNC };
            ConnectionTypeManager.SetHost(connection, "10.0.0.5:5901");
            ConnectionTypeManager.SetHostPassword(connection, "vncsecret");

            Assert.Equal(new object[] { "10.0.0.5", 5901, "vncsecret" }, new object[] { connection.VNC.Host, connection.VNC.Port, connection.VNC.Password });
            Assert.Equal(5901, connection.HostPort);

            // The type has no external client: an external opening still gives the tab's
            // connector, while RDP asked to open outside gets none.
            var factory = new ConnectorFactory();
            Assert.IsType<EmbeddedSessionConnector>(factory.ConnectorForConnectionTypeDescriptor(ConnectionTypeManager.Find(connection), false));
            Assert.Null(factory.ConnectorForConnectionTypeDescriptor(ConnectionTypeManager.Find(ConnectionType.RDPConfigured), false));
        }

        internal static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. It is read from LocalEndpoint and
            // the listener is stopped, so the port is returned free but not reserved.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A fact that is skipped, saying why, when the VNC server or its password tool is not
        /// installed (Debian packages tigervnc-standalone-server and tigervnc-tools).
        /// </summary>
        internal sealed class VncServerFactAttribute : FactAttribute
        {
            public VncServerFactAttribute()
            {
                // Either missing tool skips the fact, since the server cannot be started without a
                // password file.
                if (!File.Exists(VncServer.ServerPath) || !File.Exists(VncServer.PasswordToolPath))
                {
                    this.Skip = "Xtigervnc and vncpasswd are not installed (tigervnc-standalone-server, tigervnc-tools)";
                }
            }
        }

        /// <summary>
        /// A TigerVNC server of 320 x 240 on a free display, listening on 127.0.0.1 with a VNC
        /// password.
        /// </summary>
        internal sealed class VncServer : IDisposable
        {
            public const string PasswordToolPath = "/usr/bin/vncpasswd";

            public const string ServerPath = "/usr/bin/Xtigervnc";

            /// <summary>
            /// Created empty when the server object is built; the constructor fills it and Dispose
            /// deletes it.
            /// </summary>
            private readonly string passwordFile = Path.GetTempFileName();

            /// <summary>
            /// Chosen once per server and used both for -rfbport and in every Configuration.
            /// </summary>
            private readonly int port = FreePort();

            private readonly Process process;

            public VncServer(string password)
            {
                // With -f, vncpasswd reads the password from standard input and writes the
                // password file's contents to standard output, which is copied into the temp file.
                using (var tool = Process.Start(new ProcessStartInfo(PasswordToolPath, "-f") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false }))
                using (var file = File.Create(this.passwordFile))
                {
                    tool.StandardInput.WriteLine(password);
                    // Closing standard input ends the password input so the tool can finish; its
                    // output is copied before WaitForExit, so the tool cannot block on a full
                    // pipe.
                    tool.StandardInput.Close();
                    tool.StandardOutput.BaseStream.CopyTo(file);
                    tool.WaitForExit();
                }

                // Starts at display 70 and steps up past every display that has a lock file or a
                // socket. For example, with :70 and :71 in use, the server gets :72.
                var display = 70;
                while (File.Exists("/tmp/.X" + display + "-lock") || File.Exists("/tmp/.X11-unix/X" + display))
                {
                    display++;
                }

                // -localhost keeps the server on loopback, and VncAuth with the password file
                // makes every client give the password.
                this.process = Process.Start(new ProcessStartInfo(ServerPath, $":{display} -rfbport {this.port} -localhost -SecurityTypes VncAuth -PasswordFile {this.passwordFile} -geometry 320x240 -depth 24")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                });
                this.process.BeginErrorReadLine();
                this.process.BeginOutputReadLine();

                // Polls every 100 ms for up to 10 s, and fails at once if the server process has
                // exited.
                var deadline = DateTime.Now.AddSeconds(10);
                while (!this.Listens())
                {
                    Assert.True(DateTime.Now < deadline && !this.process.HasExited, "the VNC server did not start");
                    Thread.Sleep(100);
                }
            }

            public VNCConfiguration Configuration(string password)
            {
                // AuthenticationType and the ZRLE encoding are the same for every configuration;
                // only the password differs.
                return new VNCConfiguration { Host = "127.0.0.1", Port = this.port, Password = password.ToSecureString(), AuthenticationType = 2, Encoding = Daldevel.NativeSessions.Encoding.Zrle };
            }

            /// <summary>
            /// Stops the server with SIGTERM, so that it removes its display's lock and socket.
            /// </summary>
            public void Dispose()
            {
                // kill -TERM lets the server remove its lock and socket. If it has not exited
                // within 5 s, Process.Kill ends it.
                if (!this.process.HasExited)
                {
                    using (var kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + this.process.Id) { UseShellExecute = false }))
                    {
                        kill.WaitForExit();
                    }

                    if (!this.process.WaitForExit(5000))
                    {
                        this.process.Kill();
                    }
                }

                // Disposed even when the process had already exited by itself.
                this.process.Dispose();
                File.Delete(this.passwordFile);
            }

            private bool Listens()
            {
                try
                {
                    // A completed connect means the port accepts connections; a refused one throws
                    // SocketException, which gives false.
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, this.port);
                        return true;
                    }
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
