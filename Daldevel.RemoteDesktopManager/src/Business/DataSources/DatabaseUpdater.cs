using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Creates and upgrades the database of a database data source. A new database gets
    /// DBScriptInit (the DatabaseInfo table at version 0); Upgrade then runs, one transaction
    /// each, the steps above the version in DatabaseInfo, and records each new version there.
    /// </summary>
    public class DatabaseUpdater
    {
        private readonly IDatabaseUpdater dataSource;

        public DatabaseUpdater(IDatabaseUpdater dataSource)
        {
            this.dataSource = dataSource;
        }

        /// <summary>
        /// The current version of the database; -1 when it can't be read. A cancelled password
        /// prompt goes on to the caller.
        /// </summary>
        public int DatabaseVersion
        {
            get
            {
                try
                {
                    using (var dbConnection = this.dataSource.CreateDbConnection())
                    {
                        if (dbConnection == null)
                        {
                            return -1;
                        }

                        this.dataSource.OpenConnection(dbConnection);
                        return this.dataSource.ExecuteScalar($"SELECT DatabaseVersion FROM {this.dataSource.SQLTablePrefix}DatabaseInfo", dbConnection, null);
                    }
                }
                catch (Exception ex) when (!(ex is UserCancelConnectionException))
                {
                    this.dataSource.LogSilentError(ex);
                    return -1;
                }
            }
        }

        /// <summary>
        /// The script that makes a new, empty database ready for the upgrade steps.
        /// </summary>
        public string DBScriptInit => DatabaseScripts.GetInitScript(this.dataSource.ServerType);

        /// <summary>
        /// Whether the database is behind the program's version.
        /// </summary>
        public bool IsUpgradeRequired => this.GetPendingActions(this.DatabaseVersion).Any();

        /// <summary>
        /// The number of upgrade steps, which is also the version they lead to.
        /// </summary>
        public int UpgradeActionCount => this.Actions.Count;

        private IList<DatabaseUpgradeAction> Actions => DatabaseScripts.GetUpgradeActions(this.dataSource.ServerType);

        /// <summary>
        /// Runs the missing steps; false when the user declined or a step failed (that step is
        /// rolled back and the error shown). Unless silent, the user confirms first.
        /// </summary>
        public bool Upgrade(bool silent, Action<string> logInfo)
        {
            var currentVersion = this.DatabaseVersion;
            if (currentVersion < 0)
            {
                return false;
            }

            var actions = this.GetPendingActions(currentVersion).ToList();
            if (actions.Count == 0)
            {
                return true;
            }

            silent = silent || this.dataSource.SilentUpdate;
            if (!silent && !this.dataSource.UpgradeConfirmationPrompt())
            {
                return false;
            }

            if (actions.Any(a => a.IsBreakingChange) && !this.dataSource.DatabaseBreakingChangeScriptsPrompt())
            {
                return false;
            }

            this.dataSource.ShowWaitProgress(silent);
            try
            {
                this.dataSource.BeforeUpgrade(silent);
                foreach (var action in actions)
                {
                    if (!this.Execute(action, logInfo))
                    {
                        return false;
                    }

                    currentVersion = action.Version;
                }

                this.dataSource.DatabaseVersionInit(currentVersion);
                if (!this.dataSource.ValidateDatabase(logInfo ?? this.dataSource.LogInfo))
                {
                    return false;
                }
            }
            finally
            {
                this.dataSource.HideWaitProgress();
            }

            this.dataSource.AfterUpgrade(silent);
            return true;
        }

        private bool Execute(DatabaseUpgradeAction action, Action<string> logInfo)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (var dbConnection = this.dataSource.CreateDbConnection())
                    {
                        this.dataSource.OpenConnection(dbConnection);
                        using (var dbTransaction = dbConnection.BeginTransaction())
                        {
                            try
                            {
                                this.dataSource.ExecuteScript(action.Script, dbTransaction);
                                this.dataSource.ExecuteNonQuery($"UPDATE {this.dataSource.SQLTablePrefix}DatabaseInfo SET DatabaseVersion = ?", dbTransaction, new[] { this.dataSource.CreateParameter("@DatabaseVersion", action.Version) });
                                dbTransaction.Commit();
                            }
                            catch
                            {
                                this.dataSource.Rollback(dbTransaction);
                                throw;
                            }
                        }
                    }

                    var message = $"Database {this.dataSource.Name} upgraded to version {action}";
                    this.dataSource.LogInfo(message);
                    logInfo?.Invoke(message);
                    return true;
                }
                catch (Exception ex)
                {
                    this.dataSource.LogSilentError(ex);
                    if (attempt >= this.dataSource.MaxUpgradeRetry)
                    {
                        this.dataSource.ShowUpgradeError(ex, action);
                        return false;
                    }
                }
            }
        }

        private IEnumerable<DatabaseUpgradeAction> GetPendingActions(int currentVersion)
        {
            var stopAtStep = this.dataSource.StopAtStep;
            return this.Actions.Where(a => a.Version > currentVersion && (stopAtStep <= 0 || a.Version <= stopAtStep)).OrderBy(a => a.Version);
        }
    }
}
