/*
 * Extension methods that map every row of a DataTable through an entity's static ToEntity.
 */
using System.Data;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Turns the tables that the log queries return into entities; a null table gives none.
    /// </summary>
    public static class LogConverterHelper
    {
        /// <summary>
        /// Rows are mapped in table order into a new array; an empty table also gives an empty
        /// array.
        /// </summary>
        public static ConnectionHistoryEntity[] ToConnectionHistoryEntities(this DataTable dataTable)
        {
            return dataTable == null ? new ConnectionHistoryEntity[0] : dataTable.Rows.Cast<DataRow>().Select(ConnectionHistoryEntity.ToEntity).ToArray();
        }

        /// <summary>
        /// Same pattern, with each row going through ConnectionLastUsageEntity.ToEntity.
        /// </summary>
        public static ConnectionLastUsageEntity[] ToConnectionLastUsageEntities(this DataTable dataTable)
        {
            return dataTable == null ? new ConnectionLastUsageEntity[0] : dataTable.Rows.Cast<DataRow>().Select(ConnectionLastUsageEntity.ToEntity).ToArray();
        }

        public static ConnectionLogEntity[] ToConnectionLogEntities(this DataTable dataTable)
        {
            return dataTable == null ? new ConnectionLogEntity[0] : dataTable.Rows.Cast<DataRow>().Select(ConnectionLogEntity.ToEntity).ToArray();
        }
    }
}
