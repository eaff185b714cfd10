using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The states of the entries kept in the data source's database, in the ConnectionState
    /// table: one row per entry and state, with the user who set it and their comment. Only the
    /// states of the vault shown are read.
    /// </summary>
    public class DatabaseStateSubDataSource : StateSubDataSource
    {
        private ConnectionStateInformation[] states = new ConnectionStateInformation[0];

        protected DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;

        /// <summary>
        /// The entry's check-out: read again from the database when refresh is set, else taken
        /// from the states last read.
        /// </summary>
        public override ConnectionStateInformation GetCheckOut(string connectionID, bool refresh)
        {
            var id = StringUtils.ToGuid(connectionID);
            if (id == Guid.Empty || OfflineManager.IsOffline)
            {
                return null;
            }

            if (!refresh)
            {
                return this.states.FirstOrDefault(s => s.ConnectionID == id && s.State == ConnectionStateType.CheckOut);
            }

            var parameters = new[]
            {
                this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(id)),
                this.DataSource.CreateParameter("@State", (int)ConnectionStateType.CheckOut),
            };
            var table = this.DataSource.GetData($"SELECT ConnectionID, State, Comment, UserInfoID FROM {this.DataSource.SQLTablePrefix}ConnectionState WHERE ConnectionID = ? AND State = ?", parameters);
            return ToStates(table).FirstOrDefault();
        }

        /// <summary>
        /// The states of the entries of the vault shown (a row without a vault belongs to the
        /// default one).
        /// </summary>
        public override ConnectionStateInformation[] GetConnectionStates()
        {
            if (this.DataSource == null || OfflineManager.IsOffline)
            {
                return new ConnectionStateInformation[0];
            }

            var sql = $"SELECT ConnectionID, State, Comment, UserInfoID FROM {this.DataSource.SQLTablePrefix}ConnectionState";
            var parameters = new List<IDbDataParameter>();
            if (this.DataSource.Security.IsRepositorySupported)
            {
                sql += $" WHERE {this.DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?";
                parameters.Add(this.DataSource.CreateParameter("@DefaultRepositoryID", this.DataSource.GetGuidValue(ConnectionDefinitionManager.DefaultRepositoryID)));
                parameters.Add(this.DataSource.CreateParameter("@RepositoryID", this.DataSource.GetGuidValue(this.DataSource.RepositoryID, ConnectionDefinitionManager.DefaultRepositoryID)));
            }

            this.states = ToStates(this.DataSource.GetData(sql, parameters.ToArray()));
            return this.states;
        }

        private static ConnectionStateInformation[] ToStates(DataTable table)
        {
            if (table == null)
            {
                return new ConnectionStateInformation[0];
            }

            return table.Rows.Cast<DataRow>().Select(row => new ConnectionStateInformation
            {
                ConnectionID = row.GetGuidField("ConnectionID"),
                State = (ConnectionStateType)row.GetIntField("State"),
                Comment = row.GetStringField("Comment"),
                UserID = row.GetStringField("UserInfoID"),
            }).ToArray();
        }
    }
}
