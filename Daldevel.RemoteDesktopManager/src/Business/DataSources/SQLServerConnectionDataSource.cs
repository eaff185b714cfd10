using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A team data source kept in a database of a SQL Server (or SQL Azure): the server (its
    /// name, address or "host,port"), the database, and how to sign in (a SQL Server login,
    /// saved encrypted or asked at each start, or the Windows account). Opening it makes the
    /// database and its tables when they are missing; the tables are those of DatabaseScripts
    /// for ServerType.SQLServer, in schema dbo.
    /// </summary>
    [Serializable]
    public class SQLServerConnectionDataSource : DatabaseConnectionDataSource
    {
        private static readonly Regex goSeparator = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        public SQLServerConnectionDataSource()
        {
            this.CommandTimeout = 60;
        }

        public override Core.Graphics.IImage DashboardImageLarge => ImageResources.DashboardSQLServerLarge;

        public override Core.Graphics.IImage ImageLarge => ImageResources.DataSourceSQLServerLarge;

        public override Core.Graphics.IImage ImageSmall => ImageResources.DataSourceSQLServerSmall;

        /// <summary>
        /// The connection string of the current session: the login typed at the prompt when the
        /// password is asked each time (the prompt shows while none is held), the Windows
        /// account with integrated sign-in, else the saved login. Reading it sets
        /// ConnectionUserName and ConnectionPassword.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                this.ResolveCredentials();
                return this.BuildConnectionString(this.ResolvedDatabase, this.ConnectionUserName, this.ConnectionPassword.FromSecureString());
            }
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Team;

        public override DataSourceCategoryDetail DataSourceCategoryDetail => DataSourceCategoryDetail.Database;

        public override DataSourceType DataSourceType => DataSourceType.SQLServer;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.None;

        [XmlIgnore]
        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(this.Server) || string.IsNullOrWhiteSpace(this.Database);

        public override string Description => string.Format(MsgResources.SQLServerConnectionDataSourceDescriptionFormat, base.Description, this.ResolvedServer, this.ResolvedDatabase);

        /// <summary>
        /// The Windows domain of the login, for the Windows sign-in mode.
        /// </summary>
        [DefaultValue("")]
        public string Domain { get; set; } = string.Empty;

        /// <summary>
        /// Signs in with the Windows account of the program (LoginMode Integrated does too).
        /// </summary>
        [DefaultValue(false)]
        public bool IntegratedSecurity { get; set; }

        public override bool IsAdvancedDataSource => true;

        /// <summary>
        /// Whether entries moved to another vault remember the vault they came from (schema 397).
        /// </summary>
        public override bool IsOriginalRepositoryIDSupported => this.DatabaseVersion >= 397;

        /// <summary>
        /// Whether the database is the one of a data source server, whose vaults send
        /// notifications (see SQLServerSecuritySubDataSource).
        /// </summary>
        [DefaultValue(false)]
        public bool IsRDMSMode { get; set; }

        public override bool IsSystemAdministrator => this.Security.IsSystemAdministrator;

        [DefaultValue(SqlServerLoginMode.Sql)]
        public SqlServerLoginMode LoginMode { get; set; }

        /// <summary>
        /// The saved password; only its encrypted form (SafePassword) is kept in the data source
        /// list, and empty stays empty.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get => string.IsNullOrEmpty(this.SafePassword) ? string.Empty : EncryptionManager.DecryptBasic(this.SafePassword, Key());
            set => this.SafePassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key());
        }

        /// <summary>
        /// The database with its variables ($VARIABLE$ and environment) expanded.
        /// </summary>
        public string ResolvedDatabase => VariableManager.ExpandEnvironmentVariables(this.Database ?? string.Empty);

        /// <summary>
        /// The server with its variables expanded.
        /// </summary>
        public string ResolvedServer => VariableManager.ExpandEnvironmentVariables(this.Server ?? string.Empty);

        [DefaultValue("")]
        public string SafePassword { get; set; } = string.Empty;

        /// <summary>
        /// Where the database is kept: its server's name or address, with an instance
        /// ("host\instance") or a port ("host,1433").
        /// </summary>
        [DefaultValue("")]
        public string Server { get; set; } = string.Empty;

        /// <summary>
        /// The security part that decides in place of this data source's own which kinds of
        /// users it offers; none by default.
        /// </summary>
        [XmlIgnore]
        public SecuritySubDataSource SecurityManagerOverride { get; set; }

        public override ServerType ServerType => ServerType.SQLServer;

        /// <summary>
        /// Whether the server is a SQL Azure one (its name ends with .database.windows.net).
        /// </summary>
        public bool SqlAzure => this.ResolvedServer.IndexOf(".database.windows.net", StringComparison.OrdinalIgnoreCase) >= 0;

        public override string SQLTablePrefix => "dbo.";

        public override bool SupportDataSourceInfoHtml => true;

        public override string SvgName => SvgNames.SQLServer;

        public override string TypeName => "Microsoft SQL Server";

        /// <summary>
        /// The login name saved with the data source.
        /// </summary>
        [DefaultValue("")]
        public string User { get; set; } = string.Empty;

        internal override string SQLIsNullSyntax => "ISNULL";

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is SQLServerConnectionDataSource sqlServer)
            {
                sqlServer.Server = this.Server;
                sqlServer.Database = this.Database;
                sqlServer.User = this.User;
                sqlServer.Domain = this.Domain;
                sqlServer.SafePassword = this.SafePassword;
                sqlServer.IntegratedSecurity = this.IntegratedSecurity;
                sqlServer.LoginMode = this.LoginMode;
                sqlServer.IsRDMSMode = this.IsRDMSMode;
                sqlServer.AlwaysAskForPassword = this.AlwaysAskForPassword;
                sqlServer.ConnectionPassword = this.ConnectionPassword;
                sqlServer.CommandTimeout = this.CommandTimeout;
                sqlServer.AdvancedParameters = this.AdvancedParameters;
            }
        }

        /// <summary>
        /// Whether the password is that of the data source's own account of that name (the
        /// users kept only in the database, ServerUserType.None).
        /// </summary>
        public bool AuthenticateCustom(string userName, SecureString password)
        {
            var security = this.Security as SQLServerSecuritySubDataSource;
            var loginData = security?.GetUserLoginData(userName);
            return loginData != null && security.ValidateUserPassword(loginData, password);
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            this.Password = string.Empty;
        }

        public override IDbConnection CreateDbConnection(string connectionString)
        {
            return string.IsNullOrEmpty(connectionString) ? null : new SqlConnection(connectionString);
        }

        /// <summary>
        /// A connection for changing a principal: to master for a server login (isContained
        /// set, as the callers pass it for logins), else to the data source's database, where its
        /// contained users live.
        /// </summary>
        public new IDbConnection CreateDbConnection(bool isContained, int? connectTimeout = null)
        {
            return base.CreateDbConnection(isContained, connectTimeout);
        }

        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            this.SafePassword = string.Empty;
            this.AlwaysAskForPassword = true;
        }

        /// <summary>
        /// Runs the script one batch at a time (the batches are separated by GO lines).
        /// </summary>
        public override int ExecuteScript(string script, IDbConnection dbConnection)
        {
            return SplitBatches(script).Sum(batch => base.ExecuteScript(batch, dbConnection));
        }

        public override int ExecuteScript(string script, IDbTransaction dbTransaction)
        {
            return SplitBatches(script).Sum(batch => base.ExecuteScript(batch, dbTransaction));
        }

        public override string GetErrorMessageInformation()
        {
            return $"Server: {this.ResolvedServer}, database: {this.ResolvedDatabase}";
        }

        /// <summary>
        /// A server that refuses the login or can't be reached is told in the program's words;
        /// any other error goes to the error service.
        /// </summary>
        public override bool HandleLoadError(Exception ex)
        {
            var message = GetConnectErrorMessage(ex, this.ResolvedServer);
            if (message == null)
            {
                return base.HandleLoadError(ex);
            }

            LogManager.LogDebug(ex);
            UIService.ShowErrorMessage(message);
            return true;
        }

        /// <summary>
        /// Makes the database when the server has none of that name, and its tables when it has
        /// none yet (the start script, then every upgrade step, silently). A server that can't be
        /// reached or refuses the login throws (see HandleLoadError).
        /// </summary>
        public override bool Initialize()
        {
            base.Initialize();
            if (string.IsNullOrWhiteSpace(this.Server) || string.IsNullOrWhiteSpace(this.Database))
            {
                UIService.ShowValidationMessage(MsgResources.TheServerAndTheDatabaseAreRequired);
                return false;
            }

            using (var master = this.CreateDbConnection(true))
            {
                this.OpenConnection(master);
                var parameters = new[] { this.CreateParameter("@Name", this.ResolvedDatabase) };
                if (this.ExecuteScalar<object>("select db_id(?)", master, parameters) == null)
                {
                    this.ExecuteNonQuery($"CREATE DATABASE [{this.ResolvedDatabase.Replace("]", "]]")}]", master);
                }
            }

            var tableParameters = new[] { this.CreateParameter("@TableName", "DatabaseInfo") };
            if (this.ExecuteScalar("select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA = 'dbo' and TABLE_NAME = ?", tableParameters) == 0)
            {
                using (var dbConnection = this.CreateDbConnection())
                {
                    this.OpenConnection(dbConnection);
                    this.ExecuteScript(this.Upgrader.DBScriptInit, dbConnection);
                }

                return this.Upgrader.Upgrade(true, null);
            }

            return true;
        }

        public override void ResetCredentialCache()
        {
            base.ResetCredentialCache();
            SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// An empty text when the server accepts the connection string (the data source's by
        /// default) and its Connections table can be read; else why not.
        /// </summary>
        public override string TestConnection(string connectionString = null)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString ?? this.ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("select count(*) from dbo.Connections", connection))
                    {
                        command.ExecuteScalar();
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The program's message for a connection that failed because the server refused the
        /// login or could not be reached; null for any other error.
        /// </summary>
        internal static string GetConnectErrorMessage(Exception ex, string server)
        {
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is SqlException sqlException)
                {
                    // 18456: login failed; 18470/18487/18488: the account is disabled or its
                    // password expired. The others are the network errors of the client
                    // (no server, refused, timed out, unknown host).
                    if (new[] { 18456, 18470, 18487, 18488 }.Contains(sqlException.Number))
                    {
                        return string.Format(MsgResources.UnableToConnectToXTheUserNameOrPasswordIsIncorrect, server);
                    }

                    // The client's own network errors come with number 0 and the provider's error in
                    // the text: 25 (bad connection string), 26 (instance not found), 40 (could not
                    // open a connection).
                    if (new[] { -2, -1, 2, 35, 40, 53, 10060, 10061, 11001 }.Contains(sqlException.Number)
                        || new[] { "error: 25", "error: 26", "error: 40" }.Any(sqlException.Message.Contains))
                    {
                        return string.Format(MsgResources.UnableToConnectToXTheComputerCannotBeReached, server);
                    }
                }

                if (current is SocketException)
                {
                    return string.Format(MsgResources.UnableToConnectToXTheComputerCannotBeReached, server);
                }
            }

            return null;
        }

        internal override string InjectConnectionString(string connectionString, string database = null, int? timeout = null)
        {
            if (string.IsNullOrEmpty(connectionString) || (database == null && !timeout.HasValue))
            {
                return connectionString;
            }

            var builder = new SqlConnectionStringBuilder(connectionString);
            if (database != null)
            {
                builder.InitialCatalog = database;
            }

            if (timeout.HasValue)
            {
                builder.ConnectTimeout = Math.Max(1, timeout.Value);
            }

            return builder.ConnectionString;
        }

        internal override string SQLTop(int count = 1)
        {
            return $" TOP {count} ";
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new DatabaseAttachmentSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new SQLServerHandbookSubDataSource();
        }

        protected override InformationSubDataSource CreateInformationSubDataSource()
        {
            return new SQLServerInformationSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new SQLServerLogSubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new SQLServerSecuritySubDataSource();
        }

        protected override StateSubDataSource CreateStateSubDataSource()
        {
            return new SQLServerStateSubDataSource();
        }

        protected override TodoSubDataSource CreateTodoSubDataSource()
        {
            return new SQLServerTodoSubDataSource();
        }

        private static string Key()
        {
            return "<sqlserver-encryption-key>";
        }

        private static IEnumerable<string> SplitBatches(string script)
        {
            return goSeparator.Split(script ?? string.Empty).Where(batch => !string.IsNullOrWhiteSpace(batch));
        }

        private string BuildConnectionString(string database, string userName, string password)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = this.ResolvedServer,
                ApplicationName = ApplicationManager.ApplicationName,
            };
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }

            if (this.IntegratedSecurity || this.LoginMode == SqlServerLoginMode.Integrated || this.LoginMode == SqlServerLoginMode.ActiveDirectoryIntegrated)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = this.LoginMode == SqlServerLoginMode.Windows && !string.IsNullOrEmpty(this.Domain) ? this.Domain + "\\" + userName : userName ?? string.Empty;
                builder.Password = password ?? string.Empty;
            }

            return this.InjectAdvancedSettings(builder.ConnectionString);
        }

        /// <summary>
        /// The login of the session: the Windows account with integrated sign-in; asked when the
        /// password is to be asked each time (a cancel throws UserCancelConnectionException);
        /// else the saved one.
        /// </summary>
        private void ResolveCredentials()
        {
            var integrated = this.IntegratedSecurity || this.LoginMode == SqlServerLoginMode.Integrated || this.LoginMode == SqlServerLoginMode.ActiveDirectoryIntegrated;
            if (integrated)
            {
                this.ConnectionUserName = SecurityManager.CurrentWindowsUserName;
                return;
            }

            if (!this.ConnectionPassword.IsNullOrEmpty() && !string.IsNullOrEmpty(this.ConnectionUserName))
            {
                return;
            }

            if (this.AlwaysAskForPassword)
            {
                UIService.HideWaitProgress();
                var result = UIService.ShowSQLServerLogin(this.User, this.UserNameEditable || string.IsNullOrEmpty(this.User), this.ResolvedDatabase, this.Domain, false, false, false, false);
                if (result == null || result.Cancel)
                {
                    throw new UserCancelConnectionException();
                }

                this.ConnectionUserName = string.IsNullOrEmpty(result.UserName) ? this.User : result.UserName;
                this.ConnectionDomain = result.Domain;
                this.ConnectionPassword = result.Password.ToSecureString();
                return;
            }

            this.ConnectionUserName = this.User;
            this.ConnectionPassword = this.Password.ToSecureString();
        }
    }
}
