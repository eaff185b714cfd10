using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The to-do items attached to entries; none by default.
    /// </summary>
    public class TodoSubDataSource : SubDataSource
    {
        /// <summary>
        /// Removes the entry's to-do items inside the transaction that deletes the entry.
        /// </summary>
        public virtual void DeleteTodos(Connection connection, IDbTransaction dbTransaction)
        {
        }
    }
}
