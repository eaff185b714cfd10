/*
 * Tests how an entry gets its credentials and its VPN as it is opened. Each test writes its
 * entries to an XML file through Use, which makes that file the current data source. A recording
 * proxy stands in for the user interface: list dialogs are answered by the replaceable pick
 * function and logged in lists, and every other call returns null. Each test resolves the entry
 * read back through FindConnection, so what is checked is what the data source stored. Dispose
 * restores the earlier data source and interface and deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using OtpNet;
using PasswordManagerAccess.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Credential resolvers and VPN openers, through the entries of a data source as an entry is
    /// opened (ConnectionService.Prepare / BeginOpenConnection).
    /// </summary>
    public class CredentialResolverTests : IDisposable
    {
        /// <summary>
        /// An entry whose CredentialConnectionID holds this value takes the credentials of the
        /// group it sits in, as AnEntryTakesTheCredentialsOfItsParent shows.
        /// </summary>
        private const string ParentCredentialID = "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-credentials-" + Guid.NewGuid().ToString("N"));

        private readonly BaseConnectionDataSource previousDataSource = DataSourceService.DataSource;

        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();

        /// <summary>
        /// Its Calls log records each interface call as text, such as "ShowMessage " followed by
        /// the message, and its Answer function decides each result.
        /// </summary>
        private readonly MySQLTests.RecordingUI ui = new MySQLTests.RecordingUI();

        /// <summary>
        /// Holds one array per list dialog shown, in order, with the items exactly as they were
        /// displayed.
        /// </summary>
        private readonly List<string[]> lists = new List<string[]>();

        /// <summary>
        /// Returns -1, the index of no item, until a test supplies its own choice.
        /// </summary>
        private Func<string[], int> pick = items => -1;

        public CredentialResolverTests()
        {
            // The user interface of the tests picks in a list what pick says and runs what it is
            // asked to wait for; every other dialog is cancelled.
            this.ui.Answer = call =>
            {
                if (call.MethodName == nameof(IUIService.ShowSelectListItem))
                {
                    this.lists.Add((string[])call.Args[1]);
                    return this.pick((string[])call.Args[1]);
                }

                // The action is taken from the last argument, so its position among the arguments
                // does not matter.
                if (call.MethodName == nameof(IUIService.ShowWaitProgress) && call.Args.Last() is Action action)
                {
                    action();
                }

                return null;
            };
            Directory.CreateDirectory(this.folder);
            ServiceLocator.Register((IUIService)this.ui.GetTransparentProxy());
        }

        public void Dispose()
        {
            DataSourceService.ChangeDataSource(this.previousDataSource);
            // The interface is put back only when one was registered before, so null is never
            // registered.
            if (this.previousUI != null)
            {
                ServiceLocator.Register(this.previousUI);
            }

            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void CredentialTypeManagerListsTheCredentialTypesWithTheirResolvers()
        {
            // Each credential type has only one descriptor, because the count of types equals the
            // count of distinct types.
            var types = CredentialTypeManager.Descriptors.Select(d => d.ConnectionType).ToArray();
            Assert.Equal(types.Length, types.Distinct().Count());
            Assert.Contains(CredentialResolverConnectionType.None, types);
            Assert.Contains(CredentialResolverConnectionType.OTPSecretKey, types);
            Assert.Contains(CredentialResolverConnectionType.PasswordList, types);
            Assert.Contains(CredentialResolverConnectionType.OnePassword, types);
            Assert.Contains(CredentialResolverConnectionType.DaldevelHub, types);
            Assert.IsType<CredentialOTPResolver>(CredentialTypeManager.GetResolver(new CredentialsConnection { CredentialType = CredentialResolverConnectionType.OTPSecretKey }));
            Assert.True(CredentialTypeManager.IsSupported(CredentialResolverConnectionType.PasswordList, null));
            Assert.False(CredentialTypeManager.IsSupported(CredentialResolverConnectionType.Dashlane, null));
        }

        [Fact]
        public void AnEntryTakesTheCredentialsOfItsParent()
        {
            // The child sits in the parent's group because both carry the path "Servers", which is
            // also the parent's name.
            var parent = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Group, Name = "Servers", Group = "Servers" };
            parent.HostUserName = "admin";
            parent.HostDomain = "CORP";
            parent.HostPassword = "parent-secret";
            var child = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Child", Group = "Servers", CredentialConnectionID = ParentCredentialID };
            this.Use(parent, child);

            // External mode resolves the credentials of the entry read back from the data source.
            // The returned entry then carries the parent's user, domain and password.
            var prepared = ConnectionService.Prepare(ConnectionService.FindConnection(child.ID), credentialResolveMode: CredentialResolveMode.External);

            Assert.Equal("admin", prepared.HostUserName);
            Assert.Equal("CORP", prepared.HostDomain);
            Assert.Equal("parent-secret", prepared.HostPassword);
        }

        [Fact]
        public void AnEntryTakesTheCredentialsOfTheCredentialEntryItLinks()
        {
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credential, Name = "Administrator" };
            credential.HostUserName = "root";
            credential.HostPassword = "linked-secret";
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Server", CredentialConnectionID = credential.ID.ToString() };
            this.Use(credential, entry);

            var prepared = ConnectionService.Prepare(ConnectionService.FindConnection(entry.ID), credentialResolveMode: CredentialResolveMode.External);

            Assert.Equal("root", prepared.HostUserName);
            Assert.Equal("linked-secret", prepared.HostPassword);
            // Once resolved, the returned entry no longer points at a credential entry.
            Assert.True(string.IsNullOrEmpty(prepared.CredentialConnectionID));

            // A user name holding the host of the entry using the credential gets that host.
            credential.HostUserName = "$LINKED_OWNER_HOST$\\root";
            entry.Host = "server01";
            // Use runs again so the data source is rebuilt from the edited objects before
            // resolving.
            this.Use(credential, entry);
            Assert.Equal("server01\\root", ConnectionService.Prepare(ConnectionService.FindConnection(entry.ID), credentialResolveMode: CredentialResolveMode.External).HostUserName);
        }

        [Fact]
        public void AnEntryTakesTheAccountPickedInAPasswordList()
        {
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credential, Name = "Shared accounts" };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.PasswordList;
            credential.Credentials.PasswordList = new[]
            {
                new PasswordListItem { Id = "1", User = "alice", Password = "a-secret" },
                new PasswordListItem { Id = "2", User = "bob", Domain = "LAB", Password = "b-secret", Description = "Lab" }
            };
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Lab server", CredentialConnectionID = credential.ID.ToString() };
            this.Use(credential, entry);
            // Chooses the item that begins with "bob", which is index 1 in the list checked below.
            this.pick = items => Array.FindIndex(items, i => i.StartsWith("bob"));

            var prepared = ConnectionService.Prepare(ConnectionService.FindConnection(entry.ID), credentialResolveMode: CredentialResolveMode.External);

            // Exactly one list was shown. An item with a description shows it in parentheses, as
            // in "bob (Lab)", and one without shows the user alone, as in "alice".
            Assert.Equal(new[] { "alice", "bob (Lab)" }, this.lists.Single());
            Assert.Equal("bob", prepared.HostUserName);
            Assert.Equal("LAB", prepared.HostDomain);
            Assert.Equal("b-secret", prepared.HostPassword);
        }

        [Fact]
        public void AnOtpSecretGivesTheCodeOfTheTimeAsThePassword()
        {
            // RFC 6238's SHA-1 key ("12345678901234567890"): at 59 seconds the 8-digit code is
            // 94287082, whose last six digits are the 6-digit code.
            const string key = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ";
            Assert.Equal("287082", OtpHelper.Generate(key, 30, OTPHashAlgorithm.Sha1, OTPCodeSize.Six, new DateTime(1970, 1, 1, 0, 0, 59, DateTimeKind.Utc)).Code);

            // The same key, stored on a credential entry, then gives its current code as the
            // entry's password.
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credential, Name = "OTP" };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.OTPSecretKey;
            credential.Credentials.OTPKey = key;
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Server", CredentialConnectionID = credential.ID.ToString() };
            this.Use(credential, entry);

            var totp = new Totp(Base32Encoding.ToBytes(key));
            // The code is computed both before and after Prepare, because a 30-second step may end
            // between the two; the password must match one of them.
            var before = totp.ComputeTotp(DateTime.UtcNow);
            var password = ConnectionService.Prepare(ConnectionService.FindConnection(entry.ID), credentialResolveMode: CredentialResolveMode.External).HostPassword;
            Assert.Contains(password, new[] { before, totp.ComputeTotp(DateTime.UtcNow) });
        }

        [Fact]
        public void AnEntryTakesAnItemOfAPasswordManagerAndAnItemThatIsGoneIsReported()
        {
            var keychain = Path.Combine(this.folder, "Personal.agilekeychain");
            // Writes a vault file holding one item, "item-1", under the same password that the
            // credential entry gives below.
            LocalVaultFile.Save(Path.Combine(keychain, "keychain.json"), "master", new[]
            {
                new LocalVault { Id = "v1", Name = "Personal", Items = { new LocalVaultItem { Id = "item-1", Name = "Router", Secret = new LocalVaultSecret { Username = "netadmin", Password = "router-secret" } } } }
            });
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credential, Name = "1Password" };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.OnePassword;
            credential.Credentials.OnePasswordDatabase = keychain;
            credential.Credentials.OnePasswordDatabasePassword = "master";
            credential.Credentials.OnePasswordUuid = "item-1";
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Router", CredentialConnectionID = credential.ID.ToString() };
            this.Use(credential, entry);

            // Resolved through the vault, the item's username and password become the entry's.
            var prepared = ConnectionService.Prepare(ConnectionService.FindConnection(entry.ID), credentialResolveMode: CredentialResolveMode.External);
            Assert.Equal("netadmin", prepared.HostUserName);
            Assert.Equal("router-secret", prepared.HostPassword);

            // An ID that no vault item has makes ResolveCredentials return null and show exactly
            // one message, the resource text about a deleted entry. Any other message call would
            // fail the check.
            credential.Credentials.OnePasswordUuid = "item-deleted";
            Assert.Null(CredentialTypeManager.ResolveCredentials(credential, entry, CredentialRepositoryDestination.ConnectionInformation, CredentialResolveMode.External));
            Assert.Equal(new[] { "ShowMessage " + MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted }, this.ui.Calls.Where(c => c.Contains("Message ")));
        }

        [Fact]
        public void ACustomVpnCommandRunsBeforeTheEntryOpensAndAfterItCloses()
        {
            var log = Path.Combine(this.folder, "vpn.log");
            var script = Path.Combine(this.folder, "vpn.sh");
            // The script appends its first argument to vpn.log as one line, so the log lists each
            // VPN call in order.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> '" + log + "'\n");
            // Marks the script executable and waits for chmod to finish before the entry is
            // opened.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.VNC, Name = "Behind the VPN" };
            entry.VPN.Mode = VPNMode.Enabled;
            entry.VPN.Application = VPNApplication.CustomVPN;
            entry.VPN.ExecutableFileName = script;
            entry.VPN.OpenArguments = "up";
            entry.VPN.CloseArguments = "down";
            this.Use(entry);

            // BeginOpenConnection runs the VPN command with its open arguments, "up", before the
            // entry opens.
            var opening = ConnectionService.BeginOpenConnection(ConnectionService.FindConnection(entry.ID), OpenConnectionMode.Embedded);
            Assert.True(opening.VpnResult.Opened);
            // The script runs in its own process, so the test waits for the line instead of
            // reading the log at once.
            Assert.Equal(new[] { "up" }, WaitForLines(log, 1));

            // Ending the open with a result marks the entry as opened.
            ConnectionService.EndOpenConnection(opening, new ConnectionResult(opening.Connection));
            Assert.True(OpenedConnectionService.IsOpened(entry));
            // Removing the entry from the opened entries closes the VPN, which runs the close
            // arguments "down" and adds the second line.
            OpenedConnectionManager.Remove(opening.Connection);

            Assert.False(OpenedConnectionService.IsOpened(entry));
            Assert.Equal(new[] { "up", "down" }, WaitForLines(log, 2));
        }

        private static string[] WaitForLines(string file, int count)
        {
            // Reads the file every 50 milliseconds for up to ten seconds and stops as soon as it
            // holds count lines. On timeout it returns what it last read, so the assertion reports
            // the lines actually written. For example, a count of 2 with only "up" written gives {
            // "up" } after ten seconds.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            string[] lines = new string[0];
            while (watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                if (lines.Length >= count)
                {
                    break;
                }

                System.Threading.Thread.Sleep(50);
            }

            return lines;
        }

        /// <summary>
        /// Makes an XML data source of the entries the current one.
        /// </summary>
        private void Use(params Connection[] connections)
        {
            // Every call builds a new XML data source on the same Connections.xml path, saves the
            // entries one by one and asserts that the switch succeeded.
            var dataSource = new XmlConnectionDataSource { Name = "Credentials", FileName = Path.Combine(this.folder, "Connections.xml") };
            foreach (var connection in connections)
            {
                dataSource.SaveConnection(connection);
            }

            Assert.True(DataSourceService.ChangeDataSource(dataSource));
        }
    }
}
