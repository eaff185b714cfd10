using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// One step of the migration of the entries' layout: its index in
    /// MigrationConnectionManager.Actions is the data version it brings entries to. This first
    /// step changes nothing.
    /// </summary>
    public class MigrateConnectionAction
    {
        /// <summary>
        /// Brings the entry to this step's layout; true when it changed.
        /// </summary>
        public virtual bool Migrate(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Migrates the entries and their sub-entries, saving in the current data source those
        /// that changed; true when any did.
        /// </summary>
        public bool Migrate(Connection[] connections)
        {
            bool hasChanged = false;
            foreach (var connection in connections)
            {
                bool changed = this.Migrate(connection);
                connection.Children.ForEach(child => changed |= this.Migrate(child));
                if (changed)
                {
                    ConnectionManager.SaveConnection(DataSourceManager.DataSource, connection, null, ConnectionDataSourceDestination.Data, true);
                    hasChanged = true;
                }
            }

            return hasChanged;
        }

        /// <summary>
        /// Gives the data entry's kinds of data of type from the type to, where the entry matches;
        /// true when it had any.
        /// </summary>
        protected static bool ChangeType(Connection connection, DataEntryConnectionType from, DataEntryConnectionType to, Func<DataEntryConnection, bool> matches = null)
        {
            var infos = connection.ConnectionType == ConnectionType.DataEntry && (matches == null || matches(connection.DataEntry))
                ? connection.DataEntry.ConnectionTypes.Where(info => info.DataEntryConnectionType == from).ToList()
                : null;
            infos?.ForEach(info => info.DataEntryConnectionType = to);
            return infos?.Count > 0;
        }
    }
}
