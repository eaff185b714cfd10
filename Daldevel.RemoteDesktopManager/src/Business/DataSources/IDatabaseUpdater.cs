using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// What the database updater needs of the data source whose database it brings up to date.
    /// </summary>
    public interface IDatabaseUpdater
    {
        /// <summary>
        /// How many times a failed step is run again before the upgrade gives up.
        /// </summary>
        int MaxUpgradeRetry { get; }

        string Name { get; }

        ServerType ServerType { get; }

        bool SilentUpdate { get; }

        string SQLTablePrefix { get; }

        /// <summary>
        /// The last step to run, for tests of the upgrade; 0 runs them all.
        /// </summary>
        int StopAtStep { get; }

        void AfterUpgrade(bool silent);

        void BeforeUpgrade(bool silent);

        IDbConnection CreateDbConnection(int? connectTimeout = null);

        IDbDataParameter CreateParameter(string name, object value);

        bool DatabaseBreakingChangeScriptsPrompt();

        void DatabaseVersionInit(int dbVersion);

        int ExecuteNonQuery(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters, int commandTimeout = -1);

        int ExecuteScalar(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters);

        int ExecuteScript(string script, IDbTransaction dbTransaction);

        void HideWaitProgress();

        void LogInfo(string message);

        void LogSilentError(Exception ex);

        void OpenConnection(IDbConnection dbConnection);

        void Rollback(IDbTransaction dbTransaction);

        void ShowUpgradeError(Exception ex, DatabaseUpgradeAction action);

        void ShowWaitProgress(bool silent);

        bool UpgradeConfirmationPrompt();

        bool ValidateDatabase(Action<string> logInfo);
    }
}
