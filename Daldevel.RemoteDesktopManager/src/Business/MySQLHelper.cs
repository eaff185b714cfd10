/*
 * Reads and changes a MySQL database through MySql.Data, and turns its schema into an XML text.
 * NewConnectionSafe and OpenConnectionSafe open connections with retries and turn known open
 * failures into a false result. SchemaExists, CreateSchema and the ExecuteNonQuery overloads build
 * on them. GetDatabaseSchema runs one multi-statement query and maps each of its seven result sets
 * into private row classes. It then nests those rows by table name into a single Schema element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using MySql.Data.MySqlClient;

namespace Daldevel.RemoteDesktopManager.Business
{
	public static class MySQLHelper
	{
		/// <summary>
		/// Seven statements give seven result sets, which the adapter stores as DataSet tables 0 to
		/// 6 in this order: header, columns, triggers, routines, views, constraints, constraint
		/// columns. {DatabaseInfo} is replaced with a table name before use. Column lengths of
		/// 65535 or more come back as null. A varchar(255) keeps 255, but a longtext has no length.
		/// </summary>
		private const string MYSQL_SCHEMA_DUMP = @"
select
	(select DatabaseVersion from {DatabaseInfo} limit 1)
	,database()
	,@@hostname
    ,(select ID from versioning) as Timestamp
    ,@@default_storage_engine
    ,@@version;
	
SELECT c.table_name as 'Table', c.column_name as 'Name', c.COLUMN_DEFAULT as 'Default', c.IS_NULLABLE as 'Nullable', c.DATA_TYPE as 'Type', case when c.CHARACTER_MAXIMUM_LENGTH >= 65535 then null else c.CHARACTER_MAXIMUM_LENGTH END as 'Length', t.engine, c.character_set_name, c.collation_name, t.TABLE_COLLATION
FROM INFORMATION_SCHEMA.COLUMNS c
	inner join INFORMATION_SCHEMA.TABLES t on c.TABLE_SCHEMA = t.TABLE_SCHEMA and c.table_name = t.table_name 
WHERE c.table_schema = database()
order by 1, 2;

-- triggers
select EVENT_OBJECT_TABLE as 'Table', trigger_name as 'Name', ACTION_TIMING as 'Timing', EVENT_MANIPULATION as 'Event', ACTION_ORIENTATION as 'Orientation', action_statement as 'Code'
from INFORMATION_SCHEMA.TRIGGERS
WHERE trigger_schema = database()
order by 1;

-- procedures/functions
select ROUTINE_NAME as 'Name', ROUTINE_TYPE as 'Type', DATA_TYPE as 'DataType', ROUTINE_DEFINITION as 'Code'
from INFORMATION_SCHEMA.ROUTINES
WHERE routine_schema = database()
order by 1;

-- views
select table_NAME as 'Name', view_DEFINITION as 'Code'
from information_schema.views
WHERE table_schema = database()
order by 1;

-- constraints
select constraint_name as 'Name', TABLE_NAME as 'Table', CONSTRAINT_TYPE as 'Type'
from INFORMATION_SCHEMA.TABLE_CONSTRAINTS
WHERE CONSTRAINT_SCHEMA = database()
order by 2, 1;

-- constraint columns
select Table_NAME as 'Table', CONSTRAINT_NAME as 'Name', COLUMN_NAME as 'Column', Ordinal_Position as 'Position', Referenced_table_name as 'ReferencedTable', Referenced_Column_Name as 'ReferencedColumn'
from INFORMATION_SCHEMA.KEY_COLUMN_USAGE
WHERE CONSTRAINT_SCHEMA = database()
order by CONSTRAINT_NAME, ORDINAL_POSITION;
";

		/// <summary>
		/// Returns an empty string when the connection opens and the query on Connections runs.
		/// Otherwise it returns the exception message, so callers test for emptiness rather than
		/// catching.
		/// </summary>
		public static string TestSchemaConnection(string connectionString)
		{
			using (MySqlConnection connection = new MySqlConnection(connectionString))
			{
				try
				{
					if (OptionManager.Options.IsDebugLevel(DebugLevel.Warning))
					{
						// The string is rebuilt with a masked password so the debug message never
						// shows the real one.
						MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(connectionString);
						builder.Password = "*******";

						UIService.ShowMessage(string.Format(MsgResources.UsingConnectionStringX, builder.ToString()));
					}

					connection.Open();
					// A query on the Connections table checks that the database holds that table,
					// not just that the server accepts the login.
					new MySqlCommand("select count(*) from Connections", connection).ExecuteReader();
					return string.Empty;
				}
				catch (Exception e)
				{
					return e.Message;
				}
			}
		}

		/// <summary>
		/// Does nothing when the schema already exists. A MySqlException is shown to the user
		/// instead of being thrown.
		/// </summary>
		public static void CreateSchema(string schema, string connectionString)
		{
			if (SchemaExists(schema, connectionString))
			{
				return;
			}

			using (MySqlConnection connection = NewConnectionSafe(connectionString))
			{
				try
				{
					OpenConnectionSafe(connection);

					MySqlTransaction transaction = connection.BeginTransaction();

					// ProtectBacktick doubles any backtick, so the name my`db becomes `my``db`.
					// The ?? guards it, because Replace on null would throw.
					ExecuteNonQuery(string.Format("CREATE DATABASE `{0}`", ProtectBacktick(schema ?? string.Empty)), null, transaction);

					transaction.Commit();
				}
				catch (MySqlException e)
				{
					UIService.ShowErrorMessage(MsgResources.FailedToCreateSchema + e.Message);
				}
			}
		}

		/// <summary>
		/// Runs on the transaction's own connection and leaves commit or rollback to the caller. A
		/// null transaction returns -1 without running anything.
		/// </summary>
		public static int ExecuteNonQuery(string sql, MySqlParameter[] parameters, MySqlTransaction transaction)
		{
			if (transaction == null)
			{
				return -1;
			}

			MySqlCommand command = transaction.Connection.CreateCommand();
			command.Transaction = transaction;

			if (!ArrayUtils.IsNullOrEmpty(parameters))
			{
				command.Parameters.AddRange(parameters);
			}

			command.CommandType = CommandType.Text;
			command.CommandText = sql;

			return command.ExecuteNonQuery();
		}

		/// <summary>
		/// Opens its own connection, retrying through NewConnectionSafe, and always closes it in
		/// the finally block. An empty or null sql returns -1 without connecting.
		/// </summary>
		public static int ExecuteNonQuery(string sql, IDbDataParameter[] parameters, string connectionString)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return -1;
			}

			using (MySqlConnection connection = NewConnectionSafe(connectionString))
			{
				OpenConnectionSafe(connection);

				try
				{
					MySqlCommand command = connection.CreateCommand();

					if (!ArrayUtils.IsNullOrEmpty(parameters))
					{
						command.Parameters.AddRange(parameters);
					}

					command.CommandType = CommandType.Text;
					command.CommandText = sql;

					return command.ExecuteNonQuery();
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Convenience overload with no parameters.
		/// </summary>
		public static int ExecuteNonQuery(string sql, string connectionString)
		{
			return ExecuteNonQuery(sql, null, connectionString);
		}

		/// <summary>
		/// The do-while makes at least one attempt even when retryCount is 0 or less. With the
		/// default of 3, it tries up to three fresh connections and disposes each one that fails to
		/// open. An empty connection string returns null without trying.
		/// </summary>
		public static MySqlConnection NewConnectionSafe(string connectionString, int retryCount = 3)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return null;
			}

			int currentretry = 0;
			MySqlConnection connection = null;
			do
			{
				currentretry++;

				connection = new MySqlConnection(connectionString);
				if (OpenConnectionSafe(connection))
				{
					return connection;
				}

				connection.Close();

				connection.Dispose();

			} while (currentretry < retryCount);
			
			return connection;
		}

		/// <summary>
		/// Returns true when the connection is open or already was. Returns false for null, for any
		/// state other than Open or Closed, for a FormatException, and for a MySqlException about
		/// being out of sync. Any other exception is rethrown.
		/// </summary>
		public static bool OpenConnectionSafe(IDbConnection dbConnection)
		{
			if (dbConnection == null)
			{
				return false;
			}

			if (dbConnection.State == ConnectionState.Open)
			{
				return true;
			}
			
			// States such as Connecting or Broken cannot be opened from here, so they count as
			// failure rather than being retried.
			if (dbConnection.State != ConnectionState.Closed)
			{
				return false;
			}

			try
			{
				dbConnection.Open();

				return true;
			}
			catch (FormatException e)
			{
				MySqlConnection connection = dbConnection as MySqlConnection;
				if (connection != null)
				{
					ProfileService.LogDebug(DebugStopwatchManager.IndentMessage("*** MySQL format exception, clearing connection pool [" + e.Message + "]"), ProfilerLevel.Low);

					// Clearing the pool drops the pooled connections behind the failure, so a
					// later attempt starts with new ones.
					MySqlConnection.ClearPool(connection);
				}

				return false;
			}
			catch (Exception e)
			{
				if (ErrorManager.IsException<MySqlException>(e, "Out of sync with server"))
				{
					return false;
				}

				throw;
			}
		}

		/// <summary>
		/// Doubling backticks is how MySQL escapes a backtick inside a quoted identifier. The
		/// result is only safe between backticks.
		/// </summary>
		public static string ProtectBacktick(string stringToProtect)
		{
			return stringToProtect.Replace("`", "``");
		}

		/// <summary>
		/// Doubles single quotes for use inside a single-quoted SQL literal. For example, O'Brien
		/// becomes O''Brien.
		/// </summary>
		public static string ProtectSingleQuote(string stringToProtect)
		{
			return stringToProtect.Replace("'", "''");
		}

		/// <summary>
		/// The name is passed as a parameter, not spliced into the SQL. Any count other than 1, or
		/// a null result, gives false.
		/// </summary>
		public static bool SchemaExists(string schemaName, string connectionString)
		{
			using (MySqlConnection connection = NewConnectionSafe(connectionString))
			{
				OpenConnectionSafe(connection);

				try
				{
					MySqlCommand command = connection.CreateCommand();
					command.CommandType = CommandType.Text;
					command.CommandText = "SELECT count(*) FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @schema";
					command.Parameters.Add(new MySqlParameter("schema", schemaName));

					object result = command.ExecuteScalar();
					bool schemaExists = false;
					if (!DataSetUtils.IsNullOrDBNull(result))
					{
						schemaExists = result.ToString() == "1";
					}

					return schemaExists;
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// One row of the columns result set. The table-level engine and collation repeat on every
		/// row because the query joins TABLES per column.
		/// </summary>
		private class Column
		{
			public string Table { get; set; }
			public string Name { get; set; }
			public string Default { get; set; }
			public string Nullable { get; set; }
			public string Type { get; set; }
			public long? Length { get; set; }
			public string Engine { get; set; }
			public string CharacterSet { get; set; }
			public string Collation { get; set; }
			public string TableCollation { get; set; }
		}

		/// <summary>
		/// One row of TABLE_CONSTRAINTS. Its Type holds the text the server reports, such as
		/// PRIMARY KEY.
		/// </summary>
		private class Constraint
		{
			public string Name { get; set; }
			public string Table { get; set; }
			public string Type { get; set; }
		}

		/// <summary>
		/// One key column of a constraint. Position orders the columns of a multi-column key.
		/// </summary>
		private class ConstraintColumn
		{
			public string ColumnName { get; set; }
			public string Name { get; set; }
			public long? Position { get; set; }
			public string ReferencedColumn { get; set; }
			public string ReferencedTable { get; set; }
			public string Table { get; set; }
		}

		/// <summary>
		/// One stored procedure or function, with its body in Code.
		/// </summary>
		private class Routine
		{
			public string Code { get; set; }
			public string DataType { get; set; }
			public string Name { get; set; }
			public string Type { get; set; }
		}

		/// <summary>
		/// One trigger with its table, timing, event and body.
		/// </summary>
		private class Trigger
		{
			public string Code { get; set; }
			public string Event { get; set; }
			public string Name { get; set; }
			public string Orientation { get; set; }
			public string Table { get; set; }
			public string Timing { get; set; }
		}

		/// <summary>
		/// One view name with its definition.
		/// </summary>
		private class View
		{
			public string Code { get; set; }
			public string Name { get; set; }
		}

		/// <summary>
		/// The driver can type the same numeric column as long, ulong, uint or int, so the caller
		/// passes the column's DataType and this picks the matching Field&lt;T&gt;. DBNull becomes
		/// null. Any other type goes through Convert.ToInt32.
		/// </summary>
		private static long? GetLongValue(DataRow row, string name, Type type)
		{
			if (row.IsNull(name))
			{
				return null;
			}

			if (type == typeof(long))
			{
				return row.Field<long>(name);
			}

			if (type == typeof(ulong))
			{
				return Convert.ToInt64(row.Field<ulong>(name));
			}

			if (type == typeof(uint))
			{
				return Convert.ToInt64(row.Field<uint>(name));
			}

			if (type == typeof(int))
			{
				return Convert.ToInt64(row.Field<int>(name));
			}

			return Convert.ToInt32(row.Field<object>(name));
		}

		private static string GetStringValue(DataRow row, string fieldName, string defaultValue = "")
		{
			// Field<string> returns null for DBNull, so a NULL column turns into the default
			// value, an empty string unless one is given.
			string value = row.Field<string>(fieldName);
			if (value == null)
			{
				value = defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Reads a column by index and returns null for a null row or for any failure. A DBNull
		/// value gives an empty string, since DBNull.ToString returns one.
		/// </summary>
		private static string GetValue(DataRow row, int fieldIndex)
		{
			if (row == null)
			{
				return null;
			}

			try
			{
				return row[fieldIndex].ToString();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		public static string GetDatabaseSchema(string connectionString)
		{
			DataSet ds = new DataSet();

			bool secondTry = false;
			try
			{
				// The first attempt uses the mixed-case table name DatabaseInfo. If filling fails,
				// the error is logged and the same dump is run again with the lowercase name.
				MySqlDataAdapter adapter = new MySqlDataAdapter(MYSQL_SCHEMA_DUMP.Replace("{DatabaseInfo}", "DatabaseInfo"), connectionString);
				
				adapter.Fill(ds);
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
				secondTry = true;
			}
			// The second fill uses the same DataSet, and its failure is only logged.
			if (secondTry)
			{
				try
				{
					MySqlDataAdapter adapter = new MySqlDataAdapter(MYSQL_SCHEMA_DUMP.Replace("{DatabaseInfo}", "databaseinfo"), connectionString);

					adapter.Fill(ds);
				}
				catch (Exception ex)
				{
					LogManager.LogDebug(ex);
				}
			}

			string version = string.Empty;
			string database = string.Empty;

			string server = string.Empty;
			string timestamp = string.Empty;
			string defaultStorageEngine = string.Empty;
			string serverversion = string.Empty;

			// The header row holds, in order: database version, database name, host name,
			// versioning ID, default storage engine and server version. GetValue maps each to its
			// index 0 to 5.
			if (ds.Tables[0].Rows.Count > 0)
			{
				DataRow row = ds.Tables[0].Rows[0];
				version = GetValue(row, 0);
				database = GetValue(row, 1);
				server = GetValue(row, 2);
				timestamp = GetValue(row, 3);
				defaultStorageEngine = GetValue(row, 4);
				serverversion = GetValue(row, 5);
			}

			// Tables
			List<Column> columns = new List<Column>();
			try
			{
				// The type of the Length column is read once from the schema, so GetLongValue can
				// pick the right conversion for every row.
				Type type = ds.Tables[1].Columns["Length"].DataType;
				columns = ds.Tables[1].Rows.Cast<DataRow>().Select(d => new Column
				{
					Table = GetStringValue(d, "Table"),
					Name = GetStringValue(d, "Name"),
					Default = GetStringValue(d, "Default"),
					Nullable = GetStringValue(d, "Nullable"),
					Type = GetStringValue(d, "Type"),
					Length = GetLongValue(d, "Length", type),
					Engine = GetStringValue(d, "Engine"),
					CharacterSet = GetStringValue(d, "character_set_name"),
					Collation = GetStringValue(d, "collation_name"),
					TableCollation = GetStringValue(d, "TABLE_COLLATION")
				}).ToList();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			// Triggers
			List<Trigger> triggers = new List<Trigger>();
			try
			{
				triggers = ds.Tables[2].Rows.Cast<DataRow>().Select(d => new Trigger
				{
					Table = GetStringValue(d, "Table"),
					Name = GetStringValue(d, "Name"),
					Timing = GetStringValue(d, "Timing"),
					Event = GetStringValue(d, "Event"),
					Orientation = GetStringValue(d, "Orientation"),
					Code = GetStringValue(d, "Code")
				}).ToList();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			// Routines
			List<Routine> routines = new List<Routine>();
			try
			{
				routines = ds.Tables[3].Rows.Cast<DataRow>().Select(d => new Routine
				{
					Name = GetStringValue(d, "Name"),
					Type = GetStringValue(d, "Type"),
					DataType = GetStringValue(d, "DataType"),
					Code = GetStringValue(d, "Code")
				}).ToList();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			// Views
			List<View> views = new List<View>();
			try
			{
				views = ds.Tables[4].Rows.Cast<DataRow>().Select(d => new View
				{
					Name = GetStringValue(d, "Name"),
					Code = GetStringValue(d, "Code")
				}).ToList();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			// Constraints
			List<Constraint> constraints = new List<Constraint>();
			try
			{
				constraints = ds.Tables[5].Rows.Cast<DataRow>().Select(d => new Constraint
				{
					Table = GetStringValue(d, "Table"),
					Name = GetStringValue(d, "Name"),
					Type = GetStringValue(d, "Type")
				}).ToList();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			// Constraints Columns
			List<ConstraintColumn> constraintColumns = new List<ConstraintColumn>();
			try
			{
				// Position gets the same type lookup as Length, because its numeric type depends
				// on the driver.
				Type type = ds.Tables[6].Columns["Position"].DataType;
				// Constraint columns are read here and linked to constraints later by table and
				// constraint name.
				constraintColumns = ds.Tables[6].Rows.Cast<DataRow>().Select(d => new ConstraintColumn
				{
					Table = GetStringValue(d, "Table"),
					Name = GetStringValue(d, "Name"),
					ColumnName = GetStringValue(d, "Column"),
					Position = GetLongValue(d, "Position", type),
					ReferencedTable = GetStringValue(d, "ReferencedTable"),
					ReferencedColumn = GetStringValue(d, "ReferencedColumn")
				}).ToList();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			// Only tables that have at least one column row appear. The engine and collation come
			// from the table's first column row. The list is sorted by name so the output order is
			// stable.
			var tables = columns.GroupBy(t => t.Table).Select(c => new { Name = c.Key, c.First().Engine, c.First().TableCollation }).OrderBy(t => t.Name).ToList();

			// A null child is skipped by XElement, so a Collation equal to utf8, a Default that is
			// empty or the text NULL, or a missing Length is left out. Columns are written under
			// their table, sorted by name.
			XElement xTables = new XElement("Tables", tables.Select(t =>
				new XElement("Table",
					new XElement("Name", t.Name),
					new XElement("Engine", t.Engine),
					(string.IsNullOrEmpty(t.TableCollation) || t.TableCollation == "utf8") ? null : new XElement("Collation", t.TableCollation),
					new XElement("Columns", columns.Where(c => c.Table == t.Name).OrderBy(c => c.Name).Select(c => new XElement("Column",
						new XElement("Name", c.Name),
						string.IsNullOrEmpty(c.Default) || c.Default == "NULL" ? null : new XElement("Default", c.Default),
						new XElement("Nullable", c.Nullable),
						new XElement("Type", c.Type),
						c.Length.HasValue ? new XElement("Length", c.Length) : null,
						string.IsNullOrEmpty(c.Collation) || c.Collation == "utf8_general_ci" ? null : new XElement("Collation", c.Collation),
						string.IsNullOrEmpty(c.CharacterSet) || c.CharacterSet == "utf8" ? null : new XElement("CharacterSet", c.CharacterSet)))),
						
						// Constraint per table variant
						new XElement("Constraints", constraints.Where(c => c.Table == t.Name).OrderBy(c => c.Name).Select(c =>
						new XElement("Constraint",
							new XElement("Name", c.Name),
							new XElement("Type", c.Type),
							new XElement("Columns", constraintColumns.Where(cc => cc.Name == c.Name && cc.Table == c.Table).OrderBy(cc => cc.Position).Select(cc =>
								new XElement("Column",
									new XElement("Name", cc.ColumnName),
									string.IsNullOrEmpty(cc.ReferencedTable) ? null : new XElement("ReferencedTable", cc.ReferencedTable),
									string.IsNullOrEmpty(cc.ReferencedColumn) ? null : new XElement("ReferencedColumn", cc.ReferencedColumn))))))),

						new XElement("Triggers", triggers.Where(c => c.Table == t.Name).OrderBy(c => c.Name).Select(c =>
							new XElement("Trigger",
							new XElement("Name", c.Name),
							new XElement("Timing", c.Timing),
							new XElement("Event", c.Event),
							new XElement("Orientation", c.Orientation),
							new XElement("Code", new XCData(c.Code)))))
					)));

			// Root element: the application assembly version and the header values, then the
			// tables. Routines and views come last, each sorted by name, with code bodies in CDATA
			// so SQL text keeps its characters.
			XElement xSchema = new XElement("Schema",
				new XElement("RDMVersion", SystemManager.AssemblyVersion),
				new XElement("DatabaseVersion", version),
				new XElement("Database", database),
				new XElement("Timestamp", timestamp),
				new XElement("Server", server),
				new XElement("ServerVersion", serverversion),
				new XElement("DefaultEngine", defaultStorageEngine),
				xTables,
				new XElement("Routines", routines.OrderBy(c => c.Name).Select(c =>
					new XElement("Routine",
						new XElement("Name", c.Name),
						new XElement("Type", c.Type),
						new XElement("DataType", c.DataType),
						new XElement("Code", new XCData(c.Code))))),
				new XElement("Views", views.OrderBy(c => c.Name).Select(c => new XElement("View",
					new XElement("Name", c.Name),
					new XElement("Code", new XCData(c.Code))))));

			// XElement.ToString writes indented XML without an XML declaration.
			return xSchema.ToString();
		}
	}
}
