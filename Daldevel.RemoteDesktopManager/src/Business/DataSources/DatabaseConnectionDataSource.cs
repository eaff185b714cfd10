/*
 * Stores and loads remote connection entries in a relational database through ADO.NET. It also
 * reads and writes the data source settings, user roaming settings, connection overrides and
 * licenses kept in the same database. Most SQL is written with "?" placeholders, and
 * PrepareDbCommand renames each one, in order, after the parameter added at that position, so
 * parameters must be added in the same order as their placeholders. GetConnections builds one
 * batch from a template with {TOKEN} markers and reads up to four result sets from it:
 * connections, deleted entries, the maximum version and the repository row. Public save and delete
 * entry points open a transaction, commit on success, and otherwise roll back and report the
 * error. Virtual SQL fragments and factories default to SQL Server syntax and SqlClient types, and
 * subclasses replace them for other servers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.AddOn.Controls;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public abstract partial class DatabaseConnectionDataSource : BaseConnectionDataSource, IDatabaseConnectionDataSource, IDatabaseUpdater
	{
		/// <summary>
		/// Column names in DatabaseInfo. CacheFieldName picks one of the two, and
		/// GetConnectionCacheID and ProcessDataSourceSettings both read the column it picks, so
		/// they see the same cache ID.
		/// </summary>
		private const string CONNECTIONCACHEID = "ConnectionCacheID";

		private const string INTELLIGENTCACHEID = "IntelligentCacheID";

		private string advancedParameters;

		/// <summary>
		/// Null until IsServerEncrypted first reads the AppSettings row. After a successful read
		/// the answer is kept for the life of this instance, so later changes on the server are not
		/// seen.
		/// </summary>
		private bool? isServerEncrypted;

		/// <summary>
		/// Optional per-instance override. While it is null the SecurityProvider getter falls back
		/// to the global SecurityProviderManager.Provider, so setting it to null restores the
		/// global provider.
		/// </summary>
		private ISecurityProvider securityProvider;

		public abstract string ConnectionString { get; }

		/// <summary>
		/// Read from the options on every access, so a changed option takes effect at the next
		/// connection load without rebuilding the data source.
		/// </summary>
		private static bool RunMultiThreaded => !OptionManager.Options.DisableMultiThreadLoading;

		/// <summary>
		/// The getter normalises line endings so InjectAdvancedSettings can split on "\n" alone.
		/// For example "A=1\r\nB=2\rC=3" is returned as "A=1\nB=2\nC=3"; null or empty is returned
		/// as an empty string.
		/// </summary>
		[DefaultValue("")]
		public string AdvancedParameters
		{
			get
			{
				if (string.IsNullOrEmpty(advancedParameters))
				{
					return string.Empty;
				}
				return StringUtils.NullToEmpty(advancedParameters).Replace("\r\n", "\n").Replace("\r", "\n");
			}
			set
			{
				advancedParameters = value;
			}
		}

		[DefaultValue(false)]
		public bool AllowBetaDatabaseUpgrade { get; set; }

		public bool AllowNonUpgradedDataSource => OptionManager.Options.AllowNonUpgradedDataSource;

		/// <summary>
		/// Under intelligent caching the intelligent cache column is tracked; any other caching
		/// type uses the plain connection cache column.
		/// </summary>
		public string CacheFieldName
		{
			get
			{
				if (SessionCachingType != SessionCachingType.IntelligentCaching)
				{
					return CONNECTIONCACHEID;
				}
				return INTELLIGENTCACHEID;
			}
		}

		/// <summary>
		/// Caching needs both the base flag and the offline manager's consent to cached mode. This
		/// flag decides whether GetConnections asks only for rows newer than the cached version and
		/// also reads deleted entries and the new maximum version.
		/// </summary>
		public override bool CachingEnabled
		{
			get
			{
				if (base.CachingEnabled)
				{
					return OfflineManager.AllowOffline(this, OfflineMode.Cached, true);
				}
				return false;
			}
		}

		[DefaultValue(60)]
		public int CommandTimeout { get; set; }

		[XmlIgnore]
		public string ConnectionDomain { get; set; }

		[XmlIgnore]
		public System.Security.SecureString ConnectionPassword { get; set; }

		[XmlIgnore]
		public string ConnectionUserName { get; set; }

		public string CurrentLoggedUserName => SecurityManager.CurrentLoggedUserName;

		/// <summary>
		/// While offline the local UTC clock is used. Otherwise the server clock is read, which
		/// opens a new connection and runs a query on every access.
		/// </summary>
		public override DateTime CurrentUtcTime
		{
			get
			{
				if (OfflineManager.IsOffline)
				{
					return DateTime.UtcNow;
				}
				return ExecuteScalar<DateTime>("select " + SQLGetUtcDate);
			}
		}

		public virtual string Database { get; set; }

		/// <summary>
		/// Until CreateDbConnection has set ReadyToQueryDatabase through IsReadyToQueryDatabase,
		/// the version held by the offline engine is reported instead of the base value.
		/// </summary>
		public override int DatabaseVersion
		{
			get
			{
				if (!ReadyToQueryDatabase)
				{
					return base.OfflineEngine.DatabaseVersion;
				}
				return base.DatabaseVersion;
			}
		}

		/// <summary>
		/// Plain-text view over SafeDBLoginPassword, which is the value actually persisted. This
		/// property is excluded from XML. Each read decrypts and each write encrypts with Key(),
		/// and an empty value on either side maps to an empty string without calling the encryption
		/// manager.
		/// </summary>
		[XmlIgnore]
		public string DBLoginPassword
		{
			get
			{
				if (string.IsNullOrEmpty(SafeDBLoginPassword))
				{
					return string.Empty;
				}
				return EncryptionManager.DecryptBasic(SafeDBLoginPassword, Key());
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					SafeDBLoginPassword = string.Empty;
				}
				else
				{
					SafeDBLoginPassword = EncryptionManager.EncryptBasic(value, Key());
				}
			}
		}

		public string DBLoginUserName { get; set; }

		public bool IsAdministrator => SecurityManager.IsAdministrator;

		public override bool IsAuthenticateSupported => true;

		public bool IsControlKeyPressed => UIService.ControlPressed;

		public bool IsDebug => OptionManager.Options.IsDebugLevel(DebugLevel.Debug);

		public bool IsDevelopmentComputer => SystemManager.IsDevelopmentComputer;

		public virtual bool IsOriginalRepositoryIDSupported => false;

		public virtual bool IsSystemAdministrator => false;

		public virtual int MaxUpgradeRetry => 0;

		/// <summary>
		/// Encrypted form of the database login password. It is written to XML only when
		/// ShouldSerializeSafeDBLoginPassword finds it non-empty.
		/// </summary>
		public string SafeDBLoginPassword { get; set; }

		[XmlIgnore]
		public ISecurityProvider SecurityProvider
		{
			get
			{
				if (this.securityProvider == null)
				{
					return SecurityProviderManager.Provider;
				}
				return this.securityProvider;
			}
			set
			{
				this.securityProvider = value;
			}
		}

		public virtual ServerType ServerType => ServerType.Unknown;

		[XmlIgnore]
		public bool SilentUpdate { get; set; }

		public virtual string SQLTablePrefix => string.Empty;

		[XmlIgnore]
		public int StopAtStep { get; set; }

		public override bool SupportOfflineMode => true;

		public virtual bool SupportResetConnectionHistorySQL => false;

		public virtual bool SupportStoredDataSourceSettings => true;

		[DefaultValue(false)]
		public virtual bool UseDBLogin { get; set; }

		[DefaultValue(false)]
		public virtual bool UserNameEditable { get; set; }

		/// <summary>
		/// Refreshed by each CreateDbConnection(bool, int?) call. DatabaseVersion reads it to
		/// choose between the offline engine and the base version.
		/// </summary>
		[XmlIgnore]
		internal bool ReadyToQueryDatabase { get; set; }

		/// <summary>
		/// SQL dialect fragments spliced into query text. The defaults are SQL Server functions,
		/// and subclasses for other servers override them so the shared queries stay valid.
		/// </summary>
		internal virtual string SQLGetUtcDate => "GETUTCDATE()";

		internal virtual string SQLIsNullSyntax => string.Empty;

		internal virtual string SQLNewGuid => "NEWID()";

		internal virtual string SQLVariableDeclare => "DECLARE";

		protected virtual string SQLConcatSeparator => "+";

		/// <summary>
		/// Returns one row whose column 0 is the highest Version among the visible rows and whose
		/// column 1 is the server's current row-version counter. GetMaxSessionVersion reads it
		/// directly, and InjectIntelligentCacheSql appends it to the GetConnections batch as the
		/// {MAX-VERSION} result set.
		/// </summary>
		protected virtual string SQLMaxVersion
		{
			get
			{
				if (!base.Security.IsRepositorySupported)
				{
					// Without repositories every row of Connections and ConnectionHistory counts.
					// The empty interpolations leave the text unchanged.
					return $"select max(Version), {SQLServerCurrentVersion} from (\n    select max(c.Version) as Version from {SQLTablePrefix}Connections c{string.Empty}\n    union all\n    select max(c.Version) as Version from {SQLTablePrefix}ConnectionHistory c{string.Empty}\n) a;";
				}
				// With repositories, a null RepositoryID is treated as the default one and only
				// rows in the current or global repository count. History rows of type 'M' moved
				// out of the current repository also count, so moving an entry away raises the
				// version. The named @RepositoryID, @DefaultRepositoryID and @GlobalRepositoryID
				// parameters must already be on the command.
				return $"select max(Version), {SQLServerCurrentVersion} from (\n    select max(c.Version) as Version from {SQLTablePrefix}Connections c{$" where  {SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) in (@RepositoryID, @GlobalRepositoryID)"}\n    union all\n    select max(c.Version) as Version from {SQLTablePrefix}ConnectionHistory c where {SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) in (@RepositoryID, @GlobalRepositoryID)\n    union all\n    select max(c.Version) as Version from {SQLTablePrefix}ConnectionHistory c where {SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) <> @RepositoryID and HistoryType = 'M'\n) a;";
			}
		}

		protected virtual string SQLServerCurrentVersion => "@@DBTS";

		protected virtual bool SupportAttachmentCount => false;

		protected virtual bool SupportHandbookCount => false;

		protected virtual bool SupportTodoOpenCount => false;

		SecuritySubDataSource IDatabaseConnectionDataSource.Security => base.Security;

		/// <summary>
		/// The upgrader is handed this instance, which also implements IDatabaseUpdater for the
		/// upgrade callbacks defined below.
		/// </summary>
		protected DatabaseConnectionDataSource()
		{
			base.Upgrader = new DatabaseUpdater(this);
		}

		public static string BuildPredicates(List<string> predicates)
		{
			if (predicates == null || predicates.Count == 0)
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < predicates.Count; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(" AND ");
				}
				stringBuilder.Append(predicates[i]);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Null, empty, or any text that StringUtils.ToGuid turns into Guid.Empty is stored as
		/// DBNull. Any other value is parsed into a Guid for the parameter.
		/// </summary>
		public static object ToDBGuid(string value)
		{
			if (string.IsNullOrEmpty(value) || StringUtils.ToGuid(value) == Guid.Empty)
			{
				return DBNull.Value;
			}
			return new Guid(value);
		}

		public virtual void AfterUpgrade(bool silent)
		{
			if (!silent)
			{
				UIService.ShowMessage(MsgResources.DatabaseUpgradeSuccessful);
			}
		}

		/// <summary>
		/// The four database-login fields are copied from this instance onto the argument, but only
		/// when the argument is also a database data source. The password is copied in its
		/// encrypted form, which both sides read with the same Key().
		/// </summary>
		public override void Assign(BaseConnectionDataSource dataSource)
		{
			if (dataSource == null)
			{
				return;
			}
			base.Assign(dataSource);
			DatabaseConnectionDataSource databaseConnectionDataSource = dataSource as DatabaseConnectionDataSource;
			if (databaseConnectionDataSource != null)
			{
				databaseConnectionDataSource.AllowBetaDatabaseUpgrade = AllowBetaDatabaseUpgrade;
				databaseConnectionDataSource.UseDBLogin = UseDBLogin;
				databaseConnectionDataSource.SafeDBLoginPassword = SafeDBLoginPassword;
				databaseConnectionDataSource.DBLoginUserName = DBLoginUserName;
			}
		}

		public virtual void BeforeUpgrade(bool silent)
		{
		}

		public override void ClearSecurityProvider()
		{
			SecurityProvider = null;
		}

		public virtual IDbCommand CreateDbCommand(string sql, IDbConnection dbConnection)
		{
			IDbCommand dbCommand = dbConnection.CreateCommand();
			dbCommand.CommandText = sql;
			return dbCommand;
		}

		public IDbConnection CreateDbConnection(int? connectTimeout = default)
		{
			return CreateDbConnection(false, connectTimeout);
		}

		/// <summary>
		/// Builds a connection for the current ConnectionString, or for the master database when
		/// master is true. The base InjectConnectionString returns the string unchanged, so master
		/// and timeout only take effect where a subclass overrides it.
		/// </summary>
		public IDbConnection CreateDbConnection(bool master, int? connectTimeout = default)
		{
			string connectionString = InjectConnectionString(ConnectionString, master ? "master" : null, connectTimeout);
			// ReadyToQueryDatabase is re-evaluated each time a connection is created, before the
			// connection is returned.
			ReadyToQueryDatabase = IsReadyToQueryDatabase();
			return CreateDbConnection(connectionString);
		}

		/// <summary>
		/// Returns null for an empty connection string. Callers that test for null, such as
		/// DeleteConnection and GetConnections, then stop early with an empty or false result.
		/// </summary>
		public virtual IDbConnection CreateDbConnection(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return null;
			}
			return new SqlConnection(connectionString);
		}

		public virtual IDbDataParameter CreateParameter(string name, DbType dbType, object value)
		{
			// DbType is set after the value, so the explicit type replaces the type the provider
			// inferred from the value.
			IDbDataParameter dbDataParameter = CreateParameter(name, value);
			dbDataParameter.DbType = dbType;
			return dbDataParameter;
		}

		public virtual IDbDataParameter CreateParameter(string name, DbType dbType, object value, int size)
		{
			IDbDataParameter dbDataParameter = CreateParameter(name, value);
			dbDataParameter.Size = size;
			dbDataParameter.DbType = dbType;
			return dbDataParameter;
		}

		/// <summary>
		/// Uses the overridable CreateParameter() factory and turns a null value into DBNull.Value,
		/// because providers treat a null Value as a missing parameter rather than SQL NULL.
		/// </summary>
		public virtual IDbDataParameter CreateParameter(string name, object value)
		{
			IDbDataParameter dbDataParameter = CreateParameter();
			dbDataParameter.ParameterName = name;
			if (value == null)
			{
				value = DBNull.Value;
			}
			dbDataParameter.Value = value;
			return dbDataParameter;
		}

		public virtual void DatabaseVersionInit(int dbVersion)
		{
		}

		public override bool DeleteConnection(Connection connection)
		{
			if (connection == null)
			{
				return false;
			}
			IDbConnection dbConnection = CreateDbConnection();
			try
			{
				if (dbConnection == null)
				{
					return false;
				}
				OpenConnection(dbConnection);
				IDbTransaction dbTransaction = dbConnection.BeginTransaction();
				try
				{
					base.Todo.DeleteTodos(connection, dbTransaction);
					DeleteConnection(connection, dbTransaction);
					base.Attachment.DeleteAttachments(connection, dbTransaction);
					dbTransaction.Commit();
					return true;
				}
				catch (Exception e)
				{
					Rollback(dbTransaction);
					LogManager.LogError(e);
					UIService.ShowMessage(e.ToString());
					return false;
				}
			}
			finally
			{
				((IDisposable)dbConnection)?.Dispose();
			}
		}

		/// <summary>
		/// Reports success only when exactly one row was deleted, so an unknown ID gives false.
		/// </summary>
		public override bool DeleteDataSourceSettingHistory(int historyId)
		{
			string sql = "DELETE FROM " + SQLTablePrefix + "DataSourceSettingHistory WHERE ID = @ID";
			IDbDataParameter[] parameters = new IDbDataParameter[1]
			{
				CreateParameter("@ID", historyId)
			};
			if (ExecuteNonQuery(sql, parameters) == 1)
			{
				return true;
			}
			return false;
		}

		public bool DatabaseBreakingChangeScriptsPrompt()
		{
			return UIService.ShowConfirmationMessage(MsgResources.RunDatabaseBreakingChangeScripts, false, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}

		public int ExecuteNonQuery(string sql)
		{
			return ExecuteNonQuery(sql, (IDbDataParameter[])null);
		}

		/// <summary>
		/// Opens and disposes its own connection for the single statement. Parameters are added
		/// before PrepareDbCommand because the "?" placeholders are renamed from the parameter
		/// list.
		/// </summary>
		public int ExecuteNonQuery(string sql, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					OpenConnection(dbConnection);
					using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
					{
						if (parameters != null)
						{
							AddParameters(dbCommand, parameters);
						}
						PrepareDbCommand(dbCommand);
						return dbCommand.ExecuteNonQuery();
					}
				}
			}
		}

		public int ExecuteNonQuery(string sql, IDbTransaction dbTransaction)
		{
			return ExecuteNonQuery(sql, dbTransaction, null);
		}

		/// <summary>
		/// Runs on the transaction's connection, which must already be open. A commandTimeout of -1
		/// keeps the provider default, and PrepareDbCommand may still raise it to CommandTimeout.
		/// </summary>
		public int ExecuteNonQuery(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters, int commandTimeout = -1)
		{
			IDbConnection dbConnection = dbTransaction.Connection;
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
				{
					dbCommand.Transaction = dbTransaction;
					if (commandTimeout != -1)
					{
						dbCommand.CommandTimeout = commandTimeout;
					}
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					return dbCommand.ExecuteNonQuery();
				}
			}
		}

		public int ExecuteNonQuery(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters, int commandTimeout = -1)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
				{
					AddParameters(dbCommand, parameters);
					if (commandTimeout != -1)
					{
						dbCommand.CommandTimeout = commandTimeout;
					}
					PrepareDbCommand(dbCommand);
					return dbCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// The command is disposed when this returns, but the reader it produced stays open on
		/// dbConnection. The caller must dispose the reader before disposing or reusing that
		/// connection.
		/// </summary>
		public virtual IDataReader ExecuteReader(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
				{
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					return dbCommand.ExecuteReader();
				}
			}
		}

		/// <summary>
		/// Same as the connection overload, except that the command is enlisted in dbTransaction
		/// and a null or empty parameter array is skipped.
		/// </summary>
		public virtual IDataReader ExecuteReader(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters = null)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbTransaction.Connection))
				{
					dbCommand.Transaction = dbTransaction;
					if (!ArrayUtils.IsNullOrEmpty(parameters))
					{
						AddParameters(dbCommand, parameters);
					}
					PrepareDbCommand(dbCommand);
					return dbCommand.ExecuteReader();
				}
			}
		}

		/// <summary>
		/// DBNull becomes default(T). Any other value is unboxed with a direct cast and not
		/// converted, so T must match the provider type exactly: a count(*) comes back as int from
		/// SQL Server, and asking for long would throw.
		/// </summary>
		public T ExecuteScalar<T>(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbTransaction.Connection))
				{
					dbCommand.Transaction = dbTransaction;
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					object obj = dbCommand.ExecuteScalar();
					if (obj == DBNull.Value)
					{
						return default(T);
					}
					return (T)obj;
				}
			}
		}

		/// <summary>
		/// Passes a null parameter array to the params overload, which skips AddParameters when
		/// parameters is null.
		/// </summary>
		public T ExecuteScalar<T>(string sql)
		{
			return ExecuteScalar<T>(sql, null);
		}

		public virtual T ExecuteScalar<T>(string sql, params IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					OpenConnection(dbConnection);
					using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
					{
						if (parameters != null)
						{
							AddParameters(dbCommand, parameters);
						}
						PrepareDbCommand(dbCommand);
						object obj = dbCommand.ExecuteScalar();
						if (obj == DBNull.Value)
						{
							return default(T);
						}
						return (T)obj;
					}
				}
			}
		}

		public T ExecuteScalar<T>(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
				{
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					object obj = dbCommand.ExecuteScalar();
					if (obj == DBNull.Value)
					{
						return default(T);
					}
					return (T)obj;
				}
			}
		}

		/// <summary>
		/// Integer variant of the scalar helpers. DBNull, such as max() over no rows, gives 0, and
		/// any other value goes through Convert.ToInt32, so bigint or decimal results are accepted
		/// as long as they fit in an int.
		/// </summary>
		public int ExecuteScalar(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbTransaction.Connection))
				{
					dbCommand.Transaction = dbTransaction;
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					object obj = dbCommand.ExecuteScalar();
					if (obj == DBNull.Value)
					{
						return 0;
					}
					return Convert.ToInt32(obj);
				}
			}
		}

		public int ExecuteScalar(string sql, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					OpenConnection(dbConnection);
					using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
					{
						AddParameters(dbCommand, parameters);
						PrepareDbCommand(dbCommand);
						object obj = dbCommand.ExecuteScalar();
						if (obj == DBNull.Value)
						{
							return 0;
						}
						return Convert.ToInt32(obj);
					}
				}
			}
		}

		public int ExecuteScalar(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
				{
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					object obj = dbCommand.ExecuteScalar();
					if (obj == DBNull.Value)
					{
						return 0;
					}
					return Convert.ToInt32(obj);
				}
			}
		}

		/// <summary>
		/// Scripts get a 300-second timeout on a plain connection and 600 seconds inside a
		/// transaction. PrepareDbCommand only replaces these when CommandTimeout is larger.
		/// </summary>
		public virtual int ExecuteScript(string script, IDbConnection dbConnection)
		{
			return ExecuteNonQuery(script, dbConnection, null, 300);
		}

		public virtual int ExecuteScript(string script, IDbTransaction dbTransaction)
		{
			return ExecuteNonQuery(script, dbTransaction, null, 600);
		}

		/// <summary>
		/// Runs the batch from CreateGetConnectionsCommand and reads every result set while the
		/// connection is open. The connection is closed before the CPU-bound decrypt and
		/// deserialize step. The repository and cache version read from the batch replace the base
		/// values before the entries are decrypted.
		/// </summary>
		public override Connection[] GetConnections()
		{
			using (DebugStopwatchManager.Create("Database.GetConnections", true))
			{
				List<Connection> result;
				byte[] cacheVersion;
				int deleteCount;
				RepositoryEntity repository;
				List<DatabaseConnectionInformation> items;
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					if (dbConnection == null)
					{
						return Array.Empty<Connection>();
					}
					OpenConnection(dbConnection);
					using (IDbCommand dbCommand = CreateGetConnectionsCommand(dbConnection))
					{
						using (DebugStopwatchManager.Create(FormatLogSQL(dbCommand), true, ProfilerLevel.Verbose))
						{
							items = ReadConnections(dbCommand, out result, out cacheVersion, out deleteCount, out repository);
						}
					}
				}
				base.Repository = repository;
				base.ConnectionCacheVersion = cacheVersion;
				CheckEncryptionConfig();
				// result already holds the delete stubs from ReadDeleteConnections, and the
				// decrypted connections are appended after them.
				DecryptAndDeserializeConnections(items, result);
				LogGetConnectionsResult(deleteCount, result);
				// The raw entries are disposed only after deserialisation, because
				// DecryptAndDeserializeConnections still reads them.
				items.ForEach(delegate (DatabaseConnectionInformation i)
				{
					i.Dispose();
				});
				// A missing repository row while repositories are supported means the current
				// repository was not found for this user. Repositories are reloaded, then the user
				// either sees an access error or is switched to the first repository by name.
				if (base.Repository == null && base.Security.IsRepositorySupported)
				{
					RepositoryManager.Refresh(true);
					RepositoryEntity[] repositories = RepositoryManager.Repositories;
					if (ArrayUtils.IsNullOrEmpty(repositories))
					{
						string currentLoggedUserName = SecurityManager.CurrentLoggedUserName;
						object arg = "n/a";
						string message = string.Format(MsgResources.UserXHasNotBeenGrantedAccessRightsToRepositoryYPleaseContactYourSystemAdministrator, currentLoggedUserName, arg);
						UIService.ShowErrorMessage(message);
					}
					else
					{
						RepositoryEntity repository2 = repositories.OrderBy((RepositoryEntity r) => r.Name).First();
						base.DoChangeRepository(repository2);
					}
					// Thrown in both branches so the current load stops and is not used with the
					// old repository. HandleCancelError recognises this exception type.
					throw new UserCancelConnectionException();
				}
				if (result != null)
				{
					return result.ToArray();
				}
				return Array.Empty<Connection>();
			}
		}

		/// <summary>
		/// Database results for the selected vaults come first. Private-vault entries are appended
		/// only when the search includes that vault, and the whole search returns nothing when
		/// multi-vault search is unsupported.
		/// </summary>
		public override Connection[] GetConnectionsWithMultiVaultFilter(Guid[] vaultIDs, MultiVaultSearchItemParameters searchParameters)
		{
			if (!SupportMultiVaultSearch)
			{
				return Array.Empty<Connection>();
			}
			List<Connection> list = new List<Connection>();
			list.AddRange(GetMultiVaultConnections(vaultIDs, searchParameters));
			if (searchParameters.IncludePrivateVault)
			{
				list.AddRange(GetPrivateConnections(searchParameters));
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns the distinct connection types stored in the given repositories. The repository
		/// filter is built from GUID literals, whose default string form holds only hex digits and
		/// dashes. Because DISTINCT covers both type and subtype, a type with several subtypes
		/// appears once per subtype.
		/// </summary>
		public override ConnectionType[] GetConnectionTypes(Guid[] vaultIDs)
		{
			if (!SupportMultiVaultSearch)
			{
				return Array.Empty<ConnectionType>();
			}
			string text = string.Empty;
			if (vaultIDs != null && vaultIDs.Any())
			{
				foreach (Guid guid in vaultIDs)
				{
					if (string.IsNullOrWhiteSpace(text))
					{
						text = "RepositoryID = '" + guid.ToString() + "'";
					}
					else
					{
						text = text + "OR RepositoryID = '" + guid.ToString() + "'";
					}
				}
			}
			if (string.IsNullOrWhiteSpace(text))
			{
				return Array.Empty<ConnectionType>();
			}
			// Only ConnectionType is read back. GetIntField is given 0 as its fallback value.
			DataTable data = GetData($"SELECT DISTINCT c.ConnectionType, c.ConnectionSubType FROM {SQLTablePrefix}Connections c WHERE {text}");
			List<ConnectionType> list = new List<ConnectionType>();
			foreach (DataRow row in data.Rows)
			{
				ConnectionType item = (ConnectionType)row.GetIntField("ConnectionType", 0);
				list.Add(item);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Opens its own connection, fills a DataSet through the provider adapter and returns the
		/// first table of the result.
		/// </summary>
		public DataTable GetData(string sql, IDbDataParameter[] parameters = null)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					OpenConnection(dbConnection);
					using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
					{
						AddParameters(dbCommand, parameters);
						PrepareDbCommand(dbCommand);
						IDbDataAdapter dbDataAdapter = CreateDbDataAdapter(dbCommand);
						DataSet dataSet = new DataSet();
						dbDataAdapter.Fill(dataSet);
						return dataSet.Tables[0];
					}
				}
			}
		}

		/// <summary>
		/// Does not open the connection itself. It relies on the adapter's Fill, which opens a
		/// closed connection and closes it again, as DbDataAdapter does.
		/// </summary>
		public DataTable GetData(string sql, IDbDataParameter[] parameters, string connectionString)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbConnection dbConnection = CreateDbConnection(connectionString))
				{
					using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
					{
						AddParameters(dbCommand, parameters);
						PrepareDbCommand(dbCommand);
						IDbDataAdapter dbDataAdapter = CreateDbDataAdapter(dbCommand);
						DataSet dataSet = new DataSet();
						dbDataAdapter.Fill(dataSet);
						return dataSet.Tables[0];
					}
				}
			}
		}

		/// <summary>
		/// Uses the caller's connection, which stays open and is not disposed here. A null
		/// connection gives null instead of an exception.
		/// </summary>
		public DataTable GetData(string sql, IDbDataParameter[] parameters, IDbConnection dbConnection)
		{
			if (dbConnection == null)
			{
				return null;
			}
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
				{
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					IDbDataAdapter dbDataAdapter = CreateDbDataAdapter(dbCommand);
					DataSet dataSet = new DataSet();
					dbDataAdapter.Fill(dataSet);
					return dataSet.Tables[0];
				}
			}
		}

		/// <summary>
		/// With a null transaction the query runs on a new connection through the first overload,
		/// outside any transaction.
		/// </summary>
		public DataTable GetData(string sql, IDbDataParameter[] parameters, IDbTransaction dbTransaction)
		{
			if (dbTransaction == null)
			{
				return GetData(sql, parameters);
			}
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbCommand dbCommand = CreateDbCommand(sql, dbTransaction.Connection))
				{
					dbCommand.Transaction = dbTransaction;
					AddParameters(dbCommand, parameters);
					PrepareDbCommand(dbCommand);
					IDbDataAdapter dbDataAdapter = CreateDbDataAdapter(dbCommand);
					DataSet dataSet = new DataSet();
					dbDataAdapter.Fill(dataSet);
					return dataSet.Tables[0];
				}
			}
		}

		/// <summary>
		/// The direct casts require ID, ModifiedDate and EventProcessed to be non-null. Text
		/// columns go through ToString, which turns DBNull into an empty string.
		/// </summary>
		public override DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
		{
			string text = "SELECT ID, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName, Data, EventProcessed FROM " + SQLTablePrefix + "DataSourceSettingHistory";
			DataTable data = GetData(text);
			data.TableName = "DataSourceSettingHistory";
			List<DataSourceSettingHistoryEntity> list = new List<DataSourceSettingHistoryEntity>();
			foreach (DataRow row in data.Rows)
			{
				list.Add(new DataSourceSettingHistoryEntity
				{
					ID = (int)row["ID"],
					ModifiedDate = (DateTime)row["ModifiedDate"],
					ModifiedUserName = row["ModifiedUserName"].ToString(),
					ModifiedLoggedUserName = row["ModifiedLoggedUserName"].ToString(),
					Data = row["Data"].ToString(),
					EventProcessed = (bool)row["EventProcessed"]
				});
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns the stored Data text, or an empty string unless exactly one row matches the ID.
		/// </summary>
		public override string GetDataSourceSettingHistoryData(int historyId)
		{
			string sql = "SELECT Data FROM " + SQLTablePrefix + "DataSourceSettingHistory WHERE ID = @ID";
			IDbDataParameter[] parameters = new IDbDataParameter[1]
			{
				CreateParameter("@ID", historyId)
			};
			DataTable data = GetData(sql, parameters);
			if (data.Rows.Count != 1)
			{
				return string.Empty;
			}
			return data.Rows[0][0].ToString();
		}

		public override DataSourceSettings GetDataSourceSettings()
		{
			return GetDataSourceSettings(null);
		}

		/// <summary>
		/// Reads only the first column and drops NULL and empty strings, so the array can be
		/// shorter than the row count.
		/// </summary>
		public string[] GetDataStrings(string sql, IDbDataParameter[] parameters)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql), true, ProfilerLevel.Verbose))
			{
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					OpenConnection(dbConnection);
					using (IDbCommand dbCommand = CreateDbCommand(sql, dbConnection))
					{
						AddParameters(dbCommand, parameters);
						PrepareDbCommand(dbCommand);
						List<string> list = new List<string>();
						using (IDataReader dataReader = dbCommand.ExecuteReader())
						{
							while (dataReader.Read())
							{
								if (!dataReader.IsDBNull(0))
								{
									string @string = dataReader.GetString(0);
									if (!string.IsNullOrEmpty(@string))
									{
										list.Add(@string);
									}
								}
							}
							return list.ToArray();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns whole Connections rows for diagnostics. With repositories, only rows of the
		/// current repository are included, using the default repository ID when RepositoryID is
		/// blank. The query names its parameters directly instead of using "?".
		/// </summary>
		public override DataTable GetDiagnosticDataRAW()
		{
			if (base.Security == null || !base.Security.IsRepositorySupported)
			{
				return GetData($"SELECT * FROM {SQLTablePrefix}Connections;");
			}
			string text = (string.IsNullOrWhiteSpace(RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : RepositoryID);
			IDbDataParameter dbDataParameter = CreateParameter("@RepositoryID", text);
			IDbDataParameter dbDataParameter2 = CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString());
			IDbDataParameter[] parameters = new IDbDataParameter[2]
			{
				dbDataParameter,
				dbDataParameter2
			};
			return GetData($"SELECT * FROM {SQLTablePrefix}Connections WHERE {SQLIsNullSyntax}({"RepositoryID"}, {"@DefaultRepositoryID"}) = @{"RepositoryID"};", parameters);
		}

		/// <summary>
		/// Normalises an ID for a uniqueidentifier parameter. A Guid, including a boxed Guid? that
		/// has a value, is returned as is, and a string is parsed. Null, blank text, unparsable
		/// text or any other type gives defaultValue, and DBNull when no default is given. For
		/// example GetGuidValue("x", DefaultRepositoryID) gives the default repository Guid itself,
		/// which is not parsed.
		/// </summary>
		public virtual object GetGuidValue(object id, object defaultValue = null)
		{
			if (id == null)
			{
				return defaultValue ?? DBNull.Value;
			}
			if (id is Guid)
			{
				return id;
			}
			string text = id as string;
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultValue ?? DBNull.Value;
			}
			if (Guid.TryParse(text, out var result))
			{
				return result;
			}
			return defaultValue ?? DBNull.Value;
		}

		public virtual string GetSchemaXml()
		{
			return null;
		}

		/// <summary>
		/// Returns the highest Version in Connections and in ConnectionHistory as two byte arrays,
		/// filtered to the current repository when repositories are supported.
		/// </summary>
		public override byte[][] GetServerVersions()
		{
			// {0} receives the table prefix and {1} the optional repository WHERE clause, which is
			// the same for both sub-selects.
			string text = "select (select max(version) from {0}Connections{1}), (select max(version) from {0}ConnectionHistory{1})";
			IDbDataParameter[] parameters = new IDbDataParameter[0];
			if (base.Security.IsRepositorySupported)
			{
				string arg = $" where {SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) = @RepositoryID";
				parameters = new IDbDataParameter[2]
				{
					CreateParameter("@DefaultRepositoryID", GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)),
					CreateParameter("@RepositoryID", GetGuidValue(RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID))
				};
				text = string.Format(text, SQLTablePrefix, arg);
			}
			else
			{
				text = string.Format(text, SQLTablePrefix, string.Empty);
			}
			DataTable data = GetData(text, parameters);
			// Any result that is not exactly two columns with at least one row gives null rather
			// than a partial array.
			if (data.Columns.Count != 2)
			{
				return null;
			}
			if (data.Rows.Count <= 0)
			{
				return null;
			}
			DataRow dataRow = data.Rows[0];
			return new List<byte[]>
			{
				ConvertVersionToBytes(dataRow[0]),
				ConvertVersionToBytes(dataRow[1])
			}.ToArray();
		}

		/// <summary>
		/// Returns the setting only when its stored CacheID differs from cacheId, so a caller
		/// passing the cache ID it already holds gets null when nothing has changed. Nothing is
		/// returned while offline.
		/// </summary>
		public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
		{
			if (OfflineManager.IsOffline)
			{
				return null;
			}
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				string sql = "select Setting from {0}UserRoamingSettings where UserID = ? AND SettingType = ? AND CacheID != ?";
				List<IDbDataParameter> list = new List<IDbDataParameter>();
				// A blank cacheId is replaced by a fresh GUID, which no stored row can match, so
				// the stored setting is returned whenever one exists.
				if (string.IsNullOrEmpty(cacheId))
				{
					cacheId = Guid.NewGuid().ToString();
				}
				list.Add(CreateParameter("@UserID", GetGuidValue(SecurityManager.UserInfoID)));
				list.Add(CreateParameter("@SettingType", (int)settingType));
				list.Add(CreateParameter("@CacheID", cacheId));
				return ExecuteScalar<string>(string.Format(sql, SQLTablePrefix), list.ToArray());
			}
		}

		public bool HandleCancelError(Exception ex)
		{
			return ErrorManager.IsException<UserCancelConnectionException>(ex);
		}

		/// <summary>
		/// Returning true means cached security data can't be reused and must be reloaded. Offline
		/// caching being disallowed gives true at once.
		/// </summary>
		public override bool HasSecurityChanged()
		{
			if (!OfflineManager.AllowOffline(this, OfflineMode.Cached))
			{
				return true;
			}
			// When no cache ID is held yet, the offline engine's cache ID and version are adopted,
			// unless there is no engine, its ID is empty, or it has expired.
			if (string.IsNullOrEmpty(base.ConnectionCacheID))
			{
				if (base.OfflineEngine == null)
				{
					return true;
				}
				if (base.OfflineEngine.CacheID == Guid.Empty)
				{
					return true;
				}
				if (base.OfflineEngine.IsExpired)
				{
					return true;
				}
				base.ConnectionCacheID = base.OfflineEngine.CacheID.ToString();
				base.ConnectionCacheVersion = base.OfflineEngine.Version;
			}
			if (string.IsNullOrEmpty(base.ConnectionCacheID))
			{
				return true;
			}
			// Reads the current cache ID from the server, so this check needs a working
			// connection. The comparison ignores case.
			string connectionCacheID = GetConnectionCacheID();
			if (!StringUtils.AreCaseInsensitiveEquals(base.ConnectionCacheID, connectionCacheID))
			{
				return true;
			}
			// When the logged-in user differs from the user stored in the offline security info,
			// its hash, user and user entity are cleared and written back. This keeps one user's
			// cached login from being reused by another, and the change is reported.
			if (base.OfflineEngine != null)
			{
				string currentLoggedUserName = CurrentLoggedUserName;
				if (!string.IsNullOrEmpty(currentLoggedUserName))
				{
					SecurityInfo securityInfoObject = base.OfflineEngine.SecurityInfoObject;
					if (securityInfoObject != null && !StringUtils.AreCaseInsensitiveEquals(currentLoggedUserName, securityInfoObject.OfflineUser))
					{
						securityInfoObject.OfflineHash = null;
						securityInfoObject.OfflineUser = null;
						securityInfoObject.OfflineUserEntity = null;
						base.OfflineEngine.SecurityInfoObject = securityInfoObject;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// With caching, the server's maximum version from GetMaxSessionVersion is tested with
		/// VersionEqual. Any difference counts as a change. Without caching the base decides.
		/// </summary>
		public override bool HasSessionChanged()
		{
			if (CachingEnabled)
			{
				byte[] maxSessionVersion = GetMaxSessionVersion();
				return !VersionEqual(maxSessionVersion);
			}
			return base.HasSessionChanged();
		}

		public void HideWaitProgress()
		{
			UIService.HideWaitProgress();
		}

		/// <summary>
		/// Reads the EncryptData value once. Convert.ToBoolean accepts "True" or "False" in any
		/// case, and a NULL value or missing row reads as false. Any other text throws
		/// FormatException before the cache is set, so the next call queries again.
		/// </summary>
		public bool IsServerEncrypted()
		{
			bool valueOrDefault = isServerEncrypted.GetValueOrDefault();
			if (!isServerEncrypted.HasValue)
			{
				valueOrDefault = Convert.ToBoolean(ExecuteScalar<string>($"SELECT Value FROM {SQLTablePrefix}AppSettings WHERE Name='{"EncryptData"}'"));
				isServerEncrypted = valueOrDefault;
			}
			return isServerEncrypted.Value;
		}

		public void LogDebug(Exception ex)
		{
			LogManager.LogDebug(ex);
		}

		public void LogDebug(string message)
		{
			LogManager.LogDebug(message);
		}

		public void LogInfo(string message)
		{
			LogManager.LogInfo(message);
		}

		public void LogSilentError(string message)
		{
			LogManager.LogSilentError(message);
		}

		public void LogSilentError(Exception ex)
		{
			LogManager.LogSilentError(ex);
		}

		/// <summary>
		/// The base check runs first, and if it already marked the cache dirty nothing more is
		/// done. Otherwise the flag is set and stays set when OriginalCompare returns true for the
		/// login user name, the login password or the advanced parameters. It is cleared again only
		/// when none of the three comparisons returns true.
		/// </summary>
		public override void OfflineCacheDirty(BaseConnectionDataSource original)
		{
			base.OfflineCacheDirty(original);
			if (base.IsOfflineCacheDirty)
			{
				return;
			}
			DatabaseConnectionDataSource databaseConnectionDataSource = original as DatabaseConnectionDataSource;
			if (databaseConnectionDataSource == null)
			{
				return;
			}
			base.IsOfflineCacheDirty = true;
			if (BaseConnectionDataSource.OriginalCompare(databaseConnectionDataSource.DBLoginUserName, DBLoginUserName))
			{
				return;
			}
			if (BaseConnectionDataSource.OriginalCompare(databaseConnectionDataSource.DBLoginPassword, DBLoginPassword))
			{
				return;
			}
			if (BaseConnectionDataSource.OriginalCompare(databaseConnectionDataSource.AdvancedParameters, AdvancedParameters))
			{
				return;
			}
			base.IsOfflineCacheDirty = false;
		}

		/// <summary>
		/// A null connection is ignored. Only a Closed connection is opened, so an already open
		/// connection is left as it is. IsReady is set in both cases.
		/// </summary>
		public virtual void OpenConnection(IDbConnection dbConnection)
		{
			if (dbConnection == null)
			{
				return;
			}
			if (dbConnection.State == ConnectionState.Closed)
			{
				dbConnection.Open();
			}
			IsReady = true;
		}

		public virtual void PrepareDbCommand(IDbCommand dbCommand)
		{
			string text = dbCommand.CommandText;
			foreach (IDbDataParameter item in dbCommand.Parameters)
			{
				text = StringUtils.ReplaceFirst(text, "?", item.ParameterName);
			}
			dbCommand.CommandText = text;
			// The timeout is only raised. With CommandTimeout 60 a provider default of 30 becomes
			// 60, while an explicit 300 from ExecuteScript stays 300.
			if (CommandTimeout > 0 && CommandTimeout > dbCommand.CommandTimeout)
			{
				dbCommand.CommandTimeout = CommandTimeout;
			}
		}

		/// <summary>
		/// Rewrites the given connections, and the settings when they are given and supported, in
		/// one transaction. Entries are encrypted with the global provider rather than this
		/// instance's SecurityProvider. Errors are rolled back and shown but not logged.
		/// </summary>
		public override bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				if (dbConnection == null)
				{
					return false;
				}
				OpenConnection(dbConnection);
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					try
					{
						SaveConnections(connections, dbTransaction, SecurityProviderManager.Provider);
						if (dataSourceSettings != null && SupportStoredDataSourceSettings)
						{
							SaveDataSourceSettings(dataSourceSettings, dbTransaction);
						}
						dbTransaction.Commit();
						return true;
					}
					catch (Exception ex)
					{
						Rollback(dbTransaction);
						UIService.ShowErrorMessage(ex.ToString());
						return false;
					}
				}
			}
		}

		public virtual void ResetCacheIDSQL()
		{
		}

		public virtual void ResetConnectionHistorySQL()
		{
		}

		/// <summary>
		/// Clears the credentials held in memory and the cache ID, removes the session state stored
		/// under this data source's ID and logs the data source off.
		/// </summary>
		public override void ResetCredentialCache()
		{
			ConnectionPassword = StringUtils.EmptySecureString;
			ConnectionUserName = string.Empty;
			ConnectionDomain = string.Empty;
			base.ConnectionCacheID = string.Empty;
			DataSourceManager.RemoveSessionState(base.ID.ToString());
			DataSourceAuthenticationManager.Logoff(this);
		}

		/// <summary>
		/// Rollback errors are swallowed so that a failed rollback, for example on a broken
		/// connection, does not replace the exception the caller is already handling.
		/// </summary>
		public void Rollback(IDbTransaction dbTransaction)
		{
			try
			{
				dbTransaction?.Rollback();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns null when there is nothing to save, no connection could be created, or the save
		/// failed and was rolled back. Otherwise it returns the SaveConnections result: true for an
		/// update of an existing row and false for an insert.
		/// </summary>
		public override bool? SaveConnection(Connection connection)
		{
			using (DebugStopwatchManager.Create("Database.SaveConnection", true))
			{
				if (connection == null)
				{
					return null;
				}
				using (IDbConnection dbConnection = CreateDbConnection())
				{
					if (dbConnection == null)
					{
						return null;
					}
					OpenConnection(dbConnection);
					using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
					{
						try
						{
							bool value = SaveConnections(new Connection[1] { connection }, dbTransaction, SecurityProvider);
							dbTransaction.Commit();
							return value;
						}
						catch (Exception ex)
						{
							Rollback(dbTransaction);
							LogManager.LogError(ex);
							UIService.ShowMessage(ex.ToString());
							return null;
						}
					}
				}
			}
		}

		/// <summary>
		/// If the user has no user-info record yet, one is created first, and nothing is saved when
		/// that fails. Security is then reloaded and the content is handed to
		/// ConnectionOverrideManager before the database row is updated.
		/// </summary>
		public override void SaveConnectionOverrides(string content)
		{
			if (!SecurityManager.UserInfoID.HasValue)
			{
				if (!base.Security.CreateInternalUserInfo())
				{
					return;
				}
				string text = content;
				SecurityManager.LoadSecurity(this);
				ConnectionOverrideManager.ConnectionUserOverridesSaverString = text;
			}
			UpdateUserOverrides(content);
		}

		public override bool SaveConnections(Connection[] connections)
		{
			if (connections == null)
			{
				return false;
			}
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				if (dbConnection == null)
				{
					return false;
				}
				OpenConnection(dbConnection);
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					try
					{
						SaveConnections(connections, dbTransaction, SecurityProviderManager.Provider);
						dbTransaction.Commit();
						return true;
					}
					catch (Exception ex)
					{
						Rollback(dbTransaction);
						LogManager.LogError(ex);
						UIService.ShowMessage(ex.ToString());
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Each entry is checked inside the same transaction, so entries saved earlier in the same
		/// call count as existing. The result is true when at least one entry was an update. An
		/// empty sequence gives false, but AfterSaveConnections still runs.
		/// </summary>
		public bool SaveConnections(IEnumerable<Connection> connections, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID = default(Guid?))
		{
			bool result = false;
			List<Connection> list = connections.ToList();
			foreach (Connection item in list)
			{
				// A root entry is checked for duplicates before it is written. For an insert a
				// duplicate aborts the save, and for an update the other roots are deleted.
				bool flag = ConnectionExists(item.ID, dbTransaction);
				if (item.ConnectionType == ConnectionType.MetaSafeRoot)
				{
					DetectExtraRootConnection(item, dbTransaction, repositoryID, flag);
				}
				if (flag)
				{
					UpdateConnection(item, dbTransaction, provider, repositoryID);
				}
				else
				{
					InsertConnection(item, dbTransaction, provider, repositoryID);
				}
				result |= flag;
			}
			AfterSaveConnections(list, dbTransaction);
			return result;
		}

		/// <summary>
		/// Without settings history only the serialised settings column is updated.
		/// </summary>
		public virtual void SaveDataSourceSettings(DataSourceSettings dataSourceSettings, IDbTransaction dbTransaction)
		{
			List<IDbDataParameter> list = new List<IDbDataParameter>();
			list.Add(CreateParameter("@Settings", SerializationManager.SaveObjectToString(dataSourceSettings)));
			if (!DataSourceManager.AllowDataSourceSettingsHistory)
			{
				ExecuteNonQuery($"update {SQLTablePrefix}DatabaseInfo set Settings=?", dbTransaction, list.ToArray());
				return;
			}
			list.Add(CreateParameter("@DataSourceSettingModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)));
			list.Add(CreateParameter("@DataSourceSettingModifiedUserName", ToDBString(SecurityManager.CurrentWindowsUserName)));
			// With history the modifier names are stored too, and both cache IDs get fresh values
			// from SQLNewGuid, so HasSecurityChanged on other clients sees a changed ID and
			// reloads. The statement has no WHERE clause, so every DatabaseInfo row is updated,
			// while ProcessDataSourceSettings reads only the first row.
			ExecuteNonQuery($"update {SQLTablePrefix}DatabaseInfo\nset Settings = ?\n    ,DataSourceSettingModifiedLoggedUserName = ?\n    ,DataSourceSettingModifiedUserName = ?\n    ,ConnectionCacheID = {SQLNewGuid}\n    ,IntelligentCacheID = {SQLNewGuid}", dbTransaction, list.ToArray());
		}

		/// <summary>
		/// Saves the settings through a connection built from connectionString instead of the
		/// configured one. Failures are rolled back and shown, and are not reported to the caller.
		/// </summary>
		public void SaveDataSourceSettings(DataSourceSettings dataSourceSettings, string connectionString)
		{
			using (IDbConnection dbConnection = CreateDbConnection(connectionString))
			{
				if (dbConnection == null)
				{
					return;
				}
				OpenConnection(dbConnection);
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					try
					{
						SaveDataSourceSettings(dataSourceSettings, dbTransaction);
						dbTransaction.Commit();
					}
					catch (Exception ex)
					{
						Rollback(dbTransaction);
						UIService.ShowMessage(ex.ToString());
					}
				}
			}
		}

		public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				if (dbConnection == null)
				{
					return;
				}
				OpenConnection(dbConnection);
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					try
					{
						SaveDataSourceSettings(dataSourceSettings, dbTransaction);
						dbTransaction.Commit();
					}
					catch (Exception ex)
					{
						Rollback(dbTransaction);
						UIService.ShowMessage(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Does nothing while offline or when there is no user ID or it is Guid.Empty. Empty data
		/// deletes the stored setting. Otherwise an existence check chooses between update and
		/// insert, and each step opens its own connection.
		/// </summary>
		public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
		{
			if (OfflineManager.IsOffline)
			{
				return;
			}
			Guid valueOrDefault = SecurityManager.UserInfoID.GetValueOrDefault();
			if (!(valueOrDefault == Guid.Empty))
			{
				if (string.IsNullOrEmpty(data))
				{
					DeleteUserRoamingSettings(valueOrDefault, settingType);
					return;
				}
				if (string.IsNullOrEmpty(cacheId))
				{
					cacheId = Guid.NewGuid().ToString();
				}
				if (ExistsUserRoamingSettings(settingType))
				{
					UpdateUserRoamingSettings(settingType, cacheId, data, valueOrDefault);
				}
				else
				{
					InsertRoamingSettings(settingType, cacheId, data, valueOrDefault);
				}
			}
		}

		/// <summary>
		/// In the base class GetSchemaXml returns null, so subclasses supply the schema text. Any
		/// failure is logged silently and shown with its message instead of being thrown.
		/// </summary>
		public void SendSchemaToSupport(string body = null)
		{
			try
			{
				string text;
				using (new WaitCursor())
				{
					text = GetSchemaXml();
				}
				if (RDMOManager.SendSchemaMessage(text, body))
				{
					UIService.ShowMessage(MsgResources.YourDatabaseSchemaWasSentToUsForAnalysisThankYou);
				}
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex);
				UIService.ShowErrorMessage(string.Format(MsgResources.SchemaDumpFailedWithErrorXXY, Environment.NewLine, ex.Message));
			}
		}

		/// <summary>
		/// XmlSerializer calls ShouldSerialize methods by name, so empty values are left out of the
		/// saved XML.
		/// </summary>
		public virtual bool ShouldSerializeDBLoginUserName()
		{
			return !string.IsNullOrEmpty(DBLoginUserName);
		}

		public virtual bool ShouldSerializeSafeDBLoginPassword()
		{
			return !string.IsNullOrEmpty(SafeDBLoginPassword);
		}

		public void ShowUpgradeError(Exception ex, DatabaseUpgradeAction action)
		{
			UIService.ShowValidationMessage(MsgResources.ADatabaseUpgradeIsRequiredConnectTo + ex.Message);
		}

		/// <summary>
		/// Shows the initialising text for silent upgrades and the upgrading text otherwise. The
		/// value 500 is passed to UIService unchanged.
		/// </summary>
		public void ShowWaitProgress(bool silent)
		{
			string text = (silent ? MsgResources.InitializingDataSource : MsgResources.UpgradingDatabase);
			UIService.ShowWaitProgress(text, 500);
		}

		/// <summary>
		/// Splits on ";" except inside single or double quotes, and keeps the quotes in each piece.
		/// For example "Server=a;Password='x;y';" gives ["Server=a", "Password='x;y'"]. Text after
		/// the last ";" is dropped, so "A=1;B=2" gives only ["A=1"], which is why
		/// InjectAdvancedSettings first makes sure the string ends with ";".
		/// </summary>
		public string[] SplitConnectionString(string connectionString)
		{
			List<string> list = new List<string>();
			bool flag = false;
			char c = ' ';
			List<char> list2 = new List<char>();
			foreach (char c2 in connectionString)
			{
				if (!flag)
				{
					if (c2 == '\'' || c2 == '"')
					{
						c = c2;
						list2.Add(c2);
						flag = true;
						continue;
					}
				}
				// Only the quote character that opened the section closes it, so a double quote
				// inside single quotes is kept as plain text.
				if (flag && c2 == c)
				{
					c = ' ';
					flag = false;
					list2.Add(c2);
				}
				else if (!flag && c2 == ';')
				{
					list.Add(new string(list2.ToArray()));
					list2.Clear();
				}
				else
				{
					list2.Add(c2);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// For example ("day", -7, "GETUTCDATE()") gives "dateadd(day, -7, GETUTCDATE())".
		/// Subclasses override this for servers that use other date syntax.
		/// </summary>
		public virtual string SQLGetDateAdd(string datepart, int number, string dateString)
		{
			return $"dateadd({datepart}, {number}, {dateString})";
		}

		public virtual string TestConnection(string connectionString = null)
		{
			return null;
		}

		/// <summary>
		/// The target line shows Upgrader.UpgradeActionCount next to the current DatabaseVersion.
		/// </summary>
		public bool UpgradeConfirmationPrompt()
		{
			string message = string.Format("{0}\r\r{1}: {2}\r{3}: {4}\r{5}: {6}", UIResources.lblDatabaseUpgradeRequired, UIResources.lblDataSourceName, base.Name, UIResources.lblCurrentVersion, DatabaseVersion, UIResources.lblTargetVersion, base.Upgrader.UpgradeActionCount);
			return UIService.ShowConfirmationMessage(message, false, System.Windows.Forms.MessageBoxIcon.Question);
		}

		public virtual bool ValidateDatabase(Action<string> logInfo)
		{
			return true;
		}

		/// <summary>
		/// Null becomes DBNull, and a maxLength of zero or less means no limit. Otherwise the text
		/// is cut to maxLength characters: "abcdef" with 4 gives "abcd", and "abcd" with 4 is
		/// returned unchanged.
		/// </summary>
		internal static object ToDBString(string value, int maxLength = 0)
		{
			if (value == null)
			{
				return DBNull.Value;
			}
			if (maxLength <= 0)
			{
				return value;
			}
			if (value.Length < maxLength)
			{
				return value;
			}
			return value.Substring(0, maxLength);
		}

		internal virtual void AfterSaveConnections(IEnumerable<Connection> connections, IDbTransaction dbTransaction)
		{
		}

		/// <summary>
		/// Loads every entry of one repository inside the caller's transaction. The cache-version
		/// filter and the deleted, max-version and repository result sets are left out, so only the
		/// connection rows come back.
		/// </summary>
		internal Connection[] GetAllRepositoryEntries(Guid repositoryID, IDbTransaction transaction)
		{
			using (DebugStopwatchManager.Create("Database.GetConnections", true))
			{
				List<Connection> list = new List<Connection>();
				List<DatabaseConnectionInformation> list2 = new List<DatabaseConnectionInformation>();
				using (IDbCommand dbCommand = CreateGetAllRepositoryEntriesCommand(transaction.Connection, repositoryID))
				{
					dbCommand.Transaction = transaction;
					using (DebugStopwatchManager.Create(FormatLogSQL(dbCommand.CommandText), true, ProfilerLevel.Verbose))
					{
						using (IDataReader dataReader = dbCommand.ExecuteReader())
						{
							ReadConnections(dataReader, list2);
						}
					}
				}
				DecryptAndDeserializeConnections(list2, list);
				foreach (DatabaseConnectionInformation item in list2)
				{
					item.Dispose();
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// When stored settings are unsupported, default settings naming the default security
		/// provider are returned without querying. Otherwise DatabaseInfo is read, on a new
		/// connection when dbTransaction is null.
		/// </summary>
		internal virtual DataSourceSettings GetDataSourceSettings(IDbTransaction dbTransaction)
		{
			if (!SupportStoredDataSourceSettings)
			{
				return new DataSourceSettings
				{
					SecurityProviderName = DefaultSecurityProvider.ProviderName
				};
			}
			DataTable data = GetData("SELECT * FROM " + SQLTablePrefix + "DatabaseInfo", null, dbTransaction);
			return ProcessDataSourceSettings(data);
		}

		internal virtual string GetProcessUnableToSaveUserInfoMesage(Exception exception)
		{
			return MsgResources.UnableToSaveTheUserInTheDatabaseCrLfCrLf;
		}

		/// <summary>
		/// The base class returns the string unchanged. Overrides apply the database name
		/// (CreateDbConnection passes "master") and the connect timeout.
		/// </summary>
		internal virtual string InjectConnectionString(string connectionString, string database = null, int? timeout = default(int?))
		{
			return connectionString;
		}

		/// <summary>
		/// Return a single space so they can be spliced into SQL without changing it. Dialects that
		/// limit rows with TOP or LIMIT override them.
		/// </summary>
		internal virtual string SQLLimit(int count = 1)
		{
			return " ";
		}

		internal virtual string SQLTop(int count = 1)
		{
			return " ";
		}

		/// <summary>
		/// Keeps the array order, which PrepareDbCommand depends on. With SqlClient a parameter
		/// object can belong to only one command, so an array can't be reused for a second command.
		/// </summary>
		protected static void AddParameters(IDbCommand dbCommand, IDbDataParameter[] dbParameters)
		{
			if (!ArrayUtils.IsNullOrEmpty(dbParameters))
			{
				IDbDataParameter[] array = dbParameters;
				foreach (IDbDataParameter value in array)
				{
					dbCommand.Parameters.Add(value);
				}
			}
		}

		/// <summary>
		/// Returns null unless verbose profiling is on. Otherwise it lists the SQL and each
		/// parameter on its own line as name:value, with byte arrays written in hex.
		/// </summary>
		protected static string FormatLogSQL(IDbCommand command)
		{
			if (!BusinessManager.OptionService.IsProfilerLevel(ProfilerLevel.Verbose))
			{
				return null;
			}
			string arg = "--> " + command.CommandText;
			return command.Parameters.Cast<IDataParameter>().Aggregate(arg, (string current, IDataParameter parameter) => string.Format("{0}{1}    {2}:{3}", current, Environment.NewLine, parameter.ParameterName, (parameter.Value is byte[] array) ? array.ToHex(true) : parameter.Value));
		}

		protected static string FormatLogSQL(string sql)
		{
			return "--> " + sql;
		}

		/// <summary>
		/// A NULL column or a null reader gives Guid.Empty instead of null.
		/// </summary>
		protected static Guid ReadGuid(IDataReader dataReader, int columnIndex)
		{
			Guid? guid = ReadNullGuid(dataReader, columnIndex);
			if (guid.HasValue)
			{
				return guid.Value;
			}
			return Guid.Empty;
		}

		protected static int ReadInt(IDataReader dataReader, int columnIndex)
		{
			if (dataReader == null)
			{
				return 0;
			}
			if (dataReader.IsDBNull(columnIndex))
			{
				return 0;
			}
			return dataReader.GetInt32(columnIndex);
		}

		/// <summary>
		/// Accepts a native Guid column or any value whose text form parses as a GUID, such as a
		/// character column from a server without a GUID type.
		/// </summary>
		protected static Guid? ReadNullGuid(IDataReader dataReader, int columnIndex)
		{
			if (dataReader == null)
			{
				return null;
			}
			if (dataReader.IsDBNull(columnIndex))
			{
				return null;
			}
			object value = dataReader.GetValue(columnIndex);
			if (value is Guid)
			{
				return (Guid)value;
			}
			return new Guid(value.ToString());
		}

		protected static string ReadNullString(IDataReader dataReader, int columnIndex)
		{
			if (dataReader == null)
			{
				return null;
			}
			if (dataReader.IsDBNull(columnIndex))
			{
				return null;
			}
			return dataReader.GetString(columnIndex);
		}

		/// <summary>
		/// Unlike CreateParameter, a null value is not turned into DBNull, so callers pass values
		/// that are already database-ready, such as the results of GetGuidValue.
		/// </summary>
		protected void AddParameter(IDbCommand dbCommand, string name, object value)
		{
			if (dbCommand != null)
			{
				IDbDataParameter dbDataParameter = dbCommand.CreateParameter();
				dbDataParameter.ParameterName = name;
				dbDataParameter.Value = value;
				dbCommand.Parameters.Add(dbDataParameter);
			}
		}

		protected virtual void BeforeExecuteUpgrade(DatabaseUpgradeAction action)
		{
		}

		/// <summary>
		/// Sets the credentials to null, while ResetCredentialCache sets them to empty values.
		/// </summary>
		protected override void BeforeLogoff()
		{
			ConnectionPassword = null;
			ConnectionDomain = null;
			ConnectionUserName = null;
		}

		/// <summary>
		/// Counts inside the given transaction, so a row inserted earlier in the same save is
		/// found.
		/// </summary>
		protected virtual bool ConnectionExists(Guid connectionID, IDbTransaction transaction)
		{
			IDbDataParameter[] parameters = new IDbDataParameter[1]
			{
				CreateParameter("@ID", GetGuidValue(connectionID))
			};
			return ExecuteScalar($"select count(*) from {SQLTablePrefix}Connections where id=?", transaction, parameters) > 0;
		}

		protected virtual IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
		{
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			((IDbDataAdapter)sqlDataAdapter).SelectCommand = dbCommand;
			return sqlDataAdapter;
		}

		protected virtual IDbDataParameter CreateParameter()
		{
			return new SqlParameter();
		}

		protected override SecuritySubDataSource CreateSecuritySubDataSource()
		{
			return new DatabaseSecuritySubDataSource();
		}

		/// <summary>
		/// When version history is supported, the row's modified date and user names are updated
		/// first. The last state of the row before deletion therefore records who deleted it. Both
		/// statements run in the caller's transaction.
		/// </summary>
		protected virtual void DeleteConnection(Connection connection, IDbTransaction dbTransaction)
		{
			if (base.Log.IsVersionHistorySupported)
			{
				string sql = $"update {SQLTablePrefix}Connections set ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? WHERE ID=?";
				List<IDbDataParameter> list = new List<IDbDataParameter>();
				list.Add(CreateParameter("@ModifiedDate", DateTime.UtcNow));
				list.Add(CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)));
				list.Add(CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)));
				list.Add(CreateParameter("@ID", GetGuidValue(connection.ID)));
				ExecuteNonQuery(sql, dbTransaction, list.ToArray());
			}
			IDbDataParameter[] parameters = new IDbDataParameter[1]
			{
				CreateParameter("@ID", GetGuidValue(connection.ID))
			};
			ExecuteNonQuery($"delete from {SQLTablePrefix}Connections WHERE ID = ?", dbTransaction, parameters);
		}

		/// <summary>
		/// Looks for other root-type rows in the same repository, treating a null RepositoryID as
		/// the default one. Finding none ends the check. On an insert a duplicate throws
		/// RootException, which makes the caller roll back. On an update the other roots are
		/// deleted so only the saved root remains.
		/// </summary>
		protected virtual void DetectDuplicateRoots(Connection root, IDbTransaction dbTransaction, string repositoryId, bool update)
		{
			if (root == null || dbTransaction == null)
			{
				return;
			}
			string text = "select 1\nfrom {0}Connections c\nwhere c.ID != ? and c.ConnectionType = ?{1}";
			bool flag = base.Security != null && base.Security.IsRepositorySupported;
			string arg = (flag ? $" and {SQLIsNullSyntax}(c.RepositoryID, ?) = ?" : string.Empty);
			text = string.Format(text, SQLTablePrefix, arg);
			List<IDbDataParameter> list = new List<IDbDataParameter>();
			list.Add(CreateParameter("@ID", GetGuidValue(root.ID)));
			list.Add(CreateParameter("@ConnectionType", (int)ConnectionType.MetaSafeRoot));
			if (flag)
			{
				list.Add(CreateParameter("@DefaultRepositoryID", GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
				list.Add(CreateParameter("@RepositoryID", GetGuidValue(repositoryId, ConnectionDefinitionManager.DefaultRepositoryID)));
			}
			// "select 1" returns 1 when a duplicate exists and null when there is none. Parameters
			// follow the "?" order: ID, type, default repository, then repository.
			object value = ExecuteScalar<object>(text, dbTransaction, list.ToArray());
			if (value == null || value == DBNull.Value)
			{
				return;
			}
			if (!update)
			{
				throw new RootException("Duplicate root creation detected!");
			}
			// The delete repeats the same filter and a new parameter list, because each parameter
			// object can belong to only one command.
			text = "delete c\nfrom {0}Connections c\nwhere c.ID != ? and c.ConnectionType = ?{1}";
			arg = (flag ? $" and {SQLIsNullSyntax}(c.RepositoryID, ?) = ?" : string.Empty);
			text = string.Format(text, SQLTablePrefix, arg);
			list = new List<IDbDataParameter>();
			list.Add(CreateParameter("@ID", GetGuidValue(root.ID)));
			list.Add(CreateParameter("@ConnectionType", (int)ConnectionType.MetaSafeRoot));
			if (flag)
			{
				list.Add(CreateParameter("@DefaultRepositoryID", GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
				list.Add(CreateParameter("@RepositoryID", GetGuidValue(repositoryId, ConnectionDefinitionManager.DefaultRepositoryID)));
			}
			ExecuteNonQuery(text, dbTransaction, list.ToArray());
		}

		/// <summary>
		/// Reads the column named by CacheFieldName under a fixed alias from the first row of
		/// DatabaseInfo.
		/// </summary>
		protected virtual string GetConnectionCacheID()
		{
			return ExecuteScalar<string>($"select {CacheFieldName} as ConnectionCacheID From {SQLTablePrefix}DatabaseInfo");
		}

		/// <summary>
		/// Reads root entries through the given connection string without a table prefix or
		/// repository filter and returns the first one that decrypts, or null.
		/// </summary>
		protected Connection GetInitialConnectionRoot(string connectionString)
		{
			using (DebugStopwatchManager.Create("GetInitialConnectionRoot", true))
			{
				List<DatabaseConnectionInformation> list = new List<DatabaseConnectionInformation>();
				using (IDbConnection dbConnection = CreateDbConnection(connectionString))
				{
					if (dbConnection == null)
					{
						return null;
					}
					using (IDbCommand dbCommand = CreateDbCommand("select c.ID, c.Data, c.AttachmentCount, c.AttachmentPrivateCount, c.TodoOpenCount, c.HandbookCount, c.SecurityGroup from Connections c where ConnectionType = ?;", dbConnection))
					{
						OpenConnection(dbConnection);
						AddParameter(dbCommand, "@ConnectionType", (int)ConnectionType.MetaSafeRoot);
						PrepareDbCommand(dbCommand);
						using (DebugStopwatchManager.Create(FormatLogSQL(dbCommand.CommandText), true, ProfilerLevel.Verbose))
						{
							using (IDataReader dataReader = dbCommand.ExecuteReader())
							{
								ReadConnections(dataReader, list);
							}
						}
					}
				}
				List<Connection> list2 = new List<Connection>();
				DecryptAndDeserializeConnections(list, list2);
				if (list2.Count > 0)
				{
					return list2[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Runs SQLMaxVersion with the current, default and global repository IDs and reads only
		/// the first row.
		/// </summary>
		protected virtual byte[] GetMaxSessionVersion()
		{
			IDbDataParameter[] parameters = new IDbDataParameter[3]
			{
				CreateParameter("@RepositoryID", GetGuidValue(RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID)),
				CreateParameter("@DefaultRepositoryID", GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)),
				CreateParameter("@GlobalRepositoryID", GetGuidValue(RepositoryManager.GlobalRepositoryID))
			};
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				using (IDataReader dataReader = ExecuteReader(SQLMaxVersion, dbConnection, parameters))
				{
					while (dataReader.Read())
					{
						byte[] array = ConvertVersionToBytes(dataReader[0]);
						byte[] array2 = ConvertVersionToBytes(dataReader[1]);
						// A null maximum means there are no matching rows, so the minimum version
						// is returned.
						if (array == null)
						{
							return BaseConnectionDataSource.MinVersion;
						}
						// If ByteArrayComparer finds the server's current row-version counter
						// below the highest stored version, the data is inconsistent and the data
						// source is disconnected. The message offers a repair only when
						// SupportResetConnectionHistorySQL is true.
						if (ByteArrayComparer.CompareArray(array2, array) < 0)
						{
							throw new DisconnectConnectionException(SupportResetConnectionHistorySQL ? MsgResources.YourUnderlyingDatabaseHasInconsistencyIssuesFixIT : MsgResources.YourUnderlyingDatabaseHasInconsistencyIssues, this);
						}
						return array;
					}
				}
				return BaseConnectionDataSource.MinVersion;
			}
		}

		/// <summary>
		/// Templates go to the global repository and an explicit repositoryID comes next. Otherwise
		/// the current RepositoryID is used, falling back to the default repository when it is
		/// blank or not a GUID.
		/// </summary>
		protected object GetRepositoryID(Connection connection, Guid? repositoryID)
		{
			if (connection.IsTemplate)
			{
				return GetGuidValue(RepositoryManager.GlobalRepositoryID);
			}
			if (repositoryID.HasValue)
			{
				return GetGuidValue(repositoryID);
			}
			return GetGuidValue(RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID);
		}

		/// <summary>
		/// Merges AdvancedParameters into the connection string. A key is the text before the first
		/// "=", compared untrimmed and case-sensitively, and the first occurrence of a key wins. So
		/// advanced lines can add keys but can't override keys already in the string.
		/// </summary>
		protected virtual string InjectAdvancedSettings(string connectionString)
		{
			connectionString = StringUtils.EnsureTraillingString(connectionString, ";");
			// For example "Server=a;Database=b" gives the pairs (Server, "Server=a") and
			// (Database, "Database=b"). Pieces without "=" are dropped.
			List<KeyValuePair<string, string>> list = (from t in (from t in SplitConnectionString(connectionString)
				where t.Contains("=")
				select new KeyValuePair<string, string>(t.Split(new char[1] { '=' }).FirstOrDefault(), t))
				where !string.IsNullOrEmpty(t.Key)
				select t).ToList();
			// Starts as an empty list, then collects the string's pairs without duplicate keys.
			List<KeyValuePair<string, string>> output = list.Where((KeyValuePair<string, string> t) => false).ToList();
			list.ForEach(delegate(KeyValuePair<string, string> i)
			{
				if (output.All((KeyValuePair<string, string> p) => p.Key != i.Key))
				{
					output.Add(i);
				}
			});
			// For example the advanced lines "Database=c\nTimeout=5\nFoo=" with the string above
			// give "Server=a;Database=b;Timeout=5;". "Database=c" is ignored because the key
			// exists, and "Foo=" is dropped because it ends with "=".
			string[] array = (from g in (AdvancedParameters ?? string.Empty).Split(new string[1] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
				select g.Trim()).ToArray();
			if (ArrayUtils.IsNullOrEmpty(array))
			{
				return StringUtils.EnsureTraillingString(output.Select((KeyValuePair<string, string> p) => p.Value).Aggregate((string p, string n) => p + ";" + n), ";");
			}
			List<KeyValuePair<string, string>> list2 = (from t in array.Select((string t) => new KeyValuePair<string, string>(t.Split(new char[1] { '=' }).FirstOrDefault(), t))
				where !string.IsNullOrEmpty(t.Key)
				select t).Where((KeyValuePair<string, string> t) => !t.Value.Trim().EndsWith("=")).ToList();
			list2.ForEach(delegate(KeyValuePair<string, string> i)
			{
				if (output.All((KeyValuePair<string, string> t) => t.Key != i.Key))
				{
					output.Add(i);
				}
			});
			return StringUtils.EnsureTraillingString(output.Select((KeyValuePair<string, string> p) => p.Value).Aggregate((string p, string n) => p + ";" + n), ";");
		}

		/// <summary>
		/// Replaces every {REPOSITORY} marker present at the time of the call. The marker is
		/// removed when repositories are off or allEntries is set. Otherwise it becomes a filter on
		/// the current, default and global repositories. filterPrefix then turns into " and " so a
		/// later filter joins the same WHERE clause.
		/// </summary>
		protected virtual void InjectRepositorySql(IDbCommand dbCommand, ref string filterPrefix, bool allEntries = false, string tableAlias = "c", bool includeMovedToOtherRepo = false)
		{
			if (dbCommand == null || !IsAdvancedDataSource)
			{
				return;
			}
			if (base.Security == null || !base.Security.IsRepositorySupported || allEntries)
			{
				dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", string.Empty);
				return;
			}
			// With includeMovedToOtherRepo the clause grows a second branch that matches history
			// rows of type 'M' whose repository is not one of the three, which are entries moved
			// away from the current repository.
			string arg = ((!includeMovedToOtherRepo) ? string.Empty : string.Format(") or ({0}.HistoryType = 'M' and {1}({0}.RepositoryID, ?) not in (?, ?)", tableAlias, SQLIsNullSyntax));
			dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", $"{filterPrefix}{SQLIsNullSyntax}({tableAlias}.RepositoryID, ?) in (?, ?){arg}");
			// For alias "c" the suffix is empty, so the names are @DefaultRepositoryID,
			// @RepositoryID and @GlobalRepositoryID, which the named parameters in SQLMaxVersion
			// rely on. Alias "ch" gives @RepositoryIDch and similar names, which avoids clashes in
			// the same batch.
			tableAlias = ((tableAlias == "c") ? string.Empty : tableAlias);
			AddParameter(dbCommand, "@DefaultRepositoryID" + tableAlias, ConnectionDefinitionManager.DefaultRepositoryID);
			Guid value = (RepositoryID.IsGuid() ? new Guid(RepositoryID) : ConnectionDefinitionManager.DefaultRepositoryID);
			AddParameter(dbCommand, "@RepositoryID" + tableAlias, GetGuidValue(value, ConnectionDefinitionManager.DefaultRepositoryID));
			AddParameter(dbCommand, "@GlobalRepositoryID" + tableAlias, GetGuidValue(RepositoryManager.GlobalRepositoryID));
			if (includeMovedToOtherRepo)
			{
				AddParameter(dbCommand, "@DefaultRepositoryID2" + tableAlias, ConnectionDefinitionManager.DefaultRepositoryID);
				AddParameter(dbCommand, "@RepositoryID2" + tableAlias, GetGuidValue(value, ConnectionDefinitionManager.DefaultRepositoryID));
				AddParameter(dbCommand, "@GlobalRepositoryID2" + tableAlias, GetGuidValue(RepositoryManager.GlobalRepositoryID));
			}
			filterPrefix = " and ";
		}

		/// <summary>
		/// Entries are serialised in legacy mode and encrypted by the provider. If encryption
		/// yields nothing, the entry is skipped silently and no row is inserted and no error is
		/// raised.
		/// </summary>
		protected void InsertConnection(Connection connection, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID)
		{
			connection.SerializationMode = SerializationMode.Legacy;
			string text = provider.Encrypt(this, connection);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			text = EncryptWithEncryptionConfig(text);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			string text2 = "INSERT INTO {TABLE-PREFIX}Connections (ID, Data) VALUES (?, ?)";
			List<IDbDataParameter> list = new List<IDbDataParameter>();
			list.Add(CreateParameter("@ID", GetGuidValue(connection.ID)));
			list.Add(CreateParameter("@Data", text));
			// On advanced data sources the searchable columns are stored next to the encrypted
			// data. The parameters are added in column order, followed by the repository ID when
			// the {REPOSITORY} markers are filled in.
			if (IsAdvancedDataSource)
			{
				text2 = "INSERT INTO {TABLE-PREFIX}Connections (ID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, UnsafePassword{REPOSITORY}) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?{REPOSITORY-VALUE})";
				// An empty security group is stored as NULL instead of an empty GUID.
				object value = connection.SecurityGroup;
				if (value.ToGuid() == Guid.Empty)
				{
					value = DBNull.Value;
				}
				list.Add(CreateParameter("@SecurityGroup", value));
				list.Add(CreateParameter("@Name", connection.Name));
				list.Add(CreateParameter("@ConnectionType", connection.ConnectionType));
				list.Add(CreateParameter("@ConnectionSubType", connection.ConnectionSubType));
				list.Add(CreateParameter("@GroupName", connection.Group));
				list.Add(CreateParameter("@MetaData", RDMOBusinessHelper.GetMetaDataString(connection)));
				list.Add(CreateParameter("@CreationDate", DateTime.UtcNow));
				list.Add(CreateParameter("@ModifiedDate", DateTime.UtcNow));
				list.Add(CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)));
				list.Add(CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)));
				SetUnsafePasswordParameter(connection, list);
				if (base.Security != null && base.Security.IsRepositorySupported)
				{
					text2 = text2.Replace("{REPOSITORY}", ", RepositoryID");
					text2 = text2.Replace("{REPOSITORY-VALUE}", ", ?");
					list.Add(CreateParameter("@RepositoryID", GetRepositoryID(connection, repositoryID)));
				}
				else
				{
					text2 = text2.Replace("{REPOSITORY}", string.Empty);
					text2 = text2.Replace("{REPOSITORY-VALUE}", string.Empty);
				}
			}
			text2 = text2.Replace("{TABLE-PREFIX}", SQLTablePrefix);
			ExecuteNonQuery(text2, dbTransaction, list.ToArray());
		}

		protected virtual bool IsReadyToQueryDatabase()
		{
			return true;
		}

		/// <summary>
		/// startTag appends "%" and endTag prepends it, so ("abc", true, false) gives "abc%",
		/// (false, true) gives "%abc" and both give "%abc%". An empty value gives "%" when either
		/// flag is set and an empty string otherwise.
		/// </summary>
		protected virtual string LikeEscapeString(string value, bool startTag = true, bool endTag = true)
		{
			if (string.IsNullOrEmpty(value))
			{
				if (!(startTag || endTag))
				{
					return string.Empty;
				}
				return "%";
			}
			if (startTag && !value.EndsWith("%"))
			{
				value += "%";
			}
			if (endTag && !value.StartsWith("%"))
			{
				value = "%" + value;
			}
			return value;
		}

		/// <summary>
		/// An empty table gives fresh settings that are not saved. Otherwise the first row also
		/// sets ConnectionCacheID from the column chosen by CacheFieldName.
		/// </summary>
		protected virtual DataSourceSettings ProcessDataSourceSettings(DataTable dataTable)
		{
			if (dataTable.Rows.Count == 0)
			{
				return DataSourceManager.CreateNewDataSourceSettings();
			}
			DataRow dataRow = dataTable.Rows[0];
			if (dataTable.Columns.Contains(CacheFieldName))
			{
				base.ConnectionCacheID = dataRow[CacheFieldName].ToString();
			}
			string text = string.Empty;
			if (dataTable.Columns.Contains("Licenses"))
			{
				text = dataRow["Licenses"].ToString();
			}
			string text2 = null;
			if (dataTable.Columns.Contains("Settings"))
			{
				text2 = dataRow["Settings"].ToString();
			}
			// When no settings are stored, new ones are created and saved at once through a
			// separate connection and transaction, not the caller's transaction.
			if (string.IsNullOrEmpty(text2))
			{
				DataSourceSettings dataSourceSettings = DataSourceManager.CreateNewDataSourceSettings();
				SaveDataSourceSettings(dataSourceSettings);
				InjectLicense(dataSourceSettings, text);
				return dataSourceSettings;
			}
			try
			{
				DataSourceSettings dataSourceSettings2 = SerializationManager.LoadObjectFromString<DataSourceSettings>(text2, false);
				// Settings without a database ID get a new upper-case GUID, and the settings are
				// saved straight away so the ID stays the same on later reads.
				if (string.IsNullOrEmpty(dataSourceSettings2.DBID))
				{
					dataSourceSettings2.DBID = Guid.NewGuid().ToString().ToUpperInvariant();
					SaveDataSourceSettings(dataSourceSettings2);
				}
				InjectLicense(dataSourceSettings2, text);
				return dataSourceSettings2;
			}
			catch (Exception ex)
			{
				// Unreadable settings are logged, and shown raw when a debug level is set. Fresh
				// default settings are returned but not saved, so the stored text is kept.
				LogManager.LogError(ex.ToString());
				if (OptionManager.Options.DebugLevel > 0)
				{
					UIService.ShowErrorMessage(text2);
				}
				return DataSourceManager.CreateNewDataSourceSettings();
			}
		}

		/// <summary>
		/// Unless readNextResult is false, the reader first moves to the next result set. A missing
		/// row or a NULL first column gives null, which GetConnections treats as the repository
		/// being unavailable.
		/// </summary>
		protected virtual RepositoryEntity ReadRepository(IDataReader dataReader, bool readNextResult = true)
		{
			if (dataReader == null)
			{
				return null;
			}
			if (!base.Security.IsRepositorySupported)
			{
				return null;
			}
			if (!readNextResult || dataReader.NextResult())
			{
				if (dataReader.Read())
				{
					if (dataReader[0] == DBNull.Value)
					{
						return null;
					}
					return RepositoryEntity.FromDataReader(dataReader);
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// The license list is serialised and encrypted with Key(). An empty list, or encryption
		/// that yields nothing, stores NULL. The update has no WHERE clause and the result is Ok
		/// whenever the update does not throw.
		/// </summary>
		protected override BaseResultEntity SaveLicense(DataSourceLicense[] licenses)
		{
			object value = DBNull.Value;
			if (!ArrayUtils.IsNullOrEmpty(licenses))
			{
				string text = BusinessManager.EncryptionService.EncryptBasic(SerializationManager.SaveObjectToString(licenses), Key());
				if (!string.IsNullOrEmpty(text))
				{
					value = text;
				}
			}
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				string sql = "UPDATE " + SQLTablePrefix + "DatabaseInfo SET Licenses = ?";
				IDbDataParameter[] parameters = new IDbDataParameter[1]
				{
					CreateParameter("@Licenses", value)
				};
				ExecuteNonQuery(sql, parameters);
			}
			return new SaveInfoEntity(SaveResult.Ok);
		}

		/// <summary>
		/// The column is filled only when SecurityManager.ConnectionUnsafePassword is set, and is
		/// NULL otherwise. The parameter is appended at the position of UnsafePassword in the
		/// insert and update statements.
		/// </summary>
		protected void SetUnsafePasswordParameter(Connection connection, List<IDbDataParameter> parameters)
		{
			string value = null;
			if (!string.IsNullOrEmpty(SecurityManager.ConnectionUnsafePassword))
			{
				value = EncryptUnsafePassword(ConnectionTypeManager.GetHostPassword(connection));
			}
			parameters.Add(CreateParameter("@UnsafePassword", value));
		}

		/// <summary>
		/// The base class keeps the batch as one command, so ReadConnections walks every result set
		/// through one reader. Overrides for servers that can't batch return separate commands in
		/// result order: connections, deleted entries, version, repository.
		/// </summary>
		protected virtual IEnumerable<IDbCommand> SplitCommands(IDbCommand dbCommand)
		{
			if (dbCommand == null)
			{
				return new IDbCommand[0];
			}
			return new IDbCommand[1] { dbCommand };
		}

		/// <summary>
		/// Encryption works as in InsertConnection. In the simple form the ID is the last parameter
		/// for the trailing "where ID = ?".
		/// </summary>
		protected virtual void UpdateConnection(Connection connection, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID)
		{
			connection.SerializationMode = SerializationMode.Legacy;
			string text = provider.Encrypt(this, connection);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			text = EncryptWithEncryptionConfig(text);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			string text2 = "update {TABLE-PREFIX}Connections set Data=? where ID = ?";
			List<IDbDataParameter> list = new List<IDbDataParameter>();
			list.Add(CreateParameter("@Data", text));
			// Records whether @ID is still missing. The repository branch adds @ID itself in its
			// own position and clears this.
			bool flag = true;
			if (IsAdvancedDataSource)
			{
				text2 = "update {TABLE-PREFIX}Connections set Data = ?, SecurityGroup = ?, Name = ? , ConnectionType = ?, ConnectionSubType = ?, GroupName = ?, MetaData = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ?, UnsafePassword = ?{PERMISSION_CHANGED}{REPOSITORY} where ID = ?;";
				object value = connection.SecurityGroup;
				if (value.ToGuid() == Guid.Empty)
				{
					value = DBNull.Value;
				}
				list.Add(CreateParameter("@SecurityGroup", value));
				list.Add(CreateParameter("@Name", connection.Name));
				list.Add(CreateParameter("@ConnectionType", connection.ConnectionType));
				list.Add(CreateParameter("@ConnectionSubType", connection.ConnectionSubType));
				list.Add(CreateParameter("@GroupName", connection.Group));
				list.Add(CreateParameter("@MetaData", RDMOBusinessHelper.GetMetaDataString(connection)));
				list.Add(CreateParameter("@ModifiedDate", DateTime.UtcNow));
				list.Add(CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)));
				list.Add(CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)));
				SetUnsafePasswordParameter(connection, list);
				// When permissions changed, a new PermissionCacheID is written. Its parameter
				// comes before the repository one because {PERMISSION_CHANGED} comes before
				// {REPOSITORY} in the text.
				if (base.Security != null && base.Security.IsPermissionChangedSupported && connection.PermissionChanged)
				{
					text2 = text2.Replace("{PERMISSION_CHANGED}", $", {"PermissionCacheID"} = ? ");
					list.Add(CreateParameter("@PermissionCacheID", GetGuidValue(Guid.NewGuid())));
				}
				else
				{
					text2 = text2.Replace("{PERMISSION_CHANGED}", string.Empty);
				}
				if (base.Security != null && base.Security.IsRepositorySupported)
				{
					// The update is wrapped in a T-SQL batch that first finds out whether the row
					// is changing repository. If it is, the batch resets ConnectionCacheID, marks
					// the latest history entry as 'M', and points all history and log rows of the
					// entry at the new repository.
					string text3 = "declare @movingRepository bit; set @movingRepository = 0;\n\nif not exists (select 1 from {TABLE-PREFIX}Connections where ID = @ID and coalesce(RepositoryID, @DefaultRepositoryID) = coalesce(@RepositoryID, @DefaultRepositoryID))\nbegin\n    set @movingRepository = 1;\nend;\n\n{UPDATE}\n\nif (@movingRepository = 1)\nbegin\n    -- this is no longer needed, we don't support Simple Caching anymore - jdoe - 09/06/2018\n    update {TABLE-PREFIX}DatabaseInfo set ConnectionCacheID = newid();\n\n    declare @HistoryID int;\n    select @HistoryID = max(ID) from {TABLE-PREFIX}ConnectionHistory where ConnectionID = @ID;\n\n    update {TABLE-PREFIX}ConnectionHistory set HistoryType = 'M' where ID = @HistoryID;\n\n    update {TABLE-PREFIX}ConnectionHistory\n    set\n        RepositoryID = @RepositoryID{SUPPORT-ORIGINAL-REPOSITORY-ID}\n    where ConnectionID = @ID;\n\n    update {TABLE-PREFIX}ConnectionLog\n    set\n        RepositoryID = @RepositoryID{SUPPORT-ORIGINAL-REPOSITORY-ID}\n    where ConnectionID = @ID;\nend;";
					text2 = text3.Replace("{SUPPORT-ORIGINAL-REPOSITORY-ID}", (IsOriginalRepositoryIDSupported ? ",\n        OriginalRepositoryID = coalesce(OriginalRepositoryID, RepositoryID, @DefaultRepositoryID)" : string.Empty)).Replace("{UPDATE}", text2);
					text2 = text2.Replace("{REPOSITORY}", $", {"RepositoryID"} = ?");
					// The placeholders of the inner update are renamed to @RepositoryID and then
					// @ID, and the wrapping batch uses those same variables by name. Adding them
					// in this order is therefore required.
					list.Add(CreateParameter("@RepositoryID", GetRepositoryID(connection, repositoryID)));
					list.Add(CreateParameter("@ID", GetGuidValue(connection.ID)));
					flag = false;
					// Added last with no "?" left to rename. It is used only by name in the
					// coalesce checks of the wrapper.
					list.Add(CreateParameter("@DefaultRepositoryID", GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
				}
				else
				{
					text2 = text2.Replace("{REPOSITORY}", string.Empty);
				}
			}
			if (flag)
			{
				list.Add(CreateParameter("@ID", GetGuidValue(connection.ID)));
			}
			text2 = text2.Replace("{TABLE-PREFIX}", SQLTablePrefix);
			ExecuteNonQuery(text2, dbTransaction, list.ToArray());
		}

		/// <summary>
		/// Uses the configured unsafe-password secret as the key, and gives an empty string when
		/// none is set.
		/// </summary>
		private static string EncryptUnsafePassword(string password)
		{
			if (string.IsNullOrEmpty(SecurityManager.ConnectionUnsafePassword))
			{
				return string.Empty;
			}
			return EncryptionUtils.Encrypt(password, SecurityManager.ConnectionUnsafePassword);
		}

		/// <summary>
		/// No stored license gives an empty array. Otherwise the text is decrypted with Key() and
		/// read as a list of licenses.
		/// </summary>
		private static void InjectLicense(DataSourceSettings dataSourceSettings, string license)
		{
			if (dataSourceSettings == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(license))
			{
				dataSourceSettings.Licenses = new DataSourceLicense[0];
			}
			else
			{
				string xml = BusinessManager.EncryptionService.DecryptBasic(license, Key());
				dataSourceSettings.Licenses = SerializationManager.LoadObjectFromString<List<DataSourceLicense>>(xml, true).ToArray();
			}
		}

		/// <summary>
		/// Shared key for the stored login password and the licenses. Changing it makes values
		/// saved earlier unreadable.
		/// </summary>
		private static string Key()
		{
			return "ENCRYPTION_KEY_PLACEHOLDER";
		}

		/// <summary>
		/// Only in multi-threaded mode with data-level debugging, and only for entries the bulk
		/// pass left without a connection. The log says whether decryption (no Data) or
		/// deserialisation failed and includes the raw text.
		/// </summary>
		private static void LogDecryptAndDesrializeConnections(DatabaseConnectionInformation connectionInfoThread)
		{
			if (RunMultiThreaded && OptionManager.Options.IsDebugLevel(DebugLevel.Data) && connectionInfoThread.Connection == null)
			{
				string text = connectionInfoThread.Data;
				if (string.IsNullOrEmpty(text))
				{
					text = connectionInfoThread.Value;
					if (string.IsNullOrEmpty(text))
					{
						text = "<empty/>";
					}
				}
				LogManager.LogDebug($"Connection [ID:{connectionInfoThread.ConnectionID}] did not multi-thread {(string.IsNullOrEmpty(connectionInfoThread.Data) ? "decrypt" : "deserialize")} [Data:{text}]", DebugLevel.Data);
			}
		}

		private void CheckEncryptionConfig()
		{
		}

		/// <summary>
		/// Applies the same template as CreateGetConnectionsCommand, but filters on the given
		/// repository only. All cache and repository-existence markers are blanked, so the batch
		/// returns just the connection rows.
		/// </summary>
		private IDbCommand CreateGetAllRepositoryEntriesCommand(IDbConnection dbConnection, Guid repositoryID)
		{
			if (dbConnection == null)
			{
				return null;
			}
			IDbCommand dbCommand = CreateDbCommand("select c.ID, c.Data from {TABLE-PREFIX}Connections c;", dbConnection);
			string filterPrefix = " where ";
			InjectAdvancedDataSourceSql(dbCommand);
			InjectRepositoryFilter(dbCommand, ref filterPrefix, repositoryID);
			string text = dbCommand.CommandText.Replace("{VERSION-FILTER}", string.Empty);
			text = text.Replace("{DELETED}", string.Empty);
			text = text.Replace("{MAX-VERSION}", string.Empty);
			text = text.Replace("{REPOSITORYEXISTS}", string.Empty);
			text = text.Replace("{TABLE-PREFIX}", SQLTablePrefix);
			dbCommand.CommandText = text;
			PrepareDbCommand(dbCommand);
			return dbCommand;
		}

		/// <summary>
		/// Builds the load batch. The advanced template adds {REPOSITORY}, {VERSION-FILTER},
		/// {DELETED}, {MAX-VERSION} and {REPOSITORYEXISTS}, and each injector fills or blanks its
		/// own markers in turn. Each injector adds its parameters in the order its "?" placeholders
		/// appear in the text.
		/// </summary>
		private IDbCommand CreateGetConnectionsCommand(IDbConnection dbConnection, bool allEntries = false)
		{
			if (dbConnection == null)
			{
				return null;
			}
			IDbCommand dbCommand = CreateDbCommand("select c.ID, c.Data from {TABLE-PREFIX}Connections c;", dbConnection);
			string filterPrefix = " where ";
			InjectAdvancedDataSourceSql(dbCommand);
			InjectRepositorySql(dbCommand, ref filterPrefix, allEntries);
			// With caching, this adds "c.Version > ?" and the deleted-rows query. That query
			// brings a fresh {REPOSITORY} marker, which the next call fills.
			InjectIntelligentCacheSql(dbCommand, ref filterPrefix, allEntries);
			string text = " and ";
			// Fills the deleted-rows filter with the "ch" alias and the moved-away branch. The
			// batch then has 11 placeholders: 3 repository, 2 version and 6 "ch" repository.
			// @RepositoryExistsID, added later, is used by name.
			InjectRepositorySql(dbCommand, ref text, allEntries, "ch", includeMovedToOtherRepo: true);
			InjectRepositoryExistsSql(dbCommand, allEntries);
			dbCommand.CommandText = dbCommand.CommandText.Replace("{TABLE-PREFIX}", SQLTablePrefix);
			PrepareDbCommand(dbCommand);
			return dbCommand;
		}

		/// <summary>
		/// The bulk pass runs first. Each entry is then checked and retried one at a time, and only
		/// entries that end up with a connection are added. Failures are dropped without an error.
		/// </summary>
		private void DecryptAndDeserializeConnections(List<DatabaseConnectionInformation> connectionInfos, List<Connection> result)
		{
			DatabaseConnectionInformation.DecryptAndDeserializeData(this, connectionInfos);
			ISecurityProvider securityProvider = SecurityProvider;
			foreach (DatabaseConnectionInformation connectionInfo in connectionInfos)
			{
				LogDecryptAndDesrializeConnections(connectionInfo);
				connectionInfo.SecurityProvider = securityProvider;
				if (VerifyDecryptAndDesrializeConnections(connectionInfo) && connectionInfo.Connection != null)
				{
					result.Add(connectionInfo.Connection);
				}
			}
		}

		private string DecryptWithEncryptionConfig(string value)
		{
			return value;
		}

		/// <summary>
		/// T-SQL accepts "delete" without FROM. Every setting of that type for that user is
		/// removed.
		/// </summary>
		private void DeleteUserRoamingSettings(Guid userID, UserRoamingSettingType favorite)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				string sql = "delete " + SQLTablePrefix + "UserRoamingSettings where UserID = ? AND SettingType = ?";
				List<IDbDataParameter> list = new List<IDbDataParameter>();
				list.Add(CreateParameter("@UserID", GetGuidValue(userID)));
				list.Add(CreateParameter("@SettingType", (int)favorite));
				ExecuteNonQuery(sql, list.ToArray());
			}
		}

		/// <summary>
		/// An explicit repository ID is used in its string form. Otherwise the current RepositoryID
		/// is passed on.
		/// </summary>
		private void DetectExtraRootConnection(Connection root, IDbTransaction dbTransaction, Guid? repositoryID, bool update)
		{
			if (root != null && root.ConnectionType == ConnectionType.MetaSafeRoot)
			{
				DetectDuplicateRoots(root, dbTransaction, (!repositoryID.HasValue) ? RepositoryID : repositoryID.ToString(), update);
			}
		}

		private string EncryptWithEncryptionConfig(string value)
		{
			return value;
		}

		private bool ExistsUserRoamingSettings(UserRoamingSettingType settingType)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				List<IDbDataParameter> list = new List<IDbDataParameter>();
				list.Add(CreateParameter("@UserID", GetGuidValue(SecurityManager.UserInfoID)));
				list.Add(CreateParameter("@SettingType", (int)settingType));
				return ExecuteScalar("select count(*) from " + SQLTablePrefix + "UserRoamingSettings where UserID = ? AND SettingType = ?", list.ToArray()) > 0;
			}
		}

		/// <summary>
		/// Searches the selected vaults in the database. Each search item becomes a predicate with
		/// a parameter numbered by its position, so two items of the same kind don't share a name,
		/// and all predicates are combined with AND.
		/// </summary>
		private Connection[] GetMultiVaultConnections(Guid[] vaultIDs, MultiVaultSearchItemParameters searchParameters)
		{
			List<Connection> list = new List<Connection>();
			using (DebugStopwatchManager.Create("Database.GetConnections", true))
			{
				string text = string.Empty;
				// Vault IDs are embedded as GUID literals and combined with OR. No vaults leaves
				// this empty, and the search then returns nothing.
				if (vaultIDs != null && vaultIDs.Any())
				{
					foreach (Guid guid in vaultIDs)
					{
						if (string.IsNullOrWhiteSpace(text))
						{
							text = "RepositoryID = '" + guid.ToString() + "'";
						}
						else
						{
							text = text + " OR RepositoryID = '" + guid.ToString() + "'";
						}
					}
				}
				List<string> list2 = new List<string>();
				List<IDbDataParameter> list3 = new List<IDbDataParameter>();
				int num = 0;
				MultiVaultSearchItemData[] data = searchParameters.Data;
				foreach (MultiVaultSearchItemData item in data)
				{
					switch (item.SearchItemType)
					{
					case SearchItemType.ConnectionType:
						list2.Add($"c.ConnectionType = @connectionType{num}");
						list3.Add(CreateParameter("@connectionType" + num, (int)Enum.Parse(typeof(ConnectionType), item.Value)));
						break;
					case SearchItemType.Creation:
						list2.Add($"c.CreationDate BETWEEN @creationStartDate{num} AND @creationEndDate{num}");
						list3.Add(CreateParameter("@creationStartDate" + num, item.BeginDate));
						list3.Add(CreateParameter("@creationEndDate" + num, item.EndDate));
						break;
					case SearchItemType.GroupName:
					{
						if (string.IsNullOrEmpty(item.Value))
						{
							break;
						}
						if (item.ExpressionOption == SearchItemText.Exact)
						{
							list2.Add($"c.GroupName = @groupName{num}");
							list3.Add(CreateParameter("groupName" + num, item.Value));
							break;
						}
						bool startTag = item.ExpressionOption == SearchItemText.Contains || item.ExpressionOption == SearchItemText.StartBy;
						bool endTag = item.ExpressionOption == SearchItemText.Contains || item.ExpressionOption == SearchItemText.EndWith;
						list2.Add($"c.GroupName like @groupName{num}");
						list3.Add(CreateParameter("@groupName" + num, LikeEscapeString(item.Value, startTag, endTag)));
						break;
					}
					case SearchItemType.Name:
						if (!string.IsNullOrEmpty(item.Value))
						{
							if (item.ExpressionOption == SearchItemText.Exact)
							{
								list2.Add($"c.Name = @name{num}");
								list3.Add(CreateParameter("name" + num, item.Value));
							}
							else
							{
								bool startTag2 = item.ExpressionOption == SearchItemText.Contains || item.ExpressionOption == SearchItemText.StartBy;
								bool endTag2 = item.ExpressionOption == SearchItemText.Contains || item.ExpressionOption == SearchItemText.EndWith;
								list2.Add($"c.Name like @name{num}");
								list3.Add(CreateParameter("@name" + num, LikeEscapeString(item.Value, startTag2, endTag2)));
							}
						}
						break;
					case SearchItemType.Modified:
						list2.Add($"c.ModifiedDate BETWEEN @modifiedStartDate{num} AND @modifiedEndDate{num}");
						list3.Add(CreateParameter("@modifiedStartDate" + num, item.BeginDate));
						list3.Add(CreateParameter("@modifiedEndDate" + num, item.EndDate));
						break;
					}
					// The counter also advances for skipped items, so parameter numbers follow
					// item positions rather than predicate positions.
					num++;
				}
				DataTable data2;
				try
				{
					// At least one predicate and one vault are required. Without them the search
					// returns nothing instead of scanning every vault.
					if (list2.Count < 1 || string.IsNullOrWhiteSpace(text))
					{
						return Array.Empty<Connection>();
					}
					// Query errors are logged silently and the search returns an empty result.
					data2 = GetData($"select c.ID, c.Name, c.ConnectionType, c.GroupName, c.Description, c.CreationDate, c.ModifiedDate, c.RepositoryID from {SQLTablePrefix}Connections c WHERE ConnectionType <> 92 AND ({text}) AND ({BuildPredicates(list2)})", list3.ToArray());
				}
				catch (Exception ex)
				{
					LogManager.LogSilentError(ex);
					return Array.Empty<Connection>();
				}
				if (data2 == null)
				{
					return Array.Empty<Connection>();
				}
				foreach (DataRow row in data2.Rows)
				{
					if (row == null)
					{
						continue;
					}
					string stringField = row.GetStringField("RepositoryID");
					string stringField2 = row.GetStringField("ID");
					Connection connection;
					// Rows from the loaded repository are taken from memory and skipped when not
					// found there. Rows from other vaults become lightweight instances that carry
					// only the ID, repository, name, group and description.
					if (RepositoryManager.IsCurrentRepository(DataSourceManager.DataSourceID, stringField))
					{
						connection = ConnectionManager.FindConnection(stringField2);
					}
					else
					{
						connection = ConnectionManager.CreateConnectionInstance((ConnectionType)row.GetIntField("ConnectionType", 1));
						connection.ID = new Guid(stringField2);
						connection.RepositoryID = stringField;
						connection.Name = row.GetStringField("Name");
						connection.Group = row.GetStringField("GroupName");
						connection.Description = row.GetStringField("Description");
					}
					if (connection != null)
					{
						list.Add(connection);
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// Filters the private-vault entries in memory. Filters apply one after another, so all
		/// must match, and text matching is case-insensitive through ToLower.
		/// </summary>
		private Connection[] GetPrivateConnections(MultiVaultSearchItemParameters searchParameters)
		{
			List<Connection> list = new List<Connection>();
			list.AddRange(PrivateConnectionManager.Connections);
			int num = 0;
			MultiVaultSearchItemData[] data = searchParameters.Data;
			foreach (MultiVaultSearchItemData filter in data)
			{
				switch (filter.SearchItemType)
				{
				case SearchItemType.ConnectionType:
				{
					ConnectionType connectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), filter.Value);
					list = (from x in list
						where x.ConnectionType == connectionType
						select x).ToList();
					break;
				}
				case SearchItemType.Creation:
					list = (from x in list
						where x.CreationDateTime.HasValue && x.CreationDateTime >= filter.BeginDate && x.CreationDateTime <= filter.EndDate
						select x).ToList();
					break;
				case SearchItemType.GroupName:
					// A blank text filter is skipped without counting. With only such filters, or
					// none at all, the result is empty rather than the whole vault.
					if (string.IsNullOrWhiteSpace(filter.Value))
					{
						continue;
					}
					switch (filter.ExpressionOption)
					{
					case SearchItemText.Contains:
						list = (from x in list
							where x.Group.ToLower().Contains(filter.Value.ToLower())
							select x).ToList();
						break;
					case SearchItemText.StartBy:
						list = (from x in list
							where x.Group.ToLower().StartsWith(filter.Value.ToLower())
							select x).ToList();
						break;
					case SearchItemText.EndWith:
						list = (from x in list
							where x.Group.ToLower().EndsWith(filter.Value.ToLower())
							select x).ToList();
						break;
					case SearchItemText.Exact:
						list = (from x in list
							where x.Group.ToLower() == filter.Value.ToLower()
							select x).ToList();
						break;
					}
					break;
				case SearchItemType.Name:
					if (string.IsNullOrWhiteSpace(filter.Value))
					{
						continue;
					}
					switch (filter.ExpressionOption)
					{
					case SearchItemText.Contains:
						list = (from x in list
							where x.Name.ToLower().Contains(filter.Value.ToLower())
							select x).ToList();
						break;
					case SearchItemText.StartBy:
						list = (from x in list
							where x.Name.ToLower().StartsWith(filter.Value.ToLower())
							select x).ToList();
						break;
					case SearchItemText.EndWith:
						list = (from x in list
							where x.Name.ToLower().EndsWith(filter.Value.ToLower())
							select x).ToList();
						break;
					case SearchItemText.Exact:
						list = (from x in list
							where x.Name.ToLower() == filter.Value.ToLower()
							select x).ToList();
						break;
					}
					break;
				case SearchItemType.Modified:
					list = (from x in list
						where x.UpdateDateTime.HasValue && x.UpdateDateTime >= filter.BeginDate && x.UpdateDateTime <= filter.EndDate
						select x).ToList();
					break;
				}
				num++;
			}
			if (num <= 0)
			{
				return Array.Empty<Connection>();
			}
			return list.ToArray();
		}

		/// <summary>
		/// On advanced data sources the plain select is replaced by the marker template. Optional
		/// count columns are included only when their Support flags are true, which must agree with
		/// the GetOrdinal checks in ReadConnections.
		/// </summary>
		private void InjectAdvancedDataSourceSql(IDbCommand dbCommand)
		{
			if (dbCommand == null || !IsAdvancedDataSource)
			{
				return;
			}
			string text = "select c.ID, c.Data, c.SecurityGroup {ATTACHMENT-COUNT}{TODO-OPEN-COUNT}{HANDBOOK-COUNT} from {TABLE-PREFIX}Connections c{REPOSITORY}{VERSION-FILTER};{DELETED}{MAX-VERSION}{REPOSITORYEXISTS}";
			text = text.Replace("{ATTACHMENT-COUNT}", SupportAttachmentCount ? ", c.AttachmentCount, c.AttachmentPrivateCount" : string.Empty);
			text = text.Replace("{TODO-OPEN-COUNT}", SupportTodoOpenCount ? ", c.TodoOpenCount" : string.Empty);
			text = text.Replace("{HANDBOOK-COUNT}", SupportHandbookCount ? ", c.HandbookCount" : string.Empty);
			dbCommand.CommandText = text;
		}

		/// <summary>
		/// With caching, only rows newer than the cached version are requested. Deletions and moves
		/// come from ConnectionHistory, followed by the new maximum version. Without caching or
		/// with allEntries the three markers are removed.
		/// </summary>
		private void InjectIntelligentCacheSql(IDbCommand dbCommand, ref string filterPrefix, bool allEntries = false)
		{
			if (dbCommand == null || !IsAdvancedDataSource)
			{
				return;
			}
			if (CachingEnabled && !allEntries)
			{
				string arg = ((base.Security != null && base.Security.IsRepositorySupported) ? ", ch.RepositoryID" : string.Empty);
				string text = $"select ch.ConnectionID as ID, ch.ConnectionType, ch.SecurityGroup, ch.GroupName{arg} from {SQLTablePrefix}ConnectionHistory ch where ch.Version > ? and ((ch.HistoryType = 'D'{"{REPOSITORY}"}));";
				// @Version fills "c.Version > ?" and @VersionDeleted fills "ch.Version > ?". Both
				// come from the version cached in the base.
				object value = ConvertVersionFromBytes(base.ConnectionCacheVersion);
				AddParameter(dbCommand, "@Version", value);
				// When VersionEqual(MinVersion) holds, the deleted-rows query is bounded by
				// MaxVersion instead of the cached version.
				AddParameter(dbCommand, "@VersionDeleted", VersionEqual(BaseConnectionDataSource.MinVersion) ? ConvertVersionFromBytes(BaseConnectionDataSource.MaxVersion) : value);
				string text2 = dbCommand.CommandText.Replace("{VERSION-FILTER}", filterPrefix + "c.Version > ?");
				text2 = text2.Replace("{MAX-VERSION}", SQLMaxVersion);
				text2 = text2.Replace("{DELETED}", text);
				dbCommand.CommandText = text2;
				filterPrefix = " and ";
				return;
			}
			string text3 = dbCommand.CommandText.Replace("{VERSION-FILTER}", string.Empty);
			text3 = text3.Replace("{DELETED}", string.Empty);
			text3 = text3.Replace("{MAX-VERSION}", string.Empty);
			dbCommand.CommandText = text3;
		}

		/// <summary>
		/// Appends the repository row of the current repository as the last result set, using a
		/// named parameter. Without repositories, or with allEntries, the marker is removed.
		/// </summary>
		private void InjectRepositoryExistsSql(IDbCommand dbCommand, bool allEntries = false)
		{
			if (dbCommand == null || !IsAdvancedDataSource)
			{
				return;
			}
			if (base.Security == null || !base.Security.IsRepositorySupported || allEntries)
			{
				dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORYEXISTS}", string.Empty);
				return;
			}
			string text = $"select ID, Name, ImageBytes, ImageName, IsAllowedOffline, RepositorySettings from {SQLTablePrefix}Repository where ID = @RepositoryExistsID;";
			dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORYEXISTS}", text);
			AddParameter(dbCommand, "@RepositoryExistsID", GetGuidValue(RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID));
		}

		/// <summary>
		/// Unlike InjectRepositorySql, this matches the given repository only and leaves out the
		/// global one.
		/// </summary>
		private void InjectRepositoryFilter(IDbCommand dbCommand, ref string filterPrefix, Guid repositoryID)
		{
			if (dbCommand == null || !IsAdvancedDataSource)
			{
				return;
			}
			if (base.Security == null || !base.Security.IsRepositorySupported)
			{
				dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", string.Empty);
				return;
			}
			dbCommand.CommandText = dbCommand.CommandText.Replace("{REPOSITORY}", filterPrefix + $"{SQLIsNullSyntax}(c.RepositoryID, ?) = ?");
			AddParameter(dbCommand, "@DefaultRepositoryID", GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID));
			AddParameter(dbCommand, "@RepositoryID", GetGuidValue(repositoryID, ConnectionDefinitionManager.DefaultRepositoryID));
			filterPrefix = " and ";
		}

		/// <summary>
		/// The seven parameters follow the column order of the insert.
		/// </summary>
		private void InsertRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data, Guid userID)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				IDbDataParameter[] parameters = new IDbDataParameter[7]
				{
					CreateParameter("@UserID", GetGuidValue(userID)),
					CreateParameter("@SettingType", (int)settingType),
					CreateParameter("@Setting", data),
					CreateParameter("@CacheID", cacheId),
					CreateParameter("@CreationDate", DateTime.UtcNow),
					CreateParameter("@CreatedByUserName", SecurityManager.CurrentWindowsUserName),
					CreateParameter("@CreatedByLoggedUserName", SecurityManager.CurrentLoggedUserName)
				};
				ExecuteNonQuery(string.Format("INSERT INTO {0}UserRoamingSettings (UserID, SettingType, Setting, CacheID, CreationDate, CreatedByUserName, CreatedByLoggedUserName) values (?, ?, ?, ?, ?, ?, ?)", SQLTablePrefix), parameters);
			}
		}

		/// <summary>
		/// The fetched count leaves out the delete stubs. For example 120 entries including 5 stubs
		/// is logged as 115 fetched and 5 removed.
		/// </summary>
		private void LogGetConnectionsResult(int deleteCount, List<Connection> result)
		{
			if (RunMultiThreaded)
			{
				ConnectionManager.LogConnectionCacheInfo(this);
			}
			BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Fetched {result.Count - deleteCount} sessions"), ProfilerLevel.Data);
			if (RunMultiThreaded && CachingEnabled)
			{
				BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Fetched {deleteCount} removed sessions"), ProfilerLevel.Data);
			}
		}

		/// <summary>
		/// Returns the minimum version when there is no reader, caching is off, or no value is
		/// present.
		/// </summary>
		private byte[] ReadCacheVersion(IDataReader dataReader, bool readNextResult = true)
		{
			if (dataReader == null)
			{
				return BaseConnectionDataSource.MinVersion;
			}
			if (!CachingEnabled)
			{
				return BaseConnectionDataSource.MinVersion;
			}
			if (!readNextResult || dataReader.NextResult())
			{
				if (dataReader.Read())
				{
					if (dataReader[0] == DBNull.Value)
					{
						return BaseConnectionDataSource.MinVersion;
					}
					return ConvertVersionToBytes(dataReader[0]);
				}
			}
			return BaseConnectionDataSource.MinVersion;
		}

		/// <summary>
		/// Reads all result sets of the load batch. result first holds only the delete stubs, so
		/// their count is taken straight from it.
		/// </summary>
		private List<DatabaseConnectionInformation> ReadConnections(IDbCommand dbCommand, out List<Connection> result, out byte[] cacheVersion, out int deleteCount, out RepositoryEntity repository)
		{
			deleteCount = 0;
			result = new List<Connection>();
			cacheVersion = BaseConnectionDataSource.MinVersion;
			repository = null;
			List<DatabaseConnectionInformation> list = new List<DatabaseConnectionInformation>();
			if (dbCommand == null)
			{
				return list;
			}
			// A single command means one reader with several result sets. More than one means a
			// separate command per result set.
			List<IDbCommand> list2 = SplitCommands(dbCommand).ToList();
			if (list2.Count == 1)
			{
				using (IDataReader dataReader = dbCommand.ExecuteReader())
				{
					ReadConnections(dataReader, list);
					// Without caching the batch contains neither the deleted nor the version sets.
					// ReadCacheVersion then returns without moving on, so ReadRepository's move
					// lands on the repository set.
					if (CachingEnabled)
					{
						ReadDeleteConnections(dataReader, result);
						deleteCount = result.Count;
					}
					cacheVersion = ReadCacheVersion(dataReader);
					repository = ReadRepository(dataReader);
					return list;
				}
			}
			// Split commands run one after another, each read with readNextResult false because
			// each reader starts on its own result set.
			using (IDataReader dataReader2 = list2.First().ExecuteReader())
			{
				ReadConnections(dataReader2, list);
			}
			list2.RemoveAt(0);
			if (CachingEnabled && list2.Count > 0)
			{
				using (IDataReader dataReader3 = list2.First().ExecuteReader())
				{
					ReadDeleteConnections(dataReader3, result, false);
					deleteCount = result.Count;
					list2.RemoveAt(0);
				}
			}
			if (CachingEnabled && list2.Count > 0)
			{
				using (IDataReader dataReader4 = list2.First().ExecuteReader())
				{
					cacheVersion = ReadCacheVersion(dataReader4, false);
					list2.RemoveAt(0);
				}
			}
			if (list2.Count > 0)
			{
				using (IDataReader dataReader5 = list2.First().ExecuteReader())
				{
					repository = ReadRepository(dataReader5, false);
					list2.RemoveAt(0);
					return list;
				}
			}
			return list;
		}

		/// <summary>
		/// Column positions are looked up once before the loop. Optional count columns are read
		/// only when their Support flags are true, and GetOrdinal throws if such a column is
		/// missing from the query.
		/// </summary>
		private void ReadConnections(IDataReader dataReader, List<DatabaseConnectionInformation> items)
		{
			if (dataReader == null)
			{
				return;
			}
			if (items == null)
			{
				return;
			}
			using (DebugStopwatchManager.Create("Reading connections from database", true))
			{
				int ordinal = dataReader.GetOrdinal("ID");
				int ordinal2 = dataReader.GetOrdinal("Data");
				int columnIndex = (SupportAttachmentCount ? dataReader.GetOrdinal("AttachmentCount") : (-1));
				int columnIndex2 = (SupportAttachmentCount ? dataReader.GetOrdinal("AttachmentPrivateCount") : (-1));
				int columnIndex3 = (SupportTodoOpenCount ? dataReader.GetOrdinal("TodoOpenCount") : (-1));
				int columnIndex4 = (IsAdvancedDataSource ? dataReader.GetOrdinal("SecurityGroup") : (-1));
				int columnIndex5 = (SupportHandbookCount ? dataReader.GetOrdinal("HandbookCount") : (-1));
				ISecurityProvider securityProvider = SecurityProvider;
				while (dataReader.Read())
				{
					DatabaseConnectionInformation databaseConnectionInformation = new DatabaseConnectionInformation();
					databaseConnectionInformation.ConnectionID = ReadGuid(dataReader, ordinal);
					string value;
					// A Data value that can't be read as a string, such as NULL, is logged and the
					// row is skipped.
					try
					{
						value = dataReader.GetString(ordinal2);
					}
					catch (Exception ex)
					{
						LogManager.LogDebug(ex);
						continue;
					}
					// The entry keeps the raw stored text without a byte-order mark. Decryption
					// and deserialisation happen later in DecryptAndDeserializeConnections.
					databaseConnectionInformation.Value = SerializationManager.RemoveBOM(value);
					if (SupportAttachmentCount)
					{
						databaseConnectionInformation.AttachmentCount = ReadInt(dataReader, columnIndex);
						databaseConnectionInformation.AttachmentPrivateCount = ReadInt(dataReader, columnIndex2);
					}
					if (SupportTodoOpenCount)
					{
						databaseConnectionInformation.TodoOpenCount = ReadInt(dataReader, columnIndex3);
					}
					if (SupportHandbookCount)
					{
						databaseConnectionInformation.HandbookCount = ReadInt(dataReader, columnIndex5);
					}
					if (IsAdvancedDataSource)
					{
						databaseConnectionInformation.SecurityGroup = ReadNullGuid(dataReader, columnIndex4);
					}
					databaseConnectionInformation.SecurityProvider = securityProvider;
					items.Add(databaseConnectionInformation);
				}
			}
		}

		/// <summary>
		/// Builds stub connections marked for deletion from the history rows. Each stub keeps only
		/// the ID, type, group and security group.
		/// </summary>
		private void ReadDeleteConnections(IDataReader dataReader, List<Connection> result, bool readNextResult = true)
		{
			if (dataReader == null)
			{
				return;
			}
			if (result == null)
			{
				return;
			}
			if (!CachingEnabled)
			{
				return;
			}
			if (!readNextResult || dataReader.NextResult())
			{
				int ordinal = dataReader.GetOrdinal("SecurityGroup");
				int ordinal2 = dataReader.GetOrdinal("ID");
				int ordinal3 = dataReader.GetOrdinal("ConnectionType");
				int ordinal4 = dataReader.GetOrdinal("GroupName");
				// RepositoryID is optional. A negative position means the column is absent, and
				// the shared-template check is skipped.
				int num = dataReader.TryGetOrdinal("RepositoryID");
				while (dataReader.Read())
				{
					Guid? guid = ReadNullGuid(dataReader, ordinal);
					Connection connection = new Connection
					{
						ID = ReadGuid(dataReader, ordinal2),
						IntelligentCacheAction = IntelligentCacheAction.Delete,
						ConnectionType = (ConnectionType)ReadInt(dataReader, ordinal3),
						Group = ReadNullString(dataReader, ordinal4)
					};
					if (guid.HasValue)
					{
						connection.SecurityGroup = guid.Value;
					}
					if (num >= 0)
					{
						Guid? guid2 = ReadNullGuid(dataReader, num);
						// Deleted entries from the global repository are flagged as shared
						// templates.
						if (guid2.HasValue && guid2.Value == RepositoryManager.GlobalRepositoryID)
						{
							connection.SharedTemplate = true;
						}
					}
					result.Add(connection);
				}
			}
		}

		/// <summary>
		/// Stores the overrides with a 32-bit hash of the text as their cache ID. Empty content
		/// stores NULL in both columns. Errors are rolled back, logged and shown.
		/// </summary>
		private void UpdateUserOverrides(string content)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
				{
					try
					{
						string text = $"update {SQLTablePrefix}UserAccount set ConnectionOverrides = ?, ConnectionOverridesCacheID = ? where ID = ?;";
						string text2 = content;
						string value = ((!string.IsNullOrEmpty(text2)) ? StringUtils.GetHashCode32(text2).ToString() : null);
						IDbDataParameter[] parameters = new IDbDataParameter[3]
						{
							CreateParameter("@ConnectionOverrides", string.IsNullOrEmpty(text2) ? DBNull.Value : ((object)text2)),
							CreateParameter("@ConnectionOverridesCacheID", string.IsNullOrEmpty(value) ? DBNull.Value : ((object)value)),
							CreateParameter("@ID", GetGuidValue(SecurityManager.UserInfoID))
						};
						ExecuteNonQuery(text, dbTransaction, parameters);
						dbTransaction.Commit();
					}
					catch (Exception ex)
					{
						Rollback(dbTransaction);
						LogManager.LogError(ex);
						UIService.ShowValidationMessage(MsgResources.UnableToSaveConnectionOverridesCrLfCrLf + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Parameters are added in the order of the SET list, then the WHERE clause.
		/// </summary>
		private void UpdateUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data, Guid userID)
		{
			using (IDbConnection dbConnection = CreateDbConnection())
			{
				OpenConnection(dbConnection);
				List<IDbDataParameter> list = new List<IDbDataParameter>();
				list.Add(CreateParameter("@Setting", data));
				list.Add(CreateParameter("@CacheID", cacheId));
				list.Add(CreateParameter("@ModifiedUserName", SecurityManager.CurrentWindowsUserName));
				list.Add(CreateParameter("@ModifiedLoggedUserName", SecurityManager.CurrentLoggedUserName));
				list.Add(CreateParameter("@UserID", GetGuidValue(userID)));
				list.Add(CreateParameter("@SettingType", (int)settingType));
				ExecuteNonQuery("update " + SQLTablePrefix + "UserRoamingSettings set Setting = ?, CacheID = ?, ModifiedUserName = ?, ModifiedLoggedUserName =? where UserID = ? AND SettingType = ?", list.ToArray());
			}
		}

		/// <summary>
		/// In multi-threaded mode an entry that already has a connection is accepted as is. Every
		/// other entry is decrypted and then deserialised again one at a time, and is rejected when
		/// either step yields nothing.
		/// </summary>
		private bool VerifyDecryptAndDesrializeConnections(DatabaseConnectionInformation connectionInfoThread)
		{
			if (!RunMultiThreaded || connectionInfoThread.Connection == null)
			{
				// The outcome of the retry is logged only when the earlier pass left the entry
				// without a connection and data-level debugging is on.
				bool flag = connectionInfoThread.Connection == null && OptionManager.Options.IsDebugLevel(DebugLevel.Data);
				connectionInfoThread.DecryptData(this);
				if (flag)
				{
					LogManager.LogDebug($"Decrypt trying again... {(string.IsNullOrEmpty(connectionInfoThread.Data) ? "failed" : "worked")}", DebugLevel.Data);
				}
				if (string.IsNullOrEmpty(connectionInfoThread.Data))
				{
					return false;
				}
				connectionInfoThread.DeserializeData(false);
				if (flag)
				{
					LogManager.LogDebug($"Deserialize trying again... {((connectionInfoThread.Connection == null) ? "failed" : "worked")}", DebugLevel.Data);
				}
				if (connectionInfoThread.Connection == null)
				{
					return false;
				}
			}
			return true;
		}
	}
}
