using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// To-do items kept in the data source's database, in the Todo table.
    /// </summary>
    public class DatabaseTodoSubDataSource : TodoSubDataSource
    {
        protected DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;

        /// <summary>
        /// With a null connection or transaction it returns silently. Otherwise the delete runs
        /// inside the caller's transaction and takes effect only when that transaction commits.
        /// </summary>
        public override void DeleteTodos(Connection connection, IDbTransaction dbTransaction)
        {
            if (connection == null || dbTransaction == null)
            {
                return;
            }

            var parameters = new[] { this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(connection.ID)) };
            this.DataSource.ExecuteNonQuery($"DELETE FROM {this.DataSource.SQLTablePrefix}Todo WHERE ConnectionID = ?", dbTransaction, parameters);
        }
    }
}
