using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using Daldevel.Utils;
using Mono.Data.Sqlite;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLite
{
    /// <summary>
    /// Work on a SQLite file given by its connection string, outside of a data source.
    /// </summary>
    public static class SQLiteHelper
    {
        private static IntPtr codec;

        /// <summary>
        /// Opens SQLCipher, Mono.Data.Sqlite's "sqlite3" (Mono.Data.Sqlite.dll.config), bound to
        /// its own functions (RTLD_NOW | RTLD_DEEPBIND): where the system's SQLite is already
        /// loaded (WebKitGTK brings it), its functions would stand in for SQLCipher's and crash it.
        /// </summary>
        public static void LoadCodec()
        {
            if (codec == IntPtr.Zero && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                codec = dlopen("libsqlcipher.so.0", 2 | 8);
            }
        }

        /// <summary>
        /// Sets the file's new password (empty removes it); false when the change failed, which
        /// is logged.
        /// </summary>
        public static bool ChangePassword(string connectionString, SecureString newPassword)
        {
            try
            {
                Rewrite(connectionString, newPassword.FromSecureString());
                return true;
            }
            catch (System.Exception ex)
            {
                Managers.LogManager.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Whether the file named by the connection string already holds a data source database.
        /// </summary>
        public static bool DatabaseExists(string database, string connectionString)
        {
            var fileName = new SqliteConnectionStringBuilder(connectionString).DataSource;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName) || new FileInfo(fileName).Length == 0)
            {
                return false;
            }

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'DatabaseInfo'";
                    return System.Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Runs a script (several statements) on the file.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, string script)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = script;
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Protects a new, empty file with the password of the connection string.
        /// </summary>
        public static void SetPassword(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            var password = builder.Password;
            builder.Password = null;
            Rewrite(builder.ConnectionString, password);
        }

        /// <summary>
        /// Writes the file anew under the password (none when empty): SQLCipher's rekey can
        /// neither protect a file that has no password nor remove one, its export can.
        /// </summary>
        private static void Rewrite(string connectionString, string password)
        {
            var fileName = new SqliteConnectionStringBuilder(connectionString).DataSource;
            var copy = fileName + ".rekey";
            File.Delete(copy);
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "ATTACH DATABASE @file AS rekeyed KEY @key; SELECT sqlcipher_export('rekeyed'); DETACH DATABASE rekeyed;";
                    command.Parameters.AddWithValue("@file", copy);
                    command.Parameters.AddWithValue("@key", password ?? string.Empty);
                    command.ExecuteNonQuery();
                }
            }

            File.Delete(fileName);
            File.Move(copy, fileName);
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int mode);
    }
}
