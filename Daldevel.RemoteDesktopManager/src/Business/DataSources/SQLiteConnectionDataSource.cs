/*
 * Defines a connection data source stored in a single SQLite file. It picks the file path, builds
 * Mono.Data.Sqlite connection strings, handles an optional database password, and hands
 * SQLite-specific sub-data-sources, parameters and adapters to the shared database base class. The
 * ConnectionString getter is the hub: it can prompt the user for a password until a test
 * connection succeeds and caches the result in ConnectionPassword. File creation and password
 * changes both read it. Initialize either accepts an existing file, switching to password prompts
 * when an unauthenticated open fails, or creates and upgrades a new database. A nested class
 * copies the file beside the options file during edition migration.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources.SQLite;
using Daldevel.RemoteDesktopManager.Business.Setup;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	/// <summary>
	/// XML-serialized with the options. Members marked XmlIgnore, such as Password, are left out,
	/// so the password persists only through SafePassword.
	/// </summary>
	[Serializable]
	[XmlSerializerAssembly("Services.XmlSerializers")]
	public class SQLiteConnectionDataSource : DatabaseConnectionDataSource
	{
		/// <summary>
		/// Result of the last Initialize call. It is true when the file already existed or was
		/// created successfully.
		/// </summary>
		private bool initialized;


		public override Core.Graphics.IImage DashboardImageLarge { get { return ImageResources.DashboardSQLiteLarge; } }

		public override Core.Graphics.IImage ImageLarge { get { return ImageResources.DataSourceSQLiteLarge; } }

		public override Core.Graphics.IImage ImageSmall { get { return ImageResources.DataSourceSQLiteSmall; } }


		/// <summary>
		/// Plans and performs a copy of the SQLite file into the folder of the current options file
		/// during edition migration. Source and Destination stay unset when either path piece is
		/// missing, and Migrate then does nothing.
		/// </summary>
		public class SQLiteEditionMigrationFileInformation : EditionMigrationFileInformation
		{
			public SQLiteEditionMigrationFileInformation(BaseConnectionDataSource dataSource)
				: base(dataSource)
			{
				var datasource = Datasource as SQLiteConnectionDataSource;
				if (datasource == null)
                    return;

				// Example: options file C:\Cfg\opts.cfg and Database D:\Data\Connections.db give
				// the Destination C:\Cfg\Connections.db.
				var destinationFolder = Path.GetDirectoryName(FileManager.CurrentOptionFileName);
				var dbFileName = Path.GetFileName(datasource.Database);

				if (string.IsNullOrEmpty(destinationFolder) || string.IsNullOrEmpty(dbFileName))
                    return;

				Destination = Path.Combine(destinationFolder, dbFileName);
				// Source keeps Database as stored, without environment variable expansion.
				Source = datasource.Database;
			}

			public override void Migrate()
			{
				base.Migrate();

                if (Datasource == null || string.IsNullOrEmpty(Source) || string.IsNullOrEmpty(Destination))
                    return;

				// Nothing is copied when the file already sits at the destination path.
				if (Source == Destination)
                    return;

				bool overwrite = false;
                var isConflicted = IsConflicted;

				// On a conflict the user chooses. Only Yes sets overwrite; the other answer skips
				// the copy and leaves Database unchanged.
				if (IsConflicted)
				{
					string message = string.Format(MsgResources.TheFileXAlreadyExistsInTheDestinationFolderWhatWillYouDoWithIt, Path.GetFileName(Source));

					if (UIService.ShowYesNoCancelMessage(null, message, MsgResources.OverwriteTheFile, MsgResources.SkipTheFile) == DialogResult.Yes)
					{
						overwrite = true;
					}
				}

				if (!isConflicted || overwrite)
				{
                    // With overwrite false this runs only when no conflict was reported, and
                    // File.Copy then refuses to replace an existing file.
                    File.Copy(Source, Destination, overwrite);

					var sqliteConnectionDataSource = Datasource as SQLiteConnectionDataSource;
					if (sqliteConnectionDataSource == null)
                        return;

					// Points the data source at the copy, so later connections open the migrated
					// file.
					sqliteConnectionDataSource.Database = Destination;
				}
			}
		}

		/// <summary>
		/// Default settings are needed only while the database path is null, empty or whitespace.
		/// </summary>
		[XmlIgnore]
		public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(Database);


		/// <summary>
		/// Builds a display list of quoted forbidden characters. With the single entry ";" the
		/// result is "';'". With entries a and b, "'a' 'b' " is trimmed and becomes "'a', 'b'".
		/// </summary>
		public static string ForbiddenCharacters
		{
			get
			{
				string chars = string.Empty;
				foreach (var item in forbiddenPasswordCharacters)
				{
					chars += "'" + item + "' ";
				}
				return chars.TrimEnd().Replace(" ", ", ");
			}
		}


		/// <summary>
		/// Characters a password may not contain. ValidatePassword checks them and
		/// ForbiddenCharacters lists them.
		/// </summary>
		private static readonly string[] forbiddenPasswordCharacters = { ";" };

		public SQLiteConnectionDataSource()
        {
            // Loads the SQLite codec before any connection is built, then sets the defaults:
            // silent updates, a CommandTimeout of 60 and no offline mode.
            SQLiteHelper.LoadCodec();
            SilentUpdate = true;
			CommandTimeout = 60;
			OfflineMode = RemoteDesktopManager.OfflineMode.None;
		}

		public override ServerType ServerType
		{
			get { return ServerType.SqlLite; }
		}

		/// <summary>
		/// Resolves the password before building the string. When always-ask is on and nothing is
		/// cached, it loops until a password is accepted; cancelling either dialog throws
		/// UserCancelConnectionException. Otherwise the saved Password is cached the first time
		/// through.
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				if (RequiresPassword)
				{
					if (AlwaysAskForPassword && ConnectionPassword.IsNullOrEmpty())
					{
						// Hides the wait progress so the password dialogs can be seen and
						// answered.
						UIService.HideWaitProgress();

                        while (true)
						{
							string password;

							// A missing file gets a new password from the change-password dialog.
							// An existing file gets the login prompt for its current password.
							if (!File.Exists(DatabasePathExpanded))
							{
								password = ManagePassword();
							}
							else
							{
								password = PromptPassword();
							}

							var testresult = string.Empty;
							// A file that does not exist yet cannot be tested, so its new password
							// is accepted as entered.
							if (File.Exists(DatabasePathExpanded))
							{
								testresult = TestConnection(password);
							}

							if (string.IsNullOrEmpty(testresult))
							{
								ConnectionPassword = password.ToSecureString();
								break;
							}
							else
							{
								// The detailed error text appears only at Information debug level
								// or on a development computer; others see the short message.
								if (OptionManager.Options.IsDebugLevel(DebugLevel.Information) || SystemManager.IsDevelopmentComputer)
								{
									UIService.ShowErrorMessage(MsgResources.TheDatabasePasswordIsInvalid + Environment.NewLine + Environment.NewLine + testresult, false);
								}
								else
								{
									UIService.ShowErrorMessage(MsgResources.TheDatabasePasswordIsInvalid, false);
								}
							}
						}
					}
					else if (ConnectionPassword.IsNullOrEmpty())
					{
						ConnectionPassword = Password.ToSecureString();
					}
				}



				// Runs whether or not RequiresPassword is set. An empty cached password leaves the
				// password out of the string.
				return BuildConnectionString(ConnectionPassword.FromSecureString());
			}
		}

        public string Database { get; set; }

        /// <summary>
        /// Database with environment variables expanded. File-existence checks and built connection
        /// strings use this form, while Database keeps the stored form.
        /// </summary>
        public string DatabasePathExpanded
        {
            get => VariableManager.ExpandEnvironmentVariables(Database);
        }

        public override DataSourceCategory DataSourceCategory
		{
			get { return DataSourceCategory.Server; }
		}

		public override DataSourceCategoryDetail DataSourceCategoryDetail
		{
			get { return DataSourceCategoryDetail.Database; }
		}

		public override DataSourceType DataSourceType
		{
			get { return DataSourceType.Sqlite; }
		}

		public override DataSourceUsage DataSourceUsage
		{
			get { return DataSourceUsage.None; }
		}

		private int version = -1;

		public override string Description
		{
			get { return string.Format(MsgResources.SQLiteConnectionDataSourceDescriptionFormat, base.Description, this.Database); }
		}

		public override bool IsAdvancedDataSource
		{
			get { return true; }
		}

		public override bool IsDataSourceSettingsSupported => false;

		/// <summary>
		/// Kept only in encrypted form in SafePassword, encrypted with
		/// EncryptionManager.EncryptBasic and the key from Key(). Setting null or empty clears
		/// SafePassword, and an empty SafePassword reads back as an empty string.
		/// </summary>
		[XmlIgnore]
		public string Password
		{
			get
			{
				if (string.IsNullOrEmpty(SafePassword))
				{
					return string.Empty;
				}
				return EncryptionManager.DecryptBasic(SafePassword, Key());
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					SafePassword = string.Empty;
					return;
				}

				SafePassword = EncryptionManager.EncryptBasic(value, Key());
			}
		}

        public bool RequiresPassword { get; set; }

        public string SafePassword { get; set; }

        /// <summary>
        /// Builds a connection string from the saved Password only. Unlike ConnectionString, it
        /// never prompts and ignores the cached ConnectionPassword.
        /// </summary>
        public string SqliteConnectionString
		{
			get
			{
				SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
				connectionStringBuilder.DataSource = this.DatabasePathExpanded;
				if (!string.IsNullOrEmpty(Password))
				{
					connectionStringBuilder.Password = Password;
				}
				string connectionString = connectionStringBuilder.ToString();

				return InjectAdvancedSettings(connectionString);
			}
		}

		public override bool SupportBackup => true;

		public override bool SupportDataSourceInfoHtml => true;

		public override bool SupportOfflineMode => false;

		public override bool SupportPackDataSource => true;

		public override bool SupportStoredDataSourceSettings => false;

		public override string SvgName => SvgNames.SQLite;

		public override string TypeName => "SQLite";

		/// <summary>
		/// Creates a new database. It validates the name, refuses an existing database, creates the
		/// file, sets its password when required, runs the init script and upgrades the schema. Any
		/// failure returns false.
		/// </summary>
		private bool InitializeDatabase()
        {
            try
            {
                if (string.IsNullOrEmpty(Database))
                {
                    UIService.ShowValidationMessage(MsgResources.TheDatabaseFilenameIsRequired);
                    return false;
                }

                // Reading ConnectionString here can already prompt for a password. A cancel there
                // lands in the UserCancelConnectionException handler and returns false without a
                // message.
                if (SQLiteHelper.DatabaseExists(Database, ConnectionString))
				{
					UIService.ShowValidationMessage(MsgResources.DatabaseAlreadyExists);
					return false;
				}

				SqliteConnection.CreateFile(DatabasePathExpanded);

				// The password is applied to the freshly created empty file before the init script
				// writes anything.
				if (RequiresPassword)
				{
					SQLiteHelper.SetPassword(ConnectionString);
				}
				
				SQLiteHelper.ExecuteNonQuery(ConnectionString, Upgrader.DBScriptInit);

				Upgrader.Upgrade(true, null);
				
				return true;
			}
			catch (UserCancelConnectionException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowValidationMessage(MsgResources.UnableToCreateDatabaseCrLfCrLf + ex.Message);
            }

            return false;
        }

		/// <summary>
		/// An existing file counts as initialized without any password check. Only a missing file
		/// is created through InitializeDatabase.
		/// </summary>
		public override bool Initialize()
		{
			base.Initialize();

			if (File.Exists(this.DatabasePathExpanded))
			{
				this.initialized = true;

				// An open without a password that fails with the encrypted-or-not-a-database
				// message shows the file is protected, so the source switches to prompting on each
				// connection.
				if (!RequiresPassword && TestConnection(string.Empty).Contains("file is encrypted or is not a database"))
				{
					RequiresPassword = true;
                    AlwaysAskForPassword = true;
                }
			}
			else
			{
				this.initialized = InitializeDatabase();
			}

			return this.initialized;
		}

		/// <summary>
		/// Returns true when none of the forbidden characters occurs, for example false for "ab;c".
		/// </summary>
		public static bool ValidatePassword(string password)
		{
			return forbiddenPasswordCharacters.Any(password.Contains) == false;
		}

		/// <summary>
		/// Existing SafePassword values were encrypted with this key and are decrypted with it.
		/// </summary>
		private static string Key()
		{
			return "<encryption-key>";
		}

		/// <summary>
		/// Shared by ConnectionString and TestConnection. The password is added only when
		/// non-empty, so an empty one opens the file without a password.
		/// </summary>
		private string BuildConnectionString(string password)
		{
			SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
			connectionStringBuilder.DataSource = this.DatabasePathExpanded;
			if (!string.IsNullOrEmpty(password))
			{
				connectionStringBuilder.Password = password;
			}
			return InjectAdvancedSettings(connectionStringBuilder.ConnectionString);
		}

        /// <summary>
        /// Rewrites text IDs in tableName.fieldName as Guid values inside the caller's transaction.
        /// length() &gt; 16 selects 36-character text IDs but skips 16-byte blobs. Rows whose
        /// update breaks a constraint are deleted afterwards; any other SQLite error propagates.
        /// The table and field names are formatted into the SQL, so they must be known identifiers.
        /// </summary>
        private void ConvertStringToGuid(IDbConnection dbConnection, IDbTransaction trans, string tableName, string fieldName)
        {

            List<string> ids = new List<string>();

            // All matching IDs are read into memory first, so the reader is closed before the same
            // table is updated.
            string cmdString = string.Format("select {1} from {0} where length({1}) > 16;", tableName, fieldName);
            using (var dbCommand = CreateDbCommand(cmdString, dbConnection))
            {
                dbCommand.Transaction = trans;
                PrepareDbCommand(dbCommand);
                using (var dataReader = dbCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var id = dataReader.GetString(0);
                        ids.Add(id);
                    }
                }
            }

            if (ids.Count == 0)
			{
                return;
			}

            List<string> todelete = new List<string>();

            // Parameters are positional (?) and bind in the order they are added, new value first
            // and then old value.
            cmdString = string.Format("update {0} set {1} = ? where {1} = ?;", tableName, fieldName);
            using (var dbCommand = CreateDbCommand(cmdString, dbConnection))
            {
                dbCommand.Transaction = trans;
                
				var param = dbCommand.CreateParameter();
				param.ParameterName = "@new";
				// Placeholder values let the statement be prepared once; each loop pass only swaps
				// the values.
				param.Value = Guid.Empty;
				dbCommand.Parameters.Add(param);

                var oldparam = dbCommand.CreateParameter();
                oldparam.ParameterName = "@old";
                oldparam.Value = Guid.Empty.ToString();
                dbCommand.Parameters.Add(oldparam);
                
				PrepareDbCommand(dbCommand);

				dbCommand.Prepare();

                foreach (var id in ids)
                {
                    
					param.Value = new Guid(id);
                    oldparam.Value = id;

                    try
                    {
                        dbCommand.ExecuteNonQuery();
                    }
                    catch (SqliteException exe)
                    {
                        // A constraint failure defers the row to the delete pass instead of
                        // aborting the whole conversion.
                        if (exe.ErrorCode == SQLiteErrorCode.Constraint)
                        {
                            todelete.Add(id);
                        }
                        else
						{
                            throw;
						}
                    }
                }
            }

            if (todelete.Count == 0)
			{
                return;
			}

            cmdString = string.Format("delete from {0} where {1} = ?;", tableName, fieldName);
            using (var dbCommand = CreateDbCommand(cmdString, dbConnection))
            {
                dbCommand.Transaction = trans;
                
                var oldparam = dbCommand.CreateParameter();
                oldparam.ParameterName = "@old";
                oldparam.Value = Guid.Empty.ToString();
                dbCommand.Parameters.Add(oldparam);
                
				PrepareDbCommand(dbCommand);

                dbCommand.Prepare();

                foreach (var id in todelete)
                {
                    oldparam.Value = id;

                    try
                    {
                        dbCommand.ExecuteNonQuery();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns -1 when no connection is created or the error says the file is encrypted or not
        /// a database. Returns 0 for any other query failure, and otherwise the stored version.
        /// </summary>
        private int FetchDatabaseVersion()
        {
            using (var dbConnection = CreateDbConnection())
            {
                if (dbConnection == null)
				{
                    return -1;
				}

                dbConnection.Open();

                int versionNumber;
                try
                {
                    versionNumber = ExecuteScalar("SELECT DatabaseVersion FROM DatabaseInfo;", dbConnection);
                }
                catch (Exception exception)
                {
                    if (exception.Message.Contains("file is encrypted or is not a database"))
					{
                        return -1;
					}
					return 0;
                }

                return versionNumber;
            }
        }

        /// <summary>
        /// Changes an existing database's password through the change-password dialog. On success
        /// it updates RequiresPassword, caches the new password and stores it in Password unless
        /// always-ask is on. It then saves the connection and the options. Control states refresh
        /// whenever the dialog was not cancelled, even if the change failed.
        /// </summary>
        public static void ManagePassword(BaseConnectionDataSource baseConnectionDataSource)
        {
            SQLiteConnectionDataSource connectionDataSource = baseConnectionDataSource as SQLiteConnectionDataSource;


            if (connectionDataSource == null)
			{
                return;
			}

            ISQLiteLoginResult result = UIService.ShowSQLiteChangePassword();
            if (!result.Cancel)
            {
                SecureString newPassword = result.Password.ToSecureString();
                // connectionDataSource.ConnectionString is built from the current password and may
                // prompt for it first.
                if (SQLiteHelper.ChangePassword(connectionDataSource.ConnectionString, newPassword))
                {
                    connectionDataSource.RequiresPassword = !string.IsNullOrEmpty(newPassword.FromSecureString());

                    connectionDataSource.ConnectionPassword = newPassword;
                    if (!connectionDataSource.AlwaysAskForPassword)
                    {
                        connectionDataSource.Password = newPassword.FromSecureString();
                    }
                    else
                    {
                        connectionDataSource.Password = null;
                    }

                    // Always-ask is turned off only when newPassword is
                    // StringUtils.EmptySecureString.
                    if (newPassword == StringUtils.EmptySecureString)
                    {
                        connectionDataSource.AlwaysAskForPassword = false;
                    }

                    connectionDataSource.SaveConnection();

                    OptionManager.SaveOptions(false);
                }
                UIService.FrmMain.SetControlStates();
            }
        }

        /// <summary>
        /// Asks for a password for a database file that does not exist yet. Cancelling throws,
        /// which ends the ConnectionString loop.
        /// </summary>
        private string ManagePassword()
        {
            ISQLiteLoginResult result = UIService.ShowSQLiteChangePassword(true);
            if (!result.Cancel)
            {
                return result.Password;
            }
            else
            {
                throw new UserCancelConnectionException();
            }
        }

        /// <summary>
        /// Asks for the current password of an existing file. Cancelling throws, which ends the
        /// ConnectionString loop.
        /// </summary>
        private string PromptPassword()
        {
            ISQLiteLoginResult result = UIService.ShowSQLiteLogin();
            if (!result.Cancel)
            {
                return result.Password;
            }
            else
            {
                throw new UserCancelConnectionException();
            }
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new SQLiteAttachmentSubDataSource();
        }

        protected override IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
        {
            return new SqliteDataAdapter() { SelectCommand = dbCommand as SqliteCommand };
        }

        protected override InformationSubDataSource CreateInformationSubDataSource()
        {
            return new SQLiteInformationSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new SQLiteLogSubDataSource();
        }

        protected override IDbDataParameter CreateParameter()
        {
            return new SqliteParameter();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new SQLiteSecuritySubDataSource();
        }

        protected override TodoSubDataSource CreateTodoSubDataSource()
        {
            return new SQLiteTodoSubDataSource();
        }

        /// <summary>
        /// Reads the cache ID as a Guid from the first DatabaseInfo row and returns its string
        /// form.
        /// </summary>
        protected override string GetConnectionCacheID()
        {
            return ExecuteScalar<Guid>("SELECT ConnectionCacheID From DatabaseInfo LIMIT 1").ToString();
        }

        /// <summary>
        /// The argument is the target: this source's SQLite settings are copied into it after the
        /// base copy. A non-SQLite target receives only the base settings.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is SQLiteConnectionDataSource)
            {
                SQLiteConnectionDataSource sqliteConnectionDataSource = (SQLiteConnectionDataSource)dataSource;
                sqliteConnectionDataSource.Database = this.Database;
                sqliteConnectionDataSource.SafePassword = this.SafePassword;
                sqliteConnectionDataSource.AlwaysAskForPassword = this.AlwaysAskForPassword;
                sqliteConnectionDataSource.ConnectionPassword = ConnectionPassword;
				sqliteConnectionDataSource.CommandTimeout = CommandTimeout;
				sqliteConnectionDataSource.AdvancedParameters = AdvancedParameters;
                sqliteConnectionDataSource.RequiresPassword = RequiresPassword;
            }
        }

		/// <summary>
		/// Also clears the stored encrypted password through the Password setter.
		/// </summary>
		public override void ClearCredentials()
		{
			base.ClearCredentials();
			Password = string.Empty;
		}

		public override IDbConnection CreateDbConnection(string connectionString)
		{
			return new SqliteConnection(connectionString);
		}

		/// <summary>
		/// Removes the saved password and forces a prompt on the next connection.
		/// </summary>
		public override void DisableDataSourcePassword()
		{
			base.DisableDataSourcePassword();

			this.SafePassword = string.Empty;
			AlwaysAskForPassword = true;
		}

		public override string GetDataSourceFileName()
		{
			return DatabasePathExpanded;
		}

		public override DataTable GetDiagnosticDataRAW()
		{
			return GetData("select * from Connections;", null);
		}

		public override string GetErrorMessageInformation()
		{
			return "Database path: " + this.DatabasePathExpanded;
		}

        public override EditionMigrationFileInformation GetMigrationInformation()
        {
            return new SQLiteEditionMigrationFileInformation(this);
        }

        /// <summary>
        /// Loads rows that have a security group and ConnectionType 25, then decrypts and
        /// deserializes them. A row whose ID or SecurityGroup cannot be converted is logged at
        /// debug level and skipped.
        /// </summary>
        public override Business.Connection[] GetSecureConnectionGroups()
		{
			var connections = new List<DatabaseConnectionInformation>();

			using (var dbConnection = CreateDbConnection())
			{
				if (dbConnection == null)
				{
					return new Connection[0];
				}
				dbConnection.Open();
				using (var dbCommand = CreateDbCommand("SELECT ID, Data, SecurityGroup FROM Connections WHERE SecurityGroup IS NOT NULL AND ConnectionType = 25;", dbConnection))
				{
					PrepareDbCommand(dbCommand);
					using (var dataReader = dbCommand.ExecuteReader())
					{
						while (dataReader.Read())
						{
							try
							{
								var connectionInformation = new DatabaseConnectionInformation
								{
									ConnectionID = new Guid(dataReader["ID"].ToString()),
									Value = dataReader["Data"] as string,
									SecurityGroup = ((Guid?)dataReader["SecurityGroup"]),
								};
								connections.Add(connectionInformation);
							}
							catch (Exception e)
							{
								LogManager.LogDebug(e);
							}
						}
					}
				}
			}
			return DatabaseConnectionInformation.DecryptAndDeserializeData(this, connections);
		}

		public override byte[][] GetServerVersions()
		{
			return null;
		}

		/// <summary>
		/// Treats any SqliteException during loading as handled, after telling the user the saved
		/// master key is invalid. Other errors go to the base handler.
		/// </summary>
		public override bool HandleLoadError(Exception ex)
		{
			if (ex is SqliteException)
			{
				LogManager.LogDebug(ex);
				UIService.ShowErrorMessage(MsgResources.UnableToLoadTheSQLiteDataSourceTheSavedMasterKeyIsInvalid);
				return true;
			}
			return base.HandleLoadError(ex);
		}

		/// <summary>
		/// Copies the file into the local application directory under the same file name and points
		/// Database at the copy. It returns false when CanMigrateStandardFile refuses or the copy
		/// throws; the error is logged silently.
		/// </summary>
		public override bool MigrateStandardEdition()
		{
			var fullPath = Path.GetFullPath(VariableManager.ExpandEnvironmentVariables(DatabasePathExpanded));
			var newFullPath = Path.GetFullPath(VariableManager.ExpandEnvironmentVariables(FileUtils.Combine(FileManager.LocalApplicationDirectory, Path.GetFileName(this.Database))));
			if (!CanMigrateStandardFile(fullPath, newFullPath))
			{
				return false;
			}
			try
			{
				// File.Copy without overwrite throws if the target already exists, which ends in
				// the false return.
				File.Copy(fullPath, newFullPath);
				Database = newFullPath;
				return true;
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
			return false;
		}

		/// <summary>
		/// SupportOfflineMode is false, so any migrated offline setting is reset to None.
		/// </summary>
		public override void Migrate()
		{
			base.Migrate();

            if (OfflineMode != RemoteDesktopManager.OfflineMode.None)
			{
				this.OfflineMode = RemoteDesktopManager.OfflineMode.None;
			}
		}

		/// <summary>
		/// Saves all connections in one transaction. On any error it rolls back, shows the full
		/// exception text and returns false.
		/// </summary>
		public override bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
		{
			using (var dbConnection = CreateDbConnection())
			{
				if (dbConnection == null)
				{
					return false;
				}

				dbConnection.Open();

				using (var tr = dbConnection.BeginTransaction())
				{
					try
					{
                        this.SaveConnections(connections, tr, SecurityProviderManager.Provider);

						tr.Commit();

						return true;
					}
					catch (Exception ex)
					{
						this.Rollback(tr);

						UIService.ShowErrorMessage(ex.ToString());
						return false;
					}
				}
			}
		}

		public override void ResetCredentialCache()
		{
			ConnectionPassword = StringUtils.EmptySecureString;
			base.ConnectionCacheID = string.Empty;
		}

		/// <summary>
		/// Deletes every row in Connections, then saves each given connection one by one, outside
		/// any shared transaction. A failed delete returns false before anything is saved.
		/// </summary>
		public override bool? RestoreConnections(Connection[] connections)
		{
			using (var dbConnection = CreateDbConnection())
			{
				if (dbConnection == null)
				{
					return false;
				}
				dbConnection.Open();
				try
				{
					ExecuteNonQuery(@"
    DELETE FROM Connections ", dbConnection);
				}
				catch
				{
					return false;
				}
			}

			foreach (var item in connections)
			{
				SaveConnection(item);
			}
			return true;
		}

		/// <summary>
		/// Picks the first unused file name in the default directory. Example: when Connections.db
		/// and Connections1.db exist, Database becomes Connections2.db.
		/// </summary>
		public override void SetDefaultSettings()
		{
			base.SetDefaultSettings();

			var database = Path.Combine(FileManager.DataSourceDefaultDirectory, "Connections.db");
			var counter = 0;

			while (File.Exists(VariableManager.ExpandEnvironmentVariables(database)))
			{
				database = Path.Combine(FileManager.DataSourceDefaultDirectory, string.Format("Connections{0}.db", ++counter));
			}

			// The unexpanded path is stored; only the existence checks expand it.
			this.Database = database;
		}

		/// <summary>
		/// Opens a connection with the given password and queries sqlite_master, since SQLite may
		/// not read the file until a statement runs. Returns an empty string on success, otherwise
		/// the exception message; Initialize searches that message for the encrypted-file text.
		/// </summary>
		public string TestConnection(string password)
		{
			try
			{
				using (var connRet = CreateDbConnection(this.BuildConnectionString(password)))
				{
					connRet.Open();

					this.ExecuteScalar("SELECT 1 FROM sqlite_master limit 1;", connRet);

					return string.Empty;
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
				return ex.Message;
			}
		}

		/// <summary>
		/// Opens the given string directly and runs no query, unlike TestConnection. Returns an
		/// empty string on success, otherwise the error message.
		/// </summary>
		public static string TestConnectionString(string connectionString)
		{
			using (var connRet = new SqliteConnection(connectionString))
			{
				try
				{
					connRet.Open();
					return string.Empty;
				}
				catch (Exception ex)
				{
					return ex.Message;
				}
			}
		}
	}
}
