using System.Data;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The short forms of the query helpers of a database data source that its own overloads
    /// can't hold: on an open connection without parameters, and with parameters typed as
    /// IDataParameter.
    /// </summary>
    public static class DatabaseQueryExtensions
    {
        /// <summary>
        /// A reader over the statement's rows on the open connection; the caller disposes it.
        /// </summary>
        public static IDataReader ExecuteReader(this DatabaseConnectionDataSource dataSource, string sql, IDbConnection dbConnection)
        {
            return dataSource.ExecuteReader(sql, dbConnection, null);
        }

        public static int ExecuteNonQuery(this DatabaseConnectionDataSource dataSource, string sql, IDataParameter[] parameters)
        {
            return dataSource.ExecuteNonQuery(sql, parameters?.Cast<IDbDataParameter>().ToArray());
        }

        /// <summary>
        /// The first column of the first row on the open connection; default(T) for DBNull.
        /// </summary>
        public static T ExecuteScalar<T>(this DatabaseConnectionDataSource dataSource, string sql, IDbConnection dbConnection)
        {
            return dataSource.ExecuteScalar<T>(sql, dbConnection, null);
        }
    }
}
