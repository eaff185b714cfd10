using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The short forms of the query helpers, for statements that take no parameter.
    /// </summary>
    public abstract partial class DatabaseConnectionDataSource
    {
        /// <summary>
        /// The non-empty texts of the first column of every row.
        /// </summary>
        public string[] GetDataStrings(string sql)
        {
            return this.GetDataStrings(sql, null);
        }

        public int ExecuteNonQuery(string sql, IDbConnection dbConnection)
        {
            return this.ExecuteNonQuery(sql, dbConnection, null);
        }

        /// <summary>
        /// The first column of the first row as a number; 0 for DBNull.
        /// </summary>
        public int ExecuteScalar(string sql)
        {
            return this.ExecuteScalar(sql, (IDbDataParameter[])null);
        }

        public int ExecuteScalar(string sql, IDbConnection dbConnection)
        {
            return this.ExecuteScalar(sql, dbConnection, null);
        }
    }
}
