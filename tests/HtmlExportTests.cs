/*
 * Checks through HtmlExportManager.Export that an exported page escapes an entry's name and shows
 * its host and user name. It also checks the host password: in the cases tried, the password
 * appears in clear only when the parameters both ask for it and allow it unprotected. Each test
 * builds a fresh entry with CreateEntry and exports it as a one-item list. The service registered
 * in the constructor must be in place before Export runs.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The HTML export of entries (HtmlExportManager, through the registered IHtmlExportService
    /// that the entry types write their rows with).
    /// </summary>
    public class HtmlExportTests
    {
        /// <summary>
        /// Holds angle brackets, which HTML encoding changes, so the tests look for both the raw
        /// and the encoded form.
        /// </summary>
        private const string Password = "Pa$$w0rd-<42>";

        /// <summary>
        /// xUnit makes a new instance for every test, so the service is registered again before
        /// each one.
        /// </summary>
        public HtmlExportTests()
        {
            ServiceLocator.Register<IHtmlExportService>(new DefaultHtmlExportService());
        }

        private static Connection CreateEntry()
        {
            // The ampersand and angle brackets in the name test escaping: the first test expects
            // &amp;, &lt; and &gt; and no raw <Test>.
            var connection = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "Build & <Test> server" };
            connection.Host = "build01.example.com";
            connection.HostUserName = "builder";
            connection.HostPassword = Password;
            return connection;
        }

        [Fact]
        public void TheExportOfAnEntryHoldsItsNameAndHostButNotItsPassword()
        {
            var html = HtmlExportManager.Export(new List<Connection> { CreateEntry() }, "Export", new HtmlExportParameters());

            Assert.StartsWith("<!doctype html>", html);
            Assert.Contains("Build &amp; &lt;Test&gt; server", html);
            Assert.DoesNotContain("<Test>", html);
            Assert.Contains("build01.example.com", html);
            Assert.Contains("builder", html);
            Assert.Contains("<style", html);
            Assert.DoesNotContain(Password, html);
            // The encoded form is checked too, since an escaped password would not match the raw
            // one.
            Assert.DoesNotContain(Password.HtmlEncode(), html);
        }

        [Fact]
        public void ThePasswordIsWrittenOnlyWhenTheParametersAskForIt()
        {
            var clear = new HtmlExportParameters { IncludeConnectionPassword = true, AllowUnencryptedPassword = true };
            var html = HtmlExportManager.Export(new List<Connection> { CreateEntry() }, "Export", clear);
            Assert.Contains(Password.HtmlEncode(), html);

            // Asked for, but the export is protected by a password: the password is not there in
            // clear, and the page carries the script that decrypts protected values.
            var protectedParameters = new HtmlExportParameters { IncludeConnectionPassword = true, Password = "export key".ToSecureString() };
            html = HtmlExportManager.Export(new List<Connection> { CreateEntry() }, "Export", protectedParameters);
            Assert.DoesNotContain(Password, html);
            Assert.DoesNotContain(Password.HtmlEncode(), html);
            Assert.Contains("function decryptText", html);

            // Unprotected values allowed, but the password not asked for.
            html = HtmlExportManager.Export(new List<Connection> { CreateEntry() }, "Export", new HtmlExportParameters { AllowUnencryptedPassword = true });
            // Allowing unprotected values is not enough on its own, because
            // IncludeConnectionPassword stays false here.
            Assert.DoesNotContain(Password.HtmlEncode(), html);
        }
    }
}
