/*
 * Reports every log feature as supported for a SQL Server connection and limits log queries to one
 * repository by adding a WHERE condition with its parameters.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLServerLogSubDataSource : DatabaseLogSubDataSource
    {
        /// <summary>
        /// Null unless the parent is a SQLServerConnectionDataSource, which the filter code needs.
        /// </summary>
        protected SQLServerConnectionDataSource DataSource => Parent as SQLServerConnectionDataSource;

        public override bool IsAdministrationLogSupported => true;

        public override bool IsSessionRecordingSupported => true;

        public override bool IsSupported => true;

        public override bool IsTicketNumberSupported => true;

        public override bool IsVersionHistoryDeleteSupported => true;

        public override bool IsVersionHistorySupported => true;

        protected override void AddCustomWhereFilters(LogServerFilter filter, List<string> conditions, List<IDbDataParameter> dbDataParameters)
        {
            // In RDMS mode with no repository given, no repository condition is added, so all
            // repositories match.
            if (!DataSource.IsRDMSMode || !String.IsNullOrEmpty(filter.RepositoryID))
            {
                // Rows with a null RepositoryID count as the default repository.
                conditions.Add($"ISNULL(RepositoryID, @DefaultRepositoryID) = @RepositoryID");
                dbDataParameters.Add(DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));
                // A blank or whitespace-only RepositoryID falls back to the default repository.
                var repositoryID = ToDBGuid(String.IsNullOrWhiteSpace(filter.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : filter.RepositoryID);
                dbDataParameters.Add(DataSource.CreateParameter("@RepositoryID", repositoryID));
            }
        }
    }
}
