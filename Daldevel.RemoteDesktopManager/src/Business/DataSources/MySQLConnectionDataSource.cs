using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Security;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources.MySQL;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using MySql.Data.MySqlClient;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A team data source kept in a schema of a MySQL (or MariaDB) server: the server's host and
    /// port, the schema, and the login (saved encrypted, or asked at each start). Opening it
    /// makes the schema and its tables when they are missing; the tables are those of
    /// DatabaseScripts for ServerType.MySQL.
    /// </summary>
    [Serializable]
    public class MySQLConnectionDataSource : DatabaseConnectionDataSource
    {
        public const int DefaultPort = 3306;

        public MySQLConnectionDataSource()
        {
            this.Port = DefaultPort;
            this.CommandTimeout = 60;
        }

        public override Core.Graphics.IImage DashboardImageLarge => ImageResources.DashboardMySQLLarge;

        public override Core.Graphics.IImage ImageLarge => ImageResources.DataSourceMySQLLarge;

        public override Core.Graphics.IImage ImageSmall => ImageResources.DataSourceMySQLSmall;

        /// <summary>
        /// The connection string of the current session: the login typed at the prompt when the
        /// password is asked each time (the prompt shows while none is held), else the saved one.
        /// Reading it sets ConnectionUserName and ConnectionPassword.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                this.ResolveCredentials();
                return this.BuildConnectionString(this.Database, this.ConnectionUserName, this.ConnectionPassword.FromSecureString());
            }
        }

        /// <summary>
        /// The schema that holds the data source's tables.
        /// </summary>
        public override string Database { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Team;

        public override DataSourceCategoryDetail DataSourceCategoryDetail => DataSourceCategoryDetail.Database;

        public override DataSourceType DataSourceType => DataSourceType.MySQL;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.None;

        [XmlIgnore]
        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(this.Host) || string.IsNullOrWhiteSpace(this.Database);

        public override string Description => string.Format(MsgResources.MySQLConnectionDataSourceDescriptionFormat, base.Description, this.Host, this.Database);

        /// <summary>
        /// The name or address of the server.
        /// </summary>
        [DefaultValue("")]
        public string Host { get; set; } = string.Empty;

        /// <summary>
        /// Signs in with the Windows account (the server's authentication_windows plugin)
        /// instead of a user name and password.
        /// </summary>
        [DefaultValue(false)]
        public bool IntegratedSecurity { get; set; }

        public override bool IsAdvancedDataSource => true;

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

        [DefaultValue(DefaultPort)]
        public int Port { get; set; }

        [DefaultValue("")]
        public string SafePassword { get; set; } = string.Empty;

        public override ServerType ServerType => ServerType.MySQL;

        public override bool SupportDataSourceInfoHtml => true;

        public override string SvgName => SvgNames.MySQL;

        public override string TypeName => "MySQL";

        /// <summary>
        /// The login name saved with the data source.
        /// </summary>
        [DefaultValue("")]
        public string UserName { get; set; } = string.Empty;

        internal override string SQLGetUtcDate => "UTC_TIMESTAMP(3)";

        internal override string SQLIsNullSyntax => "IFNULL";

        internal override string SQLNewGuid => "UUID()";

        /// <summary>
        /// MySQL declares no variables in a batch: a declaration line of the shared statements
        /// becomes a comment, and the variable is a session variable (null until set).
        /// </summary>
        internal override string SQLVariableDeclare => "-- ";

        protected override string SQLConcatSeparator => ",";

        protected override string SQLServerCurrentVersion => "(select ID from versioning)";

        /// <summary>
        /// The MySQL login name of a Windows account: "DOMAIN\user" and "user@domain" give
        /// "user", cut to the 32 characters a MySQL login name may have.
        /// </summary>
        public static string GetMySqlUserNameFromDomainName(string domainName)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return domainName;
            }

            var name = domainName;
            var backslash = name.LastIndexOf('\\');
            if (backslash >= 0)
            {
                name = name.Substring(backslash + 1);
            }

            var at = name.IndexOf('@');
            if (at > 0)
            {
                name = name.Substring(0, at);
            }

            return name.Length > 32 ? name.Substring(0, 32) : name;
        }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is MySQLConnectionDataSource mySQL)
            {
                mySQL.Host = this.Host;
                mySQL.Port = this.Port;
                mySQL.Database = this.Database;
                mySQL.UserName = this.UserName;
                mySQL.SafePassword = this.SafePassword;
                mySQL.IntegratedSecurity = this.IntegratedSecurity;
                mySQL.AlwaysAskForPassword = this.AlwaysAskForPassword;
                mySQL.ConnectionPassword = this.ConnectionPassword;
                mySQL.CommandTimeout = this.CommandTimeout;
                mySQL.AdvancedParameters = this.AdvancedParameters;
            }
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            this.Password = string.Empty;
        }

        public override IDbConnection CreateDbConnection(string connectionString)
        {
            return string.IsNullOrEmpty(connectionString) ? null : new MySqlConnection(connectionString);
        }

        /// <summary>
        /// A connection to another schema of the same server with the session's login: null for
        /// the data source's own schema, empty for none (to make the schema).
        /// </summary>
        public IDbConnection CreateDbConnection(string schema, int? connectTimeout = null)
        {
            var connectionString = this.ConnectionString;
            if (schema != null)
            {
                connectionString = this.BuildConnectionString(schema, this.ConnectionUserName, this.ConnectionPassword.FromSecureString());
            }

            connectionString = this.InjectConnectionString(connectionString, null, connectTimeout);
            return string.IsNullOrEmpty(connectionString) ? null : new MySqlConnection(connectionString);
        }

        /// <summary>
        /// The row version (the versioning counter, a BIGINT) from its 8 bytes, most significant
        /// first.
        /// </summary>
        public override object ConvertVersionFromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length != 8)
            {
                return 0L;
            }

            long value = 0;
            foreach (var b in bytes)
            {
                value = (value << 8) | b;
            }

            return value;
        }

        /// <summary>
        /// The row version as 8 bytes, most significant first, so that versions compare as the
        /// SQL Server ones do; MinVersion for none.
        /// </summary>
        public override byte[] ConvertVersionToBytes(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return MinVersion;
            }

            var number = Convert.ToInt64(value);
            var bytes = new byte[8];
            for (var i = 7; i >= 0; i--)
            {
                bytes[i] = (byte)(number & 0xFF);
                number >>= 8;
            }

            return bytes;
        }

        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            this.SafePassword = string.Empty;
            this.AlwaysAskForPassword = true;
        }

        public override string GetErrorMessageInformation()
        {
            return $"Host: {this.Host}:{this.Port}, schema: {this.Database}";
        }

        public override string GetSchemaXml()
        {
            return MySQLHelper.GetDatabaseSchema(this.ConnectionString);
        }

        /// <summary>
        /// A server that refuses the login or can't be reached is told in the program's words;
        /// any other error goes to the error service.
        /// </summary>
        public override bool HandleLoadError(Exception ex)
        {
            var message = GetConnectErrorMessage(ex, this.Host);
            if (message == null)
            {
                return base.HandleLoadError(ex);
            }

            LogManager.LogDebug(ex);
            UIService.ShowErrorMessage(message);
            return true;
        }

        /// <summary>
        /// Makes the schema when the server has none of that name, and its tables when it has
        /// none yet (the start script, then every upgrade step, silently). A server that can't be
        /// reached or refuses the login throws (see HandleLoadError).
        /// </summary>
        public override bool Initialize()
        {
            base.Initialize();
            if (string.IsNullOrWhiteSpace(this.Host) || string.IsNullOrWhiteSpace(this.Database))
            {
                UIService.ShowValidationMessage(MsgResources.TheHostAndTheSchemaAreRequired);
                return false;
            }

            this.ResolveCredentials();
            var serverConnectionString = this.BuildConnectionString(string.Empty, this.ConnectionUserName, this.ConnectionPassword.FromSecureString());
            using (var connection = new MySqlConnection(serverConnectionString))
            {
                // Opening here first gives the server's refusal before anything else is tried.
                connection.Open();
            }

            if (!MySQLHelper.SchemaExists(this.Database, serverConnectionString))
            {
                MySQLHelper.CreateSchema(this.Database, serverConnectionString);
            }

            if (!this.TableExists("DatabaseInfo"))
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
            MySqlConnection.ClearAllPools();
        }

        /// <summary>
        /// An empty text when the server accepts the connection string (the data source's by
        /// default) and its Connections table can be read; else why not.
        /// </summary>
        public override string TestConnection(string connectionString = null)
        {
            return MySQLHelper.TestSchemaConnection(connectionString ?? this.ConnectionString);
        }

        /// <summary>
        /// The program's message for a connection that failed because the server refused the
        /// login or could not be reached; null for any other error.
        /// </summary>
        internal static string GetConnectErrorMessage(Exception ex, string host)
        {
            var mySqlException = FindMySqlException(ex);
            if (mySqlException == null)
            {
                return null;
            }

            // 1045: access denied (user or password); 1044: no access to the schema; 1042: no
            // host reached.
            switch (mySqlException.Number)
            {
                case 1044:
                case 1045:
                    return string.Format(MsgResources.UnableToConnectToXTheUserNameOrPasswordIsIncorrect, host);
                case 1042:
                    return string.Format(MsgResources.UnableToConnectToXTheComputerCannotBeReached, host);
            }

            return mySqlException.InnerException is MySqlException inner && inner.Number == 1045
                ? string.Format(MsgResources.UnableToConnectToXTheUserNameOrPasswordIsIncorrect, host)
                : null;
        }

        internal override string InjectConnectionString(string connectionString, string database = null, int? timeout = null)
        {
            if (string.IsNullOrEmpty(connectionString) || (database == null && !timeout.HasValue))
            {
                return connectionString;
            }

            var builder = new MySqlConnectionStringBuilder(connectionString);
            if (database != null)
            {
                builder.Database = database;
            }

            if (timeout.HasValue)
            {
                builder.ConnectionTimeout = (uint)Math.Max(1, timeout.Value);
            }

            return builder.ConnectionString;
        }

        internal override string SQLLimit(int count = 1)
        {
            return $" LIMIT {count}";
        }

        public override string SQLGetDateAdd(string datepart, int number, string dateString)
        {
            return $"DATE_ADD({dateString}, INTERVAL {number} {datepart})";
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new MySQLAttachmentSubDataSource();
        }

        protected override IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
        {
            return new MySqlDataAdapter { SelectCommand = dbCommand as MySqlCommand };
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new MySQLHandbookSubDataSource();
        }

        protected override InformationSubDataSource CreateInformationSubDataSource()
        {
            return new MySQLInformationSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new MySQLLogSubDataSource();
        }

        protected override IDbDataParameter CreateParameter()
        {
            return new MySqlParameter();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new MySQLSecuritySubDataSource();
        }

        protected override StateSubDataSource CreateStateSubDataSource()
        {
            return new MySQLStateSubDataSource();
        }

        protected override TodoSubDataSource CreateTodoSubDataSource()
        {
            return new MySQLTodoSubDataSource();
        }

        /// <summary>
        /// Writes the entry as the shared update does. With vaults, an entry whose vault changes
        /// is moving: the cache ID is renewed, its newest history row is marked 'M' and its
        /// history and log rows follow it to the new vault (the shared update does this in a
        /// SQL Server batch).
        /// </summary>
        protected override void UpdateConnection(Connection connection, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID)
        {
            if (!this.IsAdvancedDataSource || this.Security == null || !this.Security.IsRepositorySupported)
            {
                base.UpdateConnection(connection, dbTransaction, provider, repositoryID);
                return;
            }

            connection.SerializationMode = SerializationMode.Legacy;
            var data = provider.Encrypt(this, connection);
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var newRepositoryID = this.GetRepositoryID(connection, repositoryID);
            var defaultRepositoryID = this.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID);
            var moving = this.ExecuteScalar<object>(
                "select 1 from Connections where ID = ? and IFNULL(RepositoryID, ?) = IFNULL(?, ?)",
                dbTransaction,
                new[]
                {
                    this.CreateParameter("@ID", this.GetGuidValue(connection.ID)),
                    this.CreateParameter("@DefaultRepositoryID", defaultRepositoryID),
                    this.CreateParameter("@RepositoryID", newRepositoryID),
                    this.CreateParameter("@DefaultRepositoryID2", defaultRepositoryID),
                }) == null;

            var securityGroup = (object)connection.SecurityGroup;
            if (securityGroup.ToGuid() == Guid.Empty)
            {
                securityGroup = DBNull.Value;
            }

            var sql = "update Connections set Data = ?, SecurityGroup = ?, Name = ?, ConnectionType = ?, ConnectionSubType = ?, GroupName = ?, MetaData = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ?, UnsafePassword = ?{PERMISSION_CHANGED}, RepositoryID = ? where ID = ?";
            var parameters = new List<IDbDataParameter>
            {
                this.CreateParameter("@Data", data),
                this.CreateParameter("@SecurityGroup", securityGroup),
                this.CreateParameter("@Name", connection.Name),
                this.CreateParameter("@ConnectionType", connection.ConnectionType),
                this.CreateParameter("@ConnectionSubType", connection.ConnectionSubType),
                this.CreateParameter("@GroupName", connection.Group),
                this.CreateParameter("@MetaData", RDMOBusinessHelper.GetMetaDataString(connection)),
                this.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                this.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
            };
            this.SetUnsafePasswordParameter(connection, parameters);
            if (this.Security.IsPermissionChangedSupported && connection.PermissionChanged)
            {
                sql = sql.Replace("{PERMISSION_CHANGED}", ", PermissionCacheID = ?");
                parameters.Add(this.CreateParameter("@PermissionCacheID", this.GetGuidValue(Guid.NewGuid())));
            }
            else
            {
                sql = sql.Replace("{PERMISSION_CHANGED}", string.Empty);
            }

            parameters.Add(this.CreateParameter("@RepositoryID", newRepositoryID));
            parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));
            this.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());

            if (!moving)
            {
                return;
            }

            this.ExecuteNonQuery($"update DatabaseInfo set ConnectionCacheID = {this.SQLNewGuid}", dbTransaction);
            var historyID = this.ExecuteScalar("select IFNULL(max(ID), 0) from ConnectionHistory where ConnectionID = ?", dbTransaction, new[] { this.CreateParameter("@ID", this.GetGuidValue(connection.ID)) });
            if (historyID > 0)
            {
                this.ExecuteNonQuery("update ConnectionHistory set HistoryType = 'M' where ID = ?", dbTransaction, new[] { this.CreateParameter("@HistoryID", historyID) });
            }

            this.ExecuteNonQuery("update ConnectionHistory set RepositoryID = ? where ConnectionID = ?", dbTransaction, new[] { this.CreateParameter("@RepositoryID", newRepositoryID), this.CreateParameter("@ID", this.GetGuidValue(connection.ID)) });
            this.ExecuteNonQuery("update ConnectionLog set RepositoryID = ? where ConnectionID = ?", dbTransaction, new[] { this.CreateParameter("@RepositoryID", newRepositoryID), this.CreateParameter("@ID", this.GetGuidValue(connection.ID)) });
        }

        private static MySqlException FindMySqlException(Exception ex)
        {
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is MySqlException mySqlException)
                {
                    return mySqlException;
                }
            }

            return null;
        }

        private static string Key()
        {
            return "<mysql-encryption-key>";
        }

        private string BuildConnectionString(string schema, string userName, string password)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = this.Host ?? string.Empty,
                Port = (uint)(this.Port > 0 ? this.Port : DefaultPort),
                // The shared statements keep values in session variables (@HistoryID).
                AllowUserVariables = true,
                CharacterSet = "utf8mb4",
                DefaultCommandTimeout = (uint)Math.Max(0, this.CommandTimeout),
            };
            if (!string.IsNullOrEmpty(schema))
            {
                builder.Database = schema;
            }

            if (this.IntegratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName ?? string.Empty;
                builder.Password = password ?? string.Empty;
            }

            return this.InjectAdvancedSettings(builder.ConnectionString);
        }

        /// <summary>
        /// The login of the session: asked when the password is to be asked each time (a cancel
        /// throws UserCancelConnectionException), else the saved one.
        /// </summary>
        private void ResolveCredentials()
        {
            if (this.IntegratedSecurity)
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
                var result = UIService.ShowMySQLLogin(this.UserName, true, this.Database, false);
                if (result == null || result.Cancel)
                {
                    throw new UserCancelConnectionException();
                }

                this.ConnectionUserName = string.IsNullOrEmpty(result.UserName) ? this.UserName : result.UserName;
                this.ConnectionPassword = result.Password;
                return;
            }

            this.ConnectionUserName = this.UserName;
            this.ConnectionPassword = this.Password.ToSecureString();
        }

        private bool TableExists(string tableName)
        {
            var parameters = new[] { this.CreateParameter("@TableName", tableName) };
            return this.ExecuteScalar("select count(*) from information_schema.tables where table_schema = database() and table_name = ?", parameters) > 0;
        }
    }
}
