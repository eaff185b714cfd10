/*
 * Checks how $NAME$ variables and %NAME% environment variables in text are replaced, either from
 * an entry's own fields or from the option variables and the machine, and how an entry's remote
 * command settings decide where a command runs. Entries get their connection type first and their
 * fields afterwards, so values pass through the entry's properties. Tests that change shared
 * global state save it first and restore it in a finally block.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// $VARIABLES$ of entries (VariableManager) and where an entry's remote commands run
    /// (RemoteCommandManager), through real entries whose fields go through their descriptors.
    /// </summary>
    public class VariableTests
    {
        public VariableTests()
        {
            // xUnit builds a new instance for each test, so a ping service is registered through
            // the ServiceLocator before every test.
            ServiceLocator.Register<IPingService>(new DefaultPingService());
        }

        [Fact]
        public void VariablesOfAnEntryAreResolvedFromItsOtherFields()
        {
            var connection = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "$HOST$ as $USERNAME$" };
            connection.Host = "server01.example.com";
            connection.HostUserName = "admin";

            // $USERNAME$ resolves to HostUserName and $HOST$ to Host, while the text around the
            // variables, including the port, is kept.
            Assert.Equal("ssh admin@server01.example.com -p 3390", VariableManager.ReplaceVariables("ssh $USERNAME$@$HOST$ -p 3390", connection));
            // NameExpanded resolves the variables in Name the same way.
            Assert.Equal("server01.example.com as admin", connection.NameExpanded);
            // $HOST_WITHOUT_DOMAIN$ drops the domain part of the host, leaving its first label.
            Assert.Equal("server01", VariableManager.ReplaceVariables("$HOST_WITHOUT_DOMAIN$", connection));
        }

        [Fact]
        public void GlobalOptionAndEnvironmentVariablesAreResolvedWithoutAnEntry()
        {
            Environment.SetEnvironmentVariable("VARIABLE_TESTS_DIR", "/srv/share");
            var saved = OptionService.Options.VariablesArray;
            // Options are global and shared by every test, so the variable list is swapped here
            // and the saved one put back in the finally block.
            OptionService.Options.VariablesArray = new[] { new OptionVariable { Name = "$MY_SERVER$", Value = "files01" } };
            try
            {
                // With no entry, %VARIABLE_TESTS_DIR% comes from the process environment,
                // $MY_SERVER$ from the option variables and $MY_MACHINE_NAME$ from
                // Environment.MachineName.
                Assert.Equal("/srv/share/files01/" + Environment.MachineName, VariableManager.ExpandVariables("%VARIABLE_TESTS_DIR%/$MY_SERVER$/$MY_MACHINE_NAME$"));
            }
            finally
            {
                OptionService.Options.VariablesArray = saved;
            }
        }

        [Fact]
        public void UnknownVariablesAreLeftAsTheyAre()
        {
            var connection = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            connection.Host = "server01";

            // Only $HOST$ is known; the unknown $...$ and %...% names stay verbatim rather than
            // being emptied.
            Assert.Equal("$NOT_A_VARIABLE$ %NOT_AN_ENVIRONMENT_VARIABLE% server01", VariableManager.ReplaceVariables("$NOT_A_VARIABLE$ %NOT_AN_ENVIRONMENT_VARIABLE% $HOST$", connection));
        }

        [Fact]
        public void TheToolPasswordIsLeftUnresolvedWhenTheDataSourceDisablesPasswordVariables()
        {
            var connection = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            connection.Tools.UserName = "tooladmin";
            connection.Tools.Password = "tool-secret";
            var settings = ConnectionService.DataSourceSettings;
            var saved = settings.DisablePasswordVariable;
            settings.DisablePasswordVariable = true;
            try
            {
                // With password variables disabled, $TOOL_USERNAME$ still resolves but
                // $TOOL_PASSWORD$ stays as literal text.
                Assert.Equal("tooladmin $TOOL_PASSWORD$", VariableManager.ReplaceVariables("$TOOL_USERNAME$ $TOOL_PASSWORD$", connection));
            }
            finally
            {
                settings.DisablePasswordVariable = saved;
            }
        }

        [Fact]
        public void RemoteCommandsOfAnEntryWithItsOwnProxyServerRunThereUnlessNoHostAccountIsGiven()
        {
            var connection = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            connection.Host = "server01";
            connection.RemoteCommand.Mode = RemoteCommandMode.CustomProxyServer;
            connection.RemoteCommand.CustomProxyServerHost = "127.0.0.1";
            connection.RemoteCommand.CustomProxyServerPort = 8090;

            Assert.True(RemoteCommandManager.SupportsRemoteCommands(connection));
            // With its own proxy server set, a command runs remotely only when the context carries
            // a host user name; a context built from the entry alone runs it locally.
            Assert.True(RemoteCommandManager.CommandWillBeExecutedRemotely(connection, new ConnectionContext(connection) { HostUsername = "admin" }));
            Assert.False(RemoteCommandManager.CommandWillBeExecutedRemotely(connection, new ConnectionContext(connection)));
            // The nested initializer sets Mode on the entry's existing RemoteCommand object; in
            // Local mode the entry does not support remote commands.
            Assert.False(RemoteCommandManager.SupportsRemoteCommands(new Connection { ConnectionType = ConnectionType.RDPConfigured, RemoteCommand = { Mode = RemoteCommandMode.Local } }));
        }
    }
}
