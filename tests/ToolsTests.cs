/*
 * Checks the password generator in every mode, the port generator against ports already used by
 * entries of an XML data source, and the update check against a local HTTP feed. The update check
 * runs in a separate AppDomain whose configuration file sets UpdateUrl. UpdateCheck is created in
 * that domain and reached by reference, and it records the user-interface calls through
 * MySQLTests.RecordingUI. Serve answers the feed's requests on a background thread until the
 * listener stops.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tools: the password generator, the port generator and the update check.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class ToolsTests
    {
        [Fact]
        public void PasswordGeneratorKindsGiveTheAskedLengthAndCharacterClasses()
        {
            foreach (var mode in EnumValues<PasswordGeneratorMode>())
            {
                // Each mode is tried 20 times because the output is random.
                for (var i = 0; i < 20; i++)
                {
                    var configuration = new PasswordConfiguration { Mode = mode, Length = 24, UseLowerCase = true, UseUpperCase = true, UseDigits = true, UseSymbols = false };
                    var password = PasswordGenerator.Generate(configuration);
                    Assert.Equal(24, password.Length);
                    if (mode == PasswordGeneratorMode.Hexadecimal)
                    {
                        // Hexadecimal mode only has to stay within HexadecimalDigits; the
                        // character-class checks below do not apply to it.
                        Assert.All(password, c => Assert.Contains(c, PasswordGenerator.HexadecimalDigits));
                        continue;
                    }

                    // With symbols off, every other mode gives only ASCII letters and digits, with
                    // at least one lowercase letter, one uppercase letter and one digit.
                    Assert.All(password, c => Assert.True(char.IsLetterOrDigit(c) && c < 128, mode + ": " + password));
                    Assert.Contains(password, char.IsLower);
                    Assert.Contains(password, char.IsUpper);
                    Assert.Contains(password, char.IsDigit);
                    if (mode == PasswordGeneratorMode.Readable)
                    {
                        // Readable mode also leaves out every character listed in LookAlikes.
                        Assert.DoesNotContain(password, c => PasswordGenerator.LookAlikes.IndexOf(c) >= 0);
                    }
                }
            }

            // Only the symbol class is enabled, so all 8 characters must come from Symbols.
            var symbols = PasswordGenerator.Generate(new PasswordConfiguration { Length = 8, UseLowerCase = false, UseUpperCase = false, UseDigits = false, UseSymbols = true });
            Assert.Equal(8, symbols.Length);
            Assert.All(symbols, c => Assert.Contains(c, PasswordGenerator.Symbols));
        }

        [Fact]
        public void PortGeneratorNeverGivesAnExcludedPortNorOneAnotherEntryUses()
        {
            var settings = TestSettings.Create(@"<Connections>
  <Connection><ConnectionType>VNC</ConnectionType><Name>Lab</Name><VNC><Port>50003</Port></VNC></Connection>
  <Connection><ConnectionType>VNC</ConnectionType><Name>Desk</Name><VNC><Port>50011</Port></VNC></Connection>
</Connections>");
            try
            {
                var file = Path.Combine(settings, "Daldevel", "RemoteDesktopManager", "Connections.xml");
                // Switches to an XML data source on the file TestSettings.Create wrote, so the
                // ports in its two VNC entries, 50003 and 50011, count as used.
                Assert.True(DataSourceService.ChangeDataSource(new XmlConnectionDataSource { Name = "Ports", FileName = file }));
                Assert.Equal(new[] { 50003, 50011 }, PortManager.GetPortsUsedByConnections());

                for (var i = 0; i < 20; i++)
                {
                    // The range 50000–50015 holds 16 ports. Leaving out the two excluded ports and
                    // the two used ones leaves 12 to choose from.
                    var ports = PortManager.RandomPorts(50000, 50015, false, false, false, new[] { 50001, 50002 });
                    Assert.Equal(PortManager.PortCount, ports.Length);
                    Assert.Equal(ports.Length, ports.Distinct().Count());
                    Assert.All(ports, p => Assert.InRange(p, 50000, 50015));
                    Assert.DoesNotContain(ports, p => p == 50001 || p == 50002 || p == 50003 || p == 50011);
                }

                // The ports of other entries are offered when asked for; min above max gives none.
                Assert.Equal(new[] { 50003 }, PortManager.RandomPorts(50003, 50003, false, false, true, null));
                Assert.Empty(PortManager.RandomPorts(50010, 50000, false, false, true, null));
            }
            finally
            {
                Directory.Delete(settings, true);
            }
        }

        [Fact]
        public void UpdateCheckFindsTheNewerVersionOnTheStandIn()
        {
            var port = SessionTests.FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // A background thread, so a serve loop that is still blocked cannot keep the
                // process alive.
                var serving = new Thread(() => Serve(listener)) { IsBackground = true };
                serving.Start();

                // The setting UpdateUrl points at the stand-in, in a domain whose configuration
                // file says so, as Client.exe.config does for the program.
                var config = Path.Combine(Path.GetTempPath(), "rdm-update-" + Guid.NewGuid().ToString("N") + ".config");
                File.WriteAllText(config, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration><appSettings><add key=""UpdateUrl"" value=""http://127.0.0.1:{port}/update"" /></appSettings></configuration>");
                // ApplicationBase is the current base folder, so the new domain loads the same
                // assemblies while reading its settings from the written config.
                var domain = AppDomain.CreateDomain("update-check", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    // CreateInstanceAndUnwrap returns a proxy: Run executes in the other domain
                    // and only its string array comes back.
                    var check = (UpdateCheck)domain.CreateInstanceAndUnwrap(typeof(UpdateCheck).Assembly.FullName, typeof(UpdateCheck).FullName);
                    // Exactly one call is expected: the newer version from version.txt, together
                    // with a history link built under UpdateUrl.
                    Assert.Equal(new[] { $"ShowUpdateAvailable 9.1.2.3 http://127.0.0.1:{port}/update/history.html" }, check.Run());
                }
                finally
                {
                    AppDomain.Unload(domain);
                    File.Delete(config);
                    // Stopping the listener makes the blocked GetContext throw, which ends Serve.
                    listener.Stop();
                }
            }
        }

        private static T[] EnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>
        /// The stand-in feed: version.txt gives 9.1.2.3, newer than the program.
        /// </summary>
        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // These exceptions come from a stopped or disposed listener and end the loop.
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                // Only /update/version.txt gets a 200 with the version; every other path gets a
                // 404.
                var found = context.Request.Url.AbsolutePath == "/update/version.txt";
                var body = Encoding.UTF8.GetBytes(found ? "9.1.2.3\n" : "not found");
                context.Response.StatusCode = found ? 200 : 404;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Runs the program's update check in its own domain, with a user interface that writes
        /// down what it is asked to show.
        /// </summary>
        public class UpdateCheck : MarshalByRefObject
        {
            public string[] Run()
            {
                var ui = new MySQLTests.RecordingUI();
                // The transparent proxy is registered as the UI service, so every call the update
                // check makes lands in ui.Calls.
                ServiceLocator.Register<IUIService>((IUIService)ui.GetTransparentProxy());
                // Waiting for the check to finish makes Calls complete before it is copied.
                UpdateService.CheckForUpdateAsync(false, false).Wait();
                return ui.Calls.ToArray();
            }
        }
    }
}
