/*
 * Upgrades stored connection data with an ordered list of migration actions, where index i is the
 * step that produces data version i. MigrateDataSource runs the steps after the root's recorded
 * version over all connections, saving the root's DataVersion after each step. MigrateConnection
 * applies every action to one connection and its children and saves it when anything changed. Both
 * do nothing unless the user is an administrator.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class MigrationConnectionManager
    {
        /// <summary>
        /// Order matters because the index is the version number, so new actions belong at the end.
        /// </summary>
        private static readonly List<MigrateConnectionAction> actions;

        static MigrationConnectionManager()
        {
            actions = new List<MigrateConnectionAction>();
            actions.Add(new MigrateConnectionAction());
            actions.Add(new MigrateLegacyConnectionAction());
            actions.Add(new Migrate.MigrateRtfSecureNoteAction());
            actions.Add(new Migrate.MigrateWalletAction());
            actions.Add(new Migrate.MigrateAlarmAndCustomAction());
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the list itself.
        /// </summary>
        public static MigrateConnectionAction[] Actions
        {
            get { return actions.ToArray(); }
        }

        public static void MigrateConnection(BaseConnectionDataSource dataSource, Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (!SecurityManager.IsAdministrator)
            {
                return;
            }

            bool hasChanged = DoMigrate(connection);
            // Children also have their Group cleared by DoMigrateChild.
            connection.Children.ForEach(child =>
            {
                hasChanged |= DoMigrate(child);
                hasChanged |= DoMigrateChild(child);
            });

            if (hasChanged && dataSource != null)
            {
                ConnectionManager.SaveConnection(dataSource, connection, null, ConnectionDataSourceDestination.Data, true);
            }
        }

        public static bool MigrateDataSource(BaseConnectionDataSource dataSource, Connection root, Connection[] connections)
        {
            // Migration writes data, so any condition that forbids writing ends it with false.
            if (!SecurityManager.IsAdministrator || !ConnectionManager.IsReady || OfflineManager.IsOffline || dataSource.IsReadOnly || !dataSource.CanMigrateDataSource())
            {
                return false;
            }

            if (DataSourceManager.DataVersion <= 2)
            {
                DataSourceManager.MigratePasswordComplexity(dataSource);
            }

            // With five actions, DataVersion 4 gives 5 >= 5 and nothing is left to run;
            // DataVersion 3 continues.
            if (DataSourceManager.DataVersion + 1 >= actions.Count)
            {
                return false;
            }

            bool hasChanged = false;
            int startVersion = 1;
            if (root != null)
            {
                // For example, a root DataVersion of 2 runs steps 3 and 4 of five; without a root
                // the loop starts at 1, so action 0 never runs here.
                startVersion = root.Root.DataVersion + 1;
            }

            Kernel.UIService.ShowWaitProgress(@"Migrating data content to version 1.", actions.Count - 1, progressWindow =>
            {
                try
                {
                    for (int i = startVersion; i < actions.Count; i++)
                    {
                        progressWindow.SetProgress(i);

                        // Each step gets its own batch, which finally closes even when the step
                        // throws.
                        dataSource.BeginBatch();
                        try
                        {
                            hasChanged |= actions[i].Migrate(connections);

                            if (root != null)
                            {
                                // Recording the version after each step lets an interrupted
                                // migration resume at the next step.
                                root.Root.DataVersion = i;
                                RootConnectionManager.Save(root);
                            }
                        }
                        finally
                        {
                            dataSource.EndBatch();
                        }
                    }
                }
                catch (System.UnauthorizedAccessException uex)
                {
                    // Access or IO errors stop the remaining steps and make the method report no
                    // change.
                    LogManager.LogDebug(uex, false, true);
                    hasChanged = false;
                }
                catch (System.IO.IOException ioex)
                {
                    LogManager.LogDebug(ioex, false, true);
                    hasChanged = false;
                }
            }, null);

            return hasChanged;
        }

        private static bool DoMigrate(Connection connection)
        {
            bool hasChanged = false;
            foreach (MigrateConnectionAction action in actions)
            {
                if (action.Migrate(connection))
                {
                    hasChanged = true;
                }
            }

            return hasChanged;
        }

        /// <summary>
        /// Any Group other than the empty string, null included, is reset to empty and counts as a
        /// change.
        /// </summary>
        private static bool DoMigrateChild(Connection child)
        {
            if (child != null && child.Group != string.Empty)
            {
                child.Group = string.Empty;
                return true;
            }

            return false;
        }
    }
}
