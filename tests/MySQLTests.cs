/*
 * Runs the MySQL data source's saving, logging and security calls against a live database server.
 * Every step goes through a newly opened instance from Open, so each assertion reads what the
 * database holds rather than what one instance kept in memory. The constructor swaps the
 * registered IUIService for a RecordingUI proxy and Dispose puts the earlier one back, so any
 * message the program shows while a test runs ends up in Calls for the test to check. MySQLFact
 * skips every test when the server settings are absent from the environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MySQL data source against the MariaDB server that .ci/run starts, reached through
    /// RDM_MYSQL_HOST, RDM_MYSQL_USER, RDM_MYSQL_PASSWORD and RDM_MYSQL_DATABASE (the login
    /// needs the rights to make users).
    /// </summary>
    public class MySQLTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the service
        /// registered before the recorder replaces it.
        /// </summary>
        private readonly IUIService previousUI = ServiceLocator.TryGet<IUIService>();

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with an
        /// empty Calls list.
        /// </summary>
        private readonly RecordingUI ui = new RecordingUI();

        public MySQLTests()
        {
            // The transparent proxy is typed as IUIService, and every call made on it is routed to
            // RecordingUI.Invoke.
            ServiceLocator.Register<IUIService>((IUIService)this.ui.GetTransparentProxy());
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, including failed ones, so the earlier UI
            // service is always restored.
            ServiceLocator.Register<IUIService>(this.previousUI);
        }

        [MySQLFact]
        public void EntriesAreSavedEditedAndDeleted()
        {
            // The random suffix keeps the name unique when several runs share one database.
            var server = new Connection { ID = Guid.NewGuid(), Name = "Server " + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionType.RDPConfigured, Host = "10.0.0.5" };
            var desktop = new Connection { ID = Guid.NewGuid(), Name = "Desktop", ConnectionType = ConnectionType.VNC, Host = "10.0.0.6" };
            // The test expects false when SaveConnection stores an ID the database did not hold,
            // and true further down when the same ID is saved again.
            Assert.Equal(false, Open().SaveConnection(server));
            Open().SaveConnection(desktop);
            // Each Open call builds a fresh instance, so this list comes from the database and not
            // from the instance that saved.
            Assert.Contains(Open().GetConnections(), c => c.ID == desktop.ID && c.Name == "Desktop");

            server.Name = "Server (renamed)";
            Assert.Equal(true, Open().SaveConnection(server));
            Assert.True(Open().DeleteConnection(desktop));

            var entries = Open().GetConnections();
            Assert.DoesNotContain(entries, c => c.ID == desktop.ID);
            // Single also proves the rename updated the existing row rather than adding a second
            // one with the same ID.
            var entry = Assert.Single(entries, c => c.ID == server.ID);
            Assert.Equal("Server (renamed)", entry.Name);
            Assert.Equal("10.0.0.5", entry.Host);
            // The test expects the saves to have left history rows keyed by the entry's ID.
            Assert.Contains(Open().Log.GetHistory(server.ID), h => h.ConnectionID == server.ID);
            // The desktop entry was already deleted, so this removes the only row the test still
            // leaves.
            Open().DeleteConnection(server);
        }

        [MySQLFact]
        public void ConnectionLogIsWrittenAndReadBack()
        {
            var entry = new Connection { ID = Guid.NewGuid(), Name = "Build box", ConnectionType = ConnectionType.Putty };
            // Both the open and the close go through this one instance.
            var dataSource = Open();
            var opened = new LogConnectionOpenedInfo(entry) { Message = "Opened", Comment = "Patching" };
            dataSource.Log.LogConnectionOpened(opened);
            // The close refers to the opened row through ResultID. The single row read back below
            // shows that the close completes that row instead of adding another.
            dataSource.Log.LogConnectionClosed(new LogConnectionClosedInfo(entry, opened.ResultID));

            // Filtering on this test's new ID keeps out rows that other tests or earlier runs left
            // behind.
            var row = Assert.Single(Open().Log.GetLog(new LogFilter { ConnectionID = entry.ID }));
            // ResultID holds the row's Guid as a string.
            Assert.Equal(new Guid(opened.ResultID), row.ID);
            Assert.Equal(ConnectionLogMessage.Open, row.MessageType);
            Assert.Equal("Build box", row.ConnectionName);
            Assert.Equal("Patching", row.Comment);
            Assert.NotNull(row.EndDateTime);
        }

        [MySQLFact]
        public void UserAndRoleAreCreatedAndChecked()
        {
            // The administrative login from the environment is the one that can create users and
            // roles.
            var admin = Open();
            var role = RoleEntity.Create();
            // The role name takes the first 8 hex characters of a new Guid, for example "Operators
            // 3f2a9c1b", so it is unique for each run.
            role.UserSecurity.Name = "Operators " + Guid.NewGuid().ToString("N").Substring(0, 8);
            role.UserAccount.FullName = role.UserSecurity.Name;
            Assert.Equal(SaveDataRowResult.Inserted, admin.Security.SaveRole(role, null, SaveRoleElement.All));

            var user = UserEntity.Create();
            // The name is "rdmt" plus 10 hex characters, 14 in all. Because the type is Sql, the
            // same name serves as a database login, which is opened below.
            user.UserSecurity.Name = "rdmt" + Guid.NewGuid().ToString("N").Substring(0, 10);
            user.UserSecurity.ServerUserType = ServerUserType.Sql;
            // CustomSecurity is stored as a serialized string. The role is attached by its ID in
            // CustomRoles, which the check after LoadSecurity reads back.
            user.UserSecurity.CustomSecurity = SerializationManager.SaveObjectToString(new CustomSecurity { CustomRoles = new[] { role.UserSecurity.ID } });
            var customData = new SecuritySubDataSource.SaveUserInfoAdvancedCustomData();
            try
            {
                // The password goes to SaveUser as a separate argument, not on the entity, and is
                // the one the new login is opened with below.
                Assert.Equal(SaveDataRowResult.Inserted, admin.Security.SaveUser(user, false, "Op-pass-1", customData, null, SaveUserElement.All));
                Assert.Contains(Open().Security.GetRoles(), r => r.UserSecurity.ID == role.UserSecurity.ID);

                // The new login opens the data source and is known as the user, with the role.
                var asUser = Open(user.UserSecurity.Name, "Op-pass-1");
                // LoadSecurity fills SecurityManager's static state from the given data source,
                // and the assertions that follow read that state.
                SecurityManager.LoadSecurity(asUser);
                Assert.Equal(user.UserSecurity.Name, SecurityManager.CurrentLoggedUserName);
                Assert.Equal(user.UserSecurity.ID, SecurityManager.UserInfoID);
                Assert.False(SecurityManager.IsAdministrator);
                Assert.Contains(role.UserSecurity.ID, SecurityManager.CustomSecurity.CustomRoles);
            }
            finally
            {
                // This runs even when an assertion failed, so the user's security state does not
                // carry into later tests.
                SecurityManager.LoadSecurity(null);
                // GetUser reads the stored user back before deleting it, instead of passing the
                // locally built entity.
                Assert.True(Open().Security.DeleteUser(Open().Security.GetUser(user.UserSecurity.ID)));
                Assert.True(Open().Security.DeleteRole(role));
            }

            Assert.DoesNotContain(Open().Security.GetUsers(), u => u.UserSecurity.ID == user.UserSecurity.ID);
            // Pooled connections opened as the user could otherwise be reused, so that no new
            // login would take place. Clearing every pool forces the next Open to authenticate
            // again.
            MySql.Data.MySqlClient.MySqlConnection.ClearAllPools();
            // Deleting the user is expected to have removed its database login as well, so this
            // login now fails.
            Assert.Throws<MySql.Data.MySqlClient.MySqlException>(() => Open(user.UserSecurity.Name, "Op-pass-1"));
        }

        [MySQLFact]
        public void DeletingADomainUserDropsItsMySQLLogin()
        {
            // The MySQL login of the domain user LAB\name is named name.
            var admin = Open();
            var login = "rdmw" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // The login is created directly on the server and has no user row in the program's
            // tables.
            admin.ExecuteNonQuery($"CREATE USER `{login}` IDENTIFIED BY 'Dom-pass-1'");
            var user = UserEntity.Create();
            // The part before the backslash is the domain, and only the part after it names the
            // login.
            user.UserSecurity.Name = @"LAB\" + login;
            // IntegratedSecurity set in CustomSecurity marks the user as a domain user.
            user.UserSecurity.CustomSecurity = SerializationManager.SaveObjectToString(new CustomSecurity { IntegratedSecurity = true });
            try
            {
                Assert.True(admin.Security.DeleteUser(user));
                // ExecuteScalar gives null when the query returns no row, which means the login is
                // gone from mysql.user.
                Assert.Null(admin.ExecuteScalar<object>($"select 1 from mysql.user where user = '{login}'"));
            }
            finally
            {
                // Drops the login whether or not the delete worked, and IF EXISTS avoids an error
                // when it already did.
                admin.ExecuteNonQuery($"DROP USER IF EXISTS `{login}`");
            }
        }

        [MySQLFact]
        public void WrongPasswordIsRefusedWithTheProgramsMessage()
        {
            // Kept so that the finally block can switch back to the data source that was active
            // before.
            var previous = DataSourceService.DataSource;
            // The right user name with a wrong password.
            var dataSource = Create(Environment.GetEnvironmentVariable("RDM_MYSQL_USER"), "not-the-password");
            try
            {
                // Changing fails, and the failure is reported through IUIService, so the recorder
                // captures the message checked below.
                Assert.False(DataSourceService.ChangeDataSource(dataSource));
            }
            finally
            {
                DataSourceService.ChangeDataSource(previous);
            }

            var host = Environment.GetEnvironmentVariable("RDM_MYSQL_HOST");
            // The recorder joins the method name and its arguments with spaces, so the expected
            // text is "ShowErrorMessage" followed by the message.
            Assert.Contains($"ShowErrorMessage Unable to connect to {host}: the user name or the password is incorrect.", this.ui.Calls);
        }

        internal static MySQLConnectionDataSource Create(string userName, string password)
        {
            // Only builds the settings and does not connect. Open is what initializes the data
            // source and logs in.
            return new MySQLConnectionDataSource
            {
                Name = "MySQL tests",
                Host = Environment.GetEnvironmentVariable("RDM_MYSQL_HOST"),
                Database = Environment.GetEnvironmentVariable("RDM_MYSQL_DATABASE"),
                UserName = userName,
                Password = password,
            };
        }

        /// <summary>
        /// A new instance of the data source, opened as the program opens it (its tables made
        /// on the first run).
        /// </summary>
        private static MySQLConnectionDataSource Open(string userName = null, string password = null)
        {
            // Null arguments fall back to the administrative credentials from the environment.
            var dataSource = Create(userName ?? Environment.GetEnvironmentVariable("RDM_MYSQL_USER"), password ?? Environment.GetEnvironmentVariable("RDM_MYSQL_PASSWORD"));
            // Initialize has to succeed before Login is called.
            Assert.True(dataSource.Initialize());
            dataSource.Login();
            return dataSource;
        }

        /// <summary>
        /// A test that needs the MariaDB server; skipped, saying why, when the environment names
        /// none.
        /// </summary>
        internal sealed class MySQLFactAttribute : FactAttribute
        {
            public MySQLFactAttribute()
            {
                // Collects every setting that is unset or empty, for example {
                // "RDM_MYSQL_PASSWORD" }, so that the skip message names all of them.
                var missing = new[] { "RDM_MYSQL_HOST", "RDM_MYSQL_USER", "RDM_MYSQL_PASSWORD", "RDM_MYSQL_DATABASE" }.Where(n => string.IsNullOrEmpty(Environment.GetEnvironmentVariable(n))).ToArray();
                if (missing.Length > 0)
                {
                    // A non-null Skip makes xUnit report the test as skipped with this text
                    // instead of running it.
                    this.Skip = "No MySQL server to test against: set " + string.Join(", ", missing) + " (.ci/run does, for the MariaDB it starts).";
                }
            }
        }

        /// <summary>
        /// An IUIService (or the interface given) that records each call ("Method arg1 arg2") and
        /// answers with what Answer gives, else with defaults.
        /// </summary>
        internal class RecordingUI : RealProxy
        {
            /// <summary>
            /// A null type means IUIService. Other tests can pass another interface to record that
            /// one instead.
            /// </summary>
            public RecordingUI(Type type = null) : base(type ?? typeof(IUIService))
            {
            }

            public List<string> Calls { get; } = new List<string>();

            /// <summary>
            /// By default every call is answered with null, so the fallback in Invoke picks the
            /// value.
            /// </summary>
            public Func<IMethodCallMessage, object> Answer { get; set; } = call => null;

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // The lock keeps appends from calls on different threads from interfering.
                lock (this.Calls)
                {
                    // A call such as ShowErrorMessage("x") is recorded as "ShowErrorMessage x".
                    // Convert.ToString turns a null argument into an empty string.
                    this.Calls.Add(string.Join(" ", new[] { call.MethodName }.Concat(call.InArgs.Select(a => Convert.ToString(a)))));
                }

                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // Answer's value takes precedence. When it gives null, a value-type result gets
                // its default (false for bool, 0 for int), because null cannot be unboxed to it,
                // while void and reference types get null.
                var value = this.Answer(call) ?? (returnType != typeof(void) && returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
                // Returns the value with no out arguments, passing on the call's context.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
