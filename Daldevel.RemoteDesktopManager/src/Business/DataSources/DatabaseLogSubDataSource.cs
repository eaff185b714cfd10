/*
 * Reads and writes a database's connection log, server log messages, session recordings and
 * connection history, all through the parent source cast to DatabaseConnectionDataSource. Query
 * methods turn filter fields into condition strings and parameters, add the parent's table prefix
 * and dialect fragments, run the SQL, then convert rows into entity arrays. Write methods build
 * parameter arrays in the exact column order of their INSERT or UPDATE text. A session-start row
 * written by InsertLog(LogConnectionOpenedInfo) is found by the open-session queries until
 * LogConnectionClosed stores an end time. Most entry points first check OfflineManager.IsOffline
 * and return an empty, false or null result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Every query and command goes through the parent database source: its table prefix and its
    /// SQLIsNullSyntax, SQLTop, SQLLimit and SQLNewGuid fragments are inserted into the SQL text,
    /// so the statements here carry engine-specific pieces taken from the parent.
    /// </summary>
    public class DatabaseLogSubDataSource : LogSubDataSource
    {
        /// <summary>
        /// The as cast gives null when Parent is another kind of source; members that use this
        /// property without their own check would then throw NullReferenceException, while
        /// BackupLogs, DeleteLogs and SaveRecording test the cast themselves and return false.
        /// </summary>
        private DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;

        public override bool IsDeleteLogSupported => true;

        /// <summary>
        /// This flag follows the parent's Security.IsRepositorySupported;
        /// GetOpenedConnectionsAllVaults is the variant that leaves out every repository condition.
        /// </summary>
        public override bool IsGetOpenedConnectionsFromAllVaultsSupported =>
            this.DataSource.Security.IsRepositorySupported;

        /// <summary>
        /// Writes to an XML file at backupPath the rows that DeleteLogs would remove for the same
        /// filter, because both build their SQL through GetDeleteLogSql and differ only in
        /// backupMode (SELECT * versus DELETE). Returns false offline, when the parent is not a
        /// database source, or when writing the file raises UnauthorizedAccessException, whose
        /// message is shown to the user; other exceptions propagate to the caller.
        /// </summary>
        public override bool BackupLogs(DeleteConnectionLogFilter filter, string backupPath)
        {
            if (OfflineManager.IsOffline)
            {
                return false;
            }

            // The cast is repeated with a null test so that a non-database parent gives false here
            // instead of an exception later.
            var connectionDataSource = this.Parent as DatabaseConnectionDataSource;
            if (connectionDataSource == null)
            {
                return false;
            }

            // The using block disposes the connection on every exit path, including both returns
            // inside the try and catch below.
            using (var connection = connectionDataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(connection);
                // Passing true selects the SELECT * form, so the rows written out are selected by
                // the same date, repository and administration tests that the delete would use.
                var sql = GetDeleteLogSql(filter, connectionDataSource, true, out var dbDataParameters);
                var data = connectionDataSource.GetData(sql, dbDataParameters.ToArray());

                try
                {
                    // DataTable.WriteXml(string) creates or overwrites the file. Only access
                    // denial is caught, so a missing directory or any other IO failure reaches the
                    // caller.
                    data.WriteXml(backupPath);
                    return true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    UIService.ShowErrorMessage(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes ordinary history entries, those whose HistoryType is not 'D', modified on or
        /// before date; see InternalDeleteEntryHistory.
        /// </summary>
        public override bool DeleteEntryHistory(DateTime date)
        {
            return this.InternalDeleteEntryHistory(date);
        }

        /// <summary>
        /// With no arguments, InternalDeleteHistory removes every history row of each connection
        /// that has a 'D' entry, including that entry; the boolean result is dropped.
        /// </summary>
        public override void DeleteHistory()
        {
            this.InternalDeleteHistory();
        }

        /// <summary>
        /// Like the parameterless overload, but only connections whose 'D' entry has ModifiedDate
        /// on or before date are purged. Returns false offline or when the delete fails.
        /// </summary>
        public override bool DeleteHistory(DateTime date)
        {
            return this.InternalDeleteHistory(date: date);
        }

        /// <summary>
        /// Removes every history row of one connection whatever its HistoryType, since the only
        /// condition is chD.ConnectionID = ?.
        /// </summary>
        public override void DeleteHistory(Guid connectionID)
        {
            this.InternalDeleteHistory(connectionID);
        }

        /// <summary>
        /// Removes the single history row with the given integer ID inside the given connection.
        /// </summary>
        public override void DeleteHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            this.InternalDeleteHistory(connectionID, historyID);
        }

        /// <summary>
        /// Runs the DELETE form of GetDeleteLogSql. It returns true once the command has executed,
        /// without looking at how many rows went, and false only offline or when the parent is not
        /// a database source. Command exceptions propagate.
        /// </summary>
        public override bool DeleteLogs(DeleteConnectionLogFilter filter)
        {
            if (OfflineManager.IsOffline)
            {
                return false;
            }

            var connectionDataSource = this.Parent as DatabaseConnectionDataSource;
            if (connectionDataSource == null)
            {
                return false;
            }

            using (var connection = connectionDataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(connection);
                // Passing false selects the DELETE form of the same WHERE clause that BackupLogs
                // reads with SELECT *.
                var sql = GetDeleteLogSql(filter, connectionDataSource, false, out var dbDataParameters);
                connectionDataSource.ExecuteNonQuery(sql, dbDataParameters.ToArray());
                return true;
            }
        }

        /// <summary>
        /// Reads administration audit rows. Each condition string is appended to list together with
        /// its parameter in data, in the same order, so the positional '?' markers line up with
        /// their values. Offline gives an empty array.
        /// </summary>
        public override ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            var list = new List<string>();
            var data = new List<IDbDataParameter>();

            if (filter.StartDate .HasValue)
            {
                // The local-time bounds test StartDateTime inclusively at both ends. The UTC pair
                // below tests StartDateTimeUTC, and both pairs can be applied together.
                list.Add("StartDateTime >= ?");
                data.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
            }

            if (filter.EndDate.HasValue)
            {
                list.Add("StartDateTime <= ?");
                data.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
            }



            if (filter.StartDateUTC.HasValue)
            {
                list.Add("StartDateTimeUTC >= ?");
                data.Add(DataSource.CreateParameter("@StartDateTimeUTC", filter.StartDateUTC.Value));
            }

            if (filter.EndDateUTC.HasValue)
            {
                list.Add("StartDateTimeUTC <= ?");
                data.Add(DataSource.CreateParameter("@EndDateTimeUTC", filter.EndDateUTC.Value));
            }

            if (!string.IsNullOrEmpty(filter.UserName))
            {
                // One filter value fills two markers, so a row matches when either the Windows
                // user column or the logged user column equals it. For example, UserName 'bob'
                // adds two parameters that both hold 'bob'.
                list.Add("(UserName = ? OR LoggedUserName = ?)");
                data.Add(DataSource.CreateParameter("@UserName", filter.UserName));
                data.Add(DataSource.CreateParameter("@LoggedUserName", filter.UserName));
            }

            if (!string.IsNullOrEmpty(filter.MachineName))
            {
                list.Add("MachineName = ?");
                data.Add(DataSource.CreateParameter("@MachineName", filter.MachineName));
            }

            if (!string.IsNullOrEmpty(filter.TicketNumber))
            {
                list.Add("TicketNumber = ?");
                data.Add(DataSource.CreateParameter("@TicketNumber", filter.TicketNumber));
            }

            if (!string.IsNullOrEmpty(filter.LoggedUserName))
            {
                list.Add("LoggedUserName = ?");
                data.Add(DataSource.CreateParameter("@LoggedUserName", filter.LoggedUserName));
            }

            if (!string.IsNullOrEmpty(filter.Message))
            {
                // LikeEscapeString turns the text into a contains match: 'fail' becomes '%fail%'.
                list.Add("Message LIKE ?");
                data.Add(DataSource.CreateParameter("@Message", LikeEscapeString(filter.Message)));
            }

            // This condition is always appended, so the result holds only rows written without a
            // connection, as InsertLog(LogAdministrationAuditInfo) writes them.
            list.Add("ConnectionID IS NULL");

            if (list.Count == 0)
                return null;

            // Newest first. BuildPredicates turns the collected condition strings into the WHERE
            // clause text.
            var sql = $"SELECT * FROM {DataSource.SQLTablePrefix}ConnectionLog WHERE {DatabaseConnectionDataSource.BuildPredicates(list)} ORDER BY StartDateTime DESC";

            return DataSource.GetData(sql, data.ToArray()).ToConnectionLogEntities();
        }

        public override ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLastUsageEntity[0];

            // Computes timestamps per connection in one pass. Each CASE keeps StartDateTimeUTC
            // only for its listed message types and yields null otherwise, and MAX and MIN skip
            // nulls. Each column is therefore the latest time among that connection's rows of
            // those types (the earliest for CreationDate), or null when it has none. The WHERE
            // list is the union of all the CASE lists, so rows of other types never enter a group.
            var sql = @"
SELECT
    ConnectionID,
    MAX(CASE WHEN MessageType in (6, 5) THEN StartDateTimeUTC ELSE null END) AS LastModifiedOn,
    MAX(CASE WHEN MessageType in (47) THEN StartDateTimeUTC ELSE null END) AS LastViewedOn,
    MAX(CASE WHEN MessageType in (4) THEN StartDateTimeUTC ELSE null END) AS LastOpenedOn,
    MIN(CASE WHEN MessageType in (5) THEN StartDateTimeUTC ELSE null END) AS CreationDate,
    MAX(CASE WHEN MessageType in (43) THEN StartDateTimeUTC ELSE null END) AS PasswordLastViewedOn
FROM {0}ConnectionLog 
WHERE MessageType in (47, 6, 5, 4, 43)
GROUP BY ConnectionID";
            // {0} is the only placeholder in the text and takes the table prefix. The query has no
            // parameters and no repository condition.
            sql = string.Format(sql, this.DataSource.SQLTablePrefix);
            return this.DataSource.GetData(sql).ToConnectionLastUsageEntities();
        }

        public override string[] GetGroupNames()
        {
            // Distinct group names for the parent's repository. This path has no offline check of
            // its own.
            return SelectDistinctFromLog("GroupName");
        }

        /// <summary>
        /// Lists one connection's history entries without the Data column; the stored payload of an
        /// entry is fetched separately through GetHistoryData.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionHistoryEntity[] { };

            var parameters = new IDbDataParameter[] { DataSource.CreateParameter("@ConnectionID", connectionID), };

            return DataSource.GetData(
                $"SELECT HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, AttachmentHistoryID FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE ConnectionID = ?",
                parameters).ToConnectionHistoryEntities();
        }

        /// <summary>
        /// Loads the stored Data of one history entry and decrypts it with the current security
        /// provider, passing the parent source and the connection id. Offline, null or empty Data,
        /// and any exception from the query or the decryption all give null, and exceptions are
        /// logged as debug output.
        /// </summary>
        public override string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            if (OfflineManager.IsOffline)
                return null;

            // The ID parameter comes first and ConnectionID second, matching the order of the two
            // markers in the WHERE clause.
            var parameters = new IDbDataParameter[] { DataSource.CreateParameter("@ID", historyID), DataSource.CreateParameter("@ConnectionID", connectionID), };

            try
            {
                var data = DataSource.ExecuteScalar<string>($"SELECT Data FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE ID = ? AND ConnectionID = ?", parameters);
                if (string.IsNullOrEmpty(data))
                {
                    return null;
                }

                // Decryption is tied to the parent cast to IConnectionDataSource and to
                // connectionID; its result is returned unchanged.
                return SecurityProviderManager.Provider.Decrypt((IConnectionDataSource)this.Parent, connectionID, data);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, HandleException: true);
                return null;
            }
        }

        /// <summary>
        /// Lists 'D' history entries of the parent's repository. Errors are logged and give null
        /// rather than an empty array, so callers must handle both.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            if (OfflineManager.IsOffline)
                return new ConnectionHistoryEntity[] { };

            // A null RepositoryID on a row is replaced by the default id in the comparison, and a
            // blank parent RepositoryID also falls back to the default id. A row with no
            // repository therefore matches a parent with none set. This query uses named markers
            // rather than '?'.
            var parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@HistoryType", "D"),
                DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString()),
                DataSource.CreateParameter("@RepositoryID", string.IsNullOrWhiteSpace(DataSource.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : DataSource.RepositoryID ),
            };

            try
            {
                return DataSource.GetData($"SELECT HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, MetaData FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE HistoryType = @HistoryType AND ({DataSource.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) = @RepositoryID) ", parameters).ToConnectionHistoryEntities();
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, HandleException: true);
                return null;
            }
        }

        /// <summary>
        /// Builds the connection log query from whichever LogFilter fields are set, appending each
        /// condition and its parameters in step so the positional markers stay aligned with their
        /// values.
        /// </summary>
        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            var list = new List<string>();
            var data = new List<IDbDataParameter>();

            if (filter.ConnectionID.HasValue)
            {
                list.Add("ConnectionID = ?");
                data.Add(DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
            }

            if (filter.StartDate.HasValue)
            {
                list.Add("StartDateTime >= ?");
                data.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
            }

            if (filter.EndDate.HasValue)
            {
                list.Add("StartDateTime <= ?");
                data.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
            }

            if (filter.StartDateUTC.HasValue)
            {
                list.Add("StartDateTimeUTC >= ?");
                data.Add(DataSource.CreateParameter("@StartDateTimeUTC", filter.StartDateUTC.Value));
            }

            if (filter.EndDateUTC.HasValue)
            {
                list.Add("StartDateTimeUTC <= ?");
                data.Add(DataSource.CreateParameter("@EndDateTimeUTC", filter.EndDateUTC.Value));
            }

            if (!string.IsNullOrEmpty(filter.UserName))
            {
                // One value is given twice so that either user column can match, as in
                // GetAdministrationLog.
                list.Add("(UserName = ? OR LoggedUserName = ?)");
                data.Add(DataSource.CreateParameter("@UserName", filter.UserName));
                data.Add(DataSource.CreateParameter("@LoggedUserName", filter.UserName));
            }

            if (!string.IsNullOrEmpty(filter.MachineName))
            {
                list.Add("MachineName = ?");
                data.Add(DataSource.CreateParameter("@MachineName", filter.MachineName));
            }

            if (!string.IsNullOrEmpty(filter.TicketNumber))
            {
                list.Add("TicketNumber = ?");
                data.Add(DataSource.CreateParameter("@TicketNumber", filter.TicketNumber));
            }

            if (!string.IsNullOrEmpty(filter.ConnectionName))
            {
                list.Add("ConnectionName = ?");
                data.Add(DataSource.CreateParameter("@ConnectionName", filter.ConnectionName));
            }

            if (!string.IsNullOrEmpty(filter.LoggedUserName))
            {
                list.Add("LoggedUserName = ?");
                data.Add(DataSource.CreateParameter("@LoggedUserName", filter.LoggedUserName));
            }

            if (!string.IsNullOrEmpty(filter.GroupName))
            {
                // GroupName, Message, Comment, Prompt and ClosePrompt are substring matches
                // through LikeEscapeString. ConnectionID, MachineName, TicketNumber,
                // ConnectionName and LoggedUserName must match exactly.
                list.Add("GroupName LIKE ?");
                data.Add(DataSource.CreateParameter("@GroupName", LikeEscapeString(filter.GroupName)));
            }

            if (!string.IsNullOrEmpty(filter.Message))
            {
                list.Add("Message LIKE ?");
                data.Add(DataSource.CreateParameter("@Message", LikeEscapeString(filter.Message)));
            }

            if (!string.IsNullOrEmpty(filter.Comment))
            {
                list.Add("Comment LIKE ?");
                data.Add(DataSource.CreateParameter("@Comment", LikeEscapeString(filter.Comment)));
            }

            if (!string.IsNullOrEmpty(filter.Prompt))
            {
                list.Add("Prompt LIKE ?");
                data.Add(DataSource.CreateParameter("@Prompt", LikeEscapeString(filter.Prompt)));
            }

            if (!string.IsNullOrEmpty(filter.ClosePrompt))
            {
                list.Add("ClosePrompt LIKE ?");
                data.Add(DataSource.CreateParameter("@ClosePrompt", LikeEscapeString(filter.ClosePrompt)));
            }

            // Entered only for a non-empty id, yet the inner whitespace test still maps an
            // all-space id such as ' ' to the default repository. Rows with a null RepositoryID
            // compare as the default id, so they are included whenever the default repository is
            // requested.
            if (!string.IsNullOrEmpty(filter.RepositoryID))
            {
                list.Add($"{DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?");
                // The default id must come before the target id, because the ISNULL-style call's
                // marker precedes the one after '='.
                data.Add(DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));
                data.Add(DataSource.CreateParameter("@RepositoryID", ToDBGuid(string.IsNullOrWhiteSpace(filter.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : filter.RepositoryID)));
            }

            // Reachable here because every condition above is optional. A filter with no field set
            // returns nothing instead of reading the whole table.
            if (list.Count == 0)
                return new ConnectionLogEntity[0];

            var sql = $"SELECT * FROM {DataSource.SQLTablePrefix}ConnectionLog WHERE {DatabaseConnectionDataSource.BuildPredicates(list)} ORDER BY StartDateTime DESC";

            return DataSource.GetData(sql, data.ToArray()).ToConnectionLogEntities();
        }

        public override string[] GetMachineNames()
        {
            return SelectDistinctFromLog("MachineName");
        }

        /// <summary>
        /// Finds the still-open sessions of one connection. A row counts as open when it has the
        /// OpenSession type, allows closing (SupportClose = 1), has neither EndDateTime nor
        /// ManualEndDateTime, started after the cutoff, and belongs to the parent's repository,
        /// with a null repository counting as the default. Offline returns null, not an empty
        /// array.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            if (OfflineManager.IsOffline)
                return null;

            // A blank parent repository falls back to the default id before ToDBGuid converts it.
            var repoID = DataSource.CreateParameter("@RepositoryID", ToDBGuid(string.IsNullOrWhiteSpace(DataSource.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : DataSource.RepositoryID));
            // The cutoff is local now minus seven days, passed through DateUtils.GetStartOfDay,
            // and StartDateTime must be strictly after it. The parameters follow the marker order:
            // message type, connection, cutoff, then the default and target repository ids.
            var parameters = new IDbDataParameter[]
            {
                            DataSource.CreateParameter("@MessageType", (int) ConnectionLogMessage.OpenSession),
                            DataSource.CreateParameter("@ConnectionID", connectionID),
                            DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7))),
                            DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString()),
                            repoID
            };

            var sql = $@"SELECT * FROM {DataSource.SQLTablePrefix}ConnectionLog
WHERE SupportClose = 1
  AND MessageType = ?
  AND ConnectionID = ?
  AND EndDateTime IS NULL
  AND ManualEndDateTime IS NULL
  AND StartDateTime > ?
  AND {DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?
ORDER BY StartDateTime DESC";

            return DataSource.GetData(sql, parameters).ToConnectionLogEntities();
        }

        /// <summary>
        /// Applies the same open-session test as GetOpenedConnectionInfo to every connection of the
        /// parent's repository. The parameter order is message type, cutoff, default id, target id,
        /// because this WHERE clause lists MessageType before StartDateTime.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnections()
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            var repoID = DataSource.CreateParameter("@RepositoryID", ToDBGuid(string.IsNullOrWhiteSpace(DataSource.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : DataSource.RepositoryID));
            var parameters = new IDbDataParameter[]
            {
                            DataSource.CreateParameter("@MessageType", (int) ConnectionLogMessage.OpenSession),
                            DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7))),
                            DataSource.CreateParameter("@DefaultRepositoryID", ToDBGuid(ConnectionDefinitionManager.DefaultRepositoryID.ToString())),
                            repoID
            };

            var sql = $@"SELECT *
FROM {DataSource.SQLTablePrefix}ConnectionLog
WHERE SupportClose = 1
  AND EndDateTime IS NULL
  AND ManualEndDateTime IS NULL
  AND MessageType = ?
  AND StartDateTime > ?
  AND {DataSource.SQLIsNullSyntax}(RepositoryID, ?) = ?
ORDER BY StartDateTime DESC";

            return DataSource.GetData(sql, parameters).ToConnectionLogEntities();
        }

        /// <summary>
        /// Open sessions across all repositories: the same filter with no RepositoryID condition,
        /// so only the message type and cutoff are bound.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            var parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@MessageType", (int) ConnectionLogMessage.OpenSession),
                DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7))),
            };

            var sql = $@"SELECT *
FROM {DataSource.SQLTablePrefix}ConnectionLog
WHERE SupportClose = 1
  AND EndDateTime IS NULL
  AND ManualEndDateTime IS NULL
  AND MessageType = ?
  AND StartDateTime > ?
ORDER BY StartDateTime DESC";

            return DataSource.GetData(sql, parameters).ToConnectionLogEntities();
        }

        /// <summary>
        /// Merges recording parts into episodes. SessionRecording rows are grouped by log entry,
        /// connection and recording type, keeping the earliest CreationDate and the summed
        /// Duration. For example, three parts of one session with durations 10, 20 and 30 become
        /// one episode with Duration 60. The date bounds filter each part's CreationDate before
        /// grouping.
        /// </summary>
        public override SessionRecordingEpisodeEntity[] GetRecordingEpisodes(SessionRecordingFilter filter)
        {
            if (OfflineManager.IsOffline)
                return new SessionRecordingEpisodeEntity[0];

            var list = new List<string>();
            var data = new List<IDbDataParameter>();

            if (filter.ConnectionID.HasValue)
            {
                list.Add("ConnectionID = ?");
                data.Add(DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
            }

            if (filter.StartDate.HasValue)
            {
                list.Add("CreationDate >= ?");
                data.Add(DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
            }

            if (filter.EndDate.HasValue)
            {
                list.Add("CreationDate <= ?");
                data.Add(DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
            }

            // With no filter field set the result is empty rather than every recording.
            if (list.Count == 0)
                return new SessionRecordingEpisodeEntity[0];

            var sql = $@"
SELECT 
    ConnectionID
   ,ConnectionLogID
   ,RecordingType
   ,MIN(CreationDate) AS CreationDate
   ,SUM(Duration) AS Duration
FROM {DataSource.SQLTablePrefix}SessionRecording WHERE {DatabaseConnectionDataSource.BuildPredicates(list)} GROUP BY ConnectionLogID, ConnectionID, RecordingType ORDER BY CreationDate";

            return ToSessionRecordingEpisodeEntity(DataSource.GetData(sql, data.ToArray()));
        }

        /// <summary>
        /// Reads the LogMessage table. Unlike the ConnectionLog readers, this method uses named
        /// markers with explicit DbTypes and sizes (256 for the user name, 1000 for the text). A
        /// null filter returns an empty array, and there is no offline check.
        /// </summary>
        public override LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            if (filter == null)
                return new LogMessageEntity[0];

            var list = new List<string>();
            var data = new List<IDbDataParameter>();

            if (filter.Category.HasValue)
            {
                list.Add("(Category = @Category)");
                IDbDataParameter parameterInt32 = DataSource.CreateParameter("@Category", DbType.Int32, filter.Category.Value);
                data.Add(parameterInt32);
            }

            if (filter.MessageType.HasValue)
            {
                list.Add("(MessageType = @MessageType)");
                IDbDataParameter parameterInt32 = DataSource.CreateParameter("@MessageType", DbType.Int32, filter.MessageType.Value);
                data.Add(parameterInt32);
            }

            if (!string.IsNullOrEmpty(filter.UserName))
            {
                list.Add("(UserName LIKE @UserName)");
                IDbDataParameter parameterString = DataSource.CreateParameter("@UserName", DbType.String, LikeEscapeString(filter.UserName), 256);
                data.Add(parameterString);
            }

            if (!string.IsNullOrEmpty(filter.Text))
            {
                // A single @text parameter serves both LIKE tests, so the text may match either
                // Message or Title.
                list.Add("(Message LIKE @text OR Title LIKE @text)");
                IDbDataParameter parameterString = DataSource.CreateParameter("@text", DbType.String, LikeEscapeString(filter.Text), 1000);
                data.Add(parameterString);
            }

            // With both dates the range is BETWEEN from and the last millisecond of the to-day:
            // AddDays(1).AddMilliseconds(-1) turns a to-date at midnight into 23:59:59.999 of that
            // same day, so the whole day is included. From alone gives >= from, and to alone gives
            // <= that same end-of-day value.
            if (filter.FromDate != null)
            {
                if (filter.ToDate != null)
                {
                    list.Add("(CreationDate BETWEEN @fromDate AND @toDate)");
                    IDbDataParameter parameterDateTime = DataSource.CreateParameter("@fromDate", DbType.DateTime, filter.FromDate.Value);
                    data.Add(parameterDateTime);
                    parameterDateTime = DataSource.CreateParameter("@toDate", DbType.DateTime, filter.ToDate.Value.AddDays(1).AddMilliseconds(-1));
                    data.Add(parameterDateTime);
                }
                else
                {
                    list.Add("(CreationDate >= @fromDate)");
                    IDbDataParameter parameterDateTime = DataSource.CreateParameter("@fromDate", DbType.DateTime, filter.FromDate.Value);
                    data.Add(parameterDateTime);
                }
            }
            else if (filter.ToDate != null)
            {
                list.Add("(CreationDate <= @toDate)");
                IDbDataParameter parameterDateTime = DataSource.CreateParameter("@toDate", DbType.DateTime, filter.ToDate.Value.AddDays(1).AddMilliseconds(-1));
                data.Add(parameterDateTime);
            }

            // Subclasses can extend the conditions here; the base version adds the repository
            // filter.
            AddCustomWhereFilters(filter, list, data);

            var sqlBase = "SELECT * FROM {0}LogMessage";

            // Aggregate throws on an empty sequence, so the AND-joined WHERE clause is built only
            // when at least one condition exists. Otherwise every LogMessage row is returned.
            if (list.Count > 0)
            {
                sqlBase = sqlBase + $" WHERE {list.Aggregate((current, next) => current + " AND " + next)}";
            }

            // The table prefix is filled in last, through string.Format on {0}, after the
            // conditions have been appended.
            return ToLogMessageEntities(DataSource.GetData(string.Format(sqlBase, DataSource.SQLTablePrefix), data.ToArray()));
        }

        public override string[] GetUserNames()
        {
            return SelectDistinctFromLog("UserName");
        }

        /// <summary>
        /// Completes the row written when a session was opened; the row is located by
        /// info.ResultID, the same value InsertLog(LogConnectionOpenedInfo) uses as its ID. For
        /// every close mode other than AutomaticClosed, ManualEndDateTime gets info.StartDateTime
        /// and ManualClosedBy the current Windows user name, while an automatic close leaves both
        /// empty. Once an end time is stored, the row no longer passes the open-session queries.
        /// </summary>
        public override void LogConnectionClosed(LogConnectionClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            object manualEndDateTime = DBNull.Value;
            string manuallyClosedBy = null;

            if (info.CloseMode != LogConnectionClosedMode.AutomaticClosed)
            {
                manualEndDateTime = info.StartDateTime;
                manuallyClosedBy = SecurityManager.CurrentWindowsUserName;
            }

            // The values follow the SET list in order, with the ID for the WHERE clause last.
            var parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                DataSource.CreateParameter("@ManualEndDateTime", manualEndDateTime),
                DataSource.CreateParameter("@ManualClosedBy", ToDBString(manuallyClosedBy, 256)),
                DataSource.CreateParameter("@CloseMode", info.CloseMode),
                DataSource.CreateParameter("@ClosePrompt", info.ClosePrompt),
                DataSource.CreateParameter("@ActiveTime", info.ActiveTime),
                DataSource.CreateParameter("@TicketNumber", info.TicketNumber),
                DataSource.CreateParameter("@HasRecording", info.HasSessionRecording),
                DataSource.CreateParameter("@ID", info.ResultID),
            };

            try
            {
                DataSource.ExecuteNonQuery(
                    $@"UPDATE {DataSource.SQLTablePrefix}ConnectionLog
SET 
  EndDateTime = ?, 
  EndDateTimeUTC = ?, 
  ManualEndDateTime = ?, 
  ManualClosedBy = ?, 
  CloseMode = ?,
  ClosePrompt = ?,
  ActiveTime = ?,
  TicketNumber = ?,
  HasRecording = ?
WHERE ID = ?", parameters);
            }
            catch (Exception ex)
            {
                // Silent logging happens only when HandleException is set, but the exception
                // reaches the caller in both cases.
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// Inserts one SessionRecording part from the attributes carried by info, stamped with the
        /// current UTC time as CreationDate. HashValue is stored as the bytes decoded from Base64,
        /// so a missing or malformed hash throws inside the try. The method then logs the error and
        /// returns false, as it does for any insert failure.
        /// </summary>
        public override bool SaveRecording(SessionRecordingInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return false;

            var ds = this.Parent as DatabaseConnectionDataSource;
            if (ds == null)
                return false;

            try
            {
                var parameters = new IDbDataParameter[]
                {
                    ds.CreateParameter("@ConnectionLogID", info.GetAttribute("ConnectionLogID")),
                    ds.CreateParameter("@RecordingType", info.GetAttribute("RecordingType")),
                    ds.CreateParameter("@FileSize", info.GetAttribute("FileSize")),
                    ds.CreateParameter("@ConnectionID", info.GetAttribute("ConnectionID")),
                    ds.CreateParameter("@ItemIndex", info.GetAttribute("ItemIndex")),
                    ds.CreateParameter("@Folder", info.GetAttribute("Folder")),
                    ds.CreateParameter("@StartTime", info.GetAttribute("StartTime")),
                    ds.CreateParameter("@Duration", info.GetAttribute("Duration")),
                    ds.CreateParameter("@HashValue", System.Convert.FromBase64String(info.GetAttribute("HashValue"))),
                    ds.CreateParameter("@Flags", info.GetAttribute("Flags")),
                    ds.CreateParameter("@StorageType", info.GetAttribute("StorageType")),
                    ds.CreateParameter("@CreationDate", DateTime.UtcNow),
                };

                // Execution goes through ds, the checked cast, while the table prefix is read from
                // DataSource; both resolve to the same parent object.
                ds.ExecuteNonQuery($"INSERT INTO {DataSource.SQLTablePrefix}SessionRecording (ConnectionLogID, RecordingType, FileSize, ConnectionID, ItemIndex, Folder, StartTime, Duration, HashValue, Flags, StorageType, CreationDate) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", parameters);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return false;
        }

        /// <summary>
        /// Rewrites the user-editable fields of an existing ConnectionLog row by ID: Status (cut to
        /// 50 by ToDBString), Comment, Prompt, ClosePrompt and TicketNumber. Failures are logged
        /// and swallowed, so the caller cannot tell whether the row changed.
        /// </summary>
        public override void UpdateLog(ConnectionLogEntity connectionLog)
        {
            if (OfflineManager.IsOffline || connectionLog == null)
                return;

            var parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@Status", ToDBString(connectionLog.Status, 50)),
                DataSource.CreateParameter("@Comment", connectionLog.Comment),
                DataSource.CreateParameter("@Prompt", connectionLog.Prompt),
                DataSource.CreateParameter("@ClosePrompt", connectionLog.ClosePrompt),
                DataSource.CreateParameter("@TicketNumber", connectionLog.TicketNumber),
                DataSource.CreateParameter("@ID", connectionLog.ID),
            };

            try
            {
                DataSource.ExecuteNonQuery(
                    $@"UPDATE {DataSource.SQLTablePrefix}ConnectionLog
SET 
  Status = ?, 
  Comment = ?, 
  Prompt = ?, 
  ClosePrompt = ?,
  TicketNumber = ?
WHERE ID = ?", parameters);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Converts each DataRow into a LogMessageEntity through FromDataRow, keeping row order. A
        /// null table gives an empty array.
        /// </summary>
        protected static LogMessageEntity[] ToLogMessageEntities(DataTable dataTable)
        {
            if (dataTable == null)
                return new LogMessageEntity[0];

            var list = new List<LogMessageEntity>();
            foreach (DataRow row in dataTable.Rows)
            {
                var entityTab = new LogMessageEntity();
                entityTab.FromDataRow(row);
                list.Add(entityTab);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Same row-by-row conversion for recording episodes, with the aggregated CreationDate and
        /// Duration columns from GetRecordingEpisodes. A null table gives an empty array.
        /// </summary>
        protected static SessionRecordingEpisodeEntity[] ToSessionRecordingEpisodeEntity(DataTable dataTable)
        {
            if (dataTable == null)
                return new SessionRecordingEpisodeEntity[0];

            var list = new List<SessionRecordingEpisodeEntity>();
            foreach (DataRow row in dataTable.Rows)
            {
                var entityTab = new SessionRecordingEpisodeEntity();
                entityTab.FromDataRow(row);
                list.Add(entityTab);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Adds the server-log repository condition when filter.RepositoryID is non-empty, using
        /// named markers to match GetServerLogs. A whitespace-only id maps to the default
        /// repository, and rows without a repository compare as the default.
        /// </summary>
        protected virtual void AddCustomWhereFilters(LogServerFilter filter, List<string> conditions, List<IDbDataParameter> dbDataParameters)
        {
            if (!string.IsNullOrEmpty(filter.RepositoryID))
            {
                conditions.Add($"{DataSource.SQLIsNullSyntax}(RepositoryID, @DefaultRepositoryID) = @RepositoryID");
                dbDataParameters.Add(DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));
                object oRepositoryID = ToDBGuid(string.IsNullOrWhiteSpace(filter.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : filter.RepositoryID);
                dbDataParameters.Add(DataSource.CreateParameter("@RepositoryID", oRepositoryID));
            }
        }

        /// <summary>
        /// Appends a LogMessage row for the current Windows user and machine, with Title cut to 100
        /// and the names to 256 by ToDBString. A null Message skips the write. Unlike the
        /// ConnectionLog inserts, failures are always logged silently and never rethrown.
        /// </summary>
        protected override void InsertLog(LogServerInfo info)
        {
            if (OfflineManager.IsOffline || info.Message == null)
                return;

            try
            {
                // UserID is null when UserInfoID formats to an empty string and its ToDBString
                // form otherwise. CreationDate is the current UTC time, not a time taken from
                // info.
                var parameters = new IDbDataParameter[]
                {
                    DataSource.CreateParameter("@Message", info.Message),
                    DataSource.CreateParameter("@UserName", ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                    DataSource.CreateParameter("@Title", ToDBString(info.Title, 100)),
                    DataSource.CreateParameter("@Category", info.MessageCategory),
                    DataSource.CreateParameter("@MessageType", info.MessageType),
                    DataSource.CreateParameter("@ServerName", ToDBString(Environment.MachineName, 256)),
                    DataSource.CreateParameter("@UserID", string.IsNullOrEmpty(SecurityManager.UserInfoID.ToString()) ? null : ToDBString(SecurityManager.UserInfoID)),
                    DataSource.CreateParameter("@ContextID", info.ContextID),
                    DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                };

                DataSource.ExecuteNonQuery($"INSERT INTO {DataSource.SQLTablePrefix}LogMessage (Message, UserName, Title, Category, MessageType, ServerName, UserID, ContextID, CreationDate) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", parameters);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Writes a ConnectionLog row of type MacroExecutionTool for info.Connection, with a new
        /// random ID, start times from info, no end times and SupportClose false, so it never
        /// appears among open sessions. The parameters follow the SQL_INSERT column order exactly,
        /// so adding or moving a column means changing every parameter array built for SQL_INSERT.
        /// </summary>
        protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            var connection = info.Connection;

            // The security group, connection name and group come from inherited helpers applied to
            // the connection, and they are stored alongside its ID so that log rows keep them.
            var securityGroup = GetSecurityGroup(connection);

            var parameters = new IDbDataParameter[]
            {
                                DataSource.CreateParameter("@ID",Guid.NewGuid()),
                                DataSource.CreateParameter("@Username",ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                                DataSource.CreateParameter("@MachineName",ToDBString(Environment.MachineName, 256)),
                                DataSource.CreateParameter("@Message",ToDBString(info.Message, 0)),
                                DataSource.CreateParameter("@MessageType",ConnectionLogMessage.MacroExecutionTool),
                                DataSource.CreateParameter("@ConnectionName",ToDBString(GetConnectionName(connection), 512)),
                                DataSource.CreateParameter("@ConnectionTypeName",ToDBString(connection.ConnectionTypeName, 512)),
                                DataSource.CreateParameter("@ConnectionID",connection.ID),
                                DataSource.CreateParameter("@StartDateTime",info.StartDateTime),
                                DataSource.CreateParameter("@EndDateTime",DBNull.Value),
                                DataSource.CreateParameter("@StartDateTimeUTC",info.StartDateTimeUtc),
                                DataSource.CreateParameter("@EndDateTimeUTC",DBNull.Value),
                                DataSource.CreateParameter("@GroupName",ToDBString(GetConnectionGroup(connection))),
                                DataSource.CreateParameter("@Comment",ToDBString(info.Comment, 0)),
                                DataSource.CreateParameter("@LoggedUserName",ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                                DataSource.CreateParameter("@ConnectionUserName",ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
                                DataSource.CreateParameter("@Prompt",DBNull.Value),
                                DataSource.CreateParameter("@SecurityGroup",securityGroup),
                                DataSource.CreateParameter("@Cost",DBNull.Value),
                                DataSource.CreateParameter("@Data",DBNull.Value),
                                DataSource.CreateParameter("@UserInfoID",ToDBString(SecurityManager.UserInfoID)),
                                DataSource.CreateParameter("@SupportClose",false),
                                DataSource.CreateParameter("@CloseMode",DBNull.Value),
                                DataSource.CreateParameter("@OpenMode",DBNull.Value),
                                DataSource.CreateParameter("@HostName",ToDBString(connection.HostExpanded, 256)),
                                DataSource.CreateParameter("@Application",ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                DataSource.CreateParameter("@Version",ToDBString(ApplicationManager.Version, 100)),
                                DataSource.CreateParameter("@IsEmbedded",DBNull.Value),
                                DataSource.CreateParameter("@RepositoryID",ToDBGuid(info.RepositoryID)),
                                DataSource.CreateParameter("@TicketNumber",DBNull.Value),
                                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                                DataSource.CreateParameter("@IsPrivate",connection.IsPrivate)
            };

            try
            {
                DataSource.ExecuteNonQuery(string.Format(SQL_INSERT, DataSource.SQLTablePrefix), parameters);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);
                // throw; rethrows the same exception with its original stack trace after the
                // optional silent logging.
                throw;
            }
        }

        /// <summary>
        /// Writes a ConnectionLog row with no connection. ConnectionID and the other connection
        /// columns are DBNull, which is what GetAdministrationLog selects on and what
        /// GetDeleteLogSql uses to tell administration rows apart. IsPrivate is always false, and
        /// the message type comes from info.LogMessage.
        /// </summary>
        protected override void InsertLog(LogAdministrationAuditInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            // A non-empty Name is appended in brackets. For example, Message 'Deleted' with Name
            // 'Folder A' is stored as 'Deleted [Folder A]', while a null or empty Name adds
            // nothing.
            var name = !string.IsNullOrEmpty(info.Name) ? " [" + info.Name + "]" : string.Empty;

            var parameters = new IDbDataParameter[]
            {
                                DataSource.CreateParameter("@ID",Guid.NewGuid()),
                                DataSource.CreateParameter("@Username",ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                                DataSource.CreateParameter("@MachineName",ToDBString(Environment.MachineName, 256)),
                                DataSource.CreateParameter("@Message",ToDBString(info.Message + name, 0)),
                                DataSource.CreateParameter("@MessageType",info.LogMessage),
                                DataSource.CreateParameter("@ConnectionName",DBNull.Value),
                                DataSource.CreateParameter("@ConnectionTypeName",DBNull.Value),
                                DataSource.CreateParameter("@ConnectionID",DBNull.Value),
                                DataSource.CreateParameter("@StartDateTime",info.StartDateTime),
                                DataSource.CreateParameter("@EndDateTime",DBNull.Value),
                                DataSource.CreateParameter("@StartDateTimeUTC",info.StartDateTimeUtc),
                                DataSource.CreateParameter("@EndDateTimeUTC",DBNull.Value),
                                DataSource.CreateParameter("@GroupName",DBNull.Value),
                                DataSource.CreateParameter("@Comment",ToDBString(info.Comment, 0)),
                                DataSource.CreateParameter("@LoggedUserName",ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                                DataSource.CreateParameter("@ConnectionUserName",DBNull.Value),
                                DataSource.CreateParameter("@Prompt",DBNull.Value),
                                DataSource.CreateParameter("@SecurityGroup",DBNull.Value),
                                DataSource.CreateParameter("@Cost",DBNull.Value),
                                DataSource.CreateParameter("@Data",DBNull.Value),
                                DataSource.CreateParameter("@UserInfoID",ToDBString(SecurityManager.UserInfoID)),
                                DataSource.CreateParameter("@SupportClose",false),
                                DataSource.CreateParameter("@CloseMode",DBNull.Value),
                                DataSource.CreateParameter("@OpenMode",DBNull.Value),
                                DataSource.CreateParameter("@HostName",DBNull.Value),
                                DataSource.CreateParameter("@Application",ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                DataSource.CreateParameter("@Version",ToDBString(ApplicationManager.Version, 100)),
                                DataSource.CreateParameter("@IsEmbedded",DBNull.Value),
                                DataSource.CreateParameter("@RepositoryID",ToDBGuid(info.RepositoryID)),
                                DataSource.CreateParameter("@TicketNumber",DBNull.Value),
                                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                                DataSource.CreateParameter("@IsPrivate",false)
            };

            try
            {
                DataSource.ExecuteNonQuery(string.Format(SQL_INSERT, DataSource.SQLTablePrefix), parameters);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);
                throw;
            }
        }

        /// <summary>
        /// Generic connection event whose message type the caller chooses. Unlike the VPN-opened
        /// and macro variants, it stores the end times, Prompt and TicketNumber carried by info;
        /// SupportClose still stays false.
        /// </summary>
        protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            var connection = info.Connection;

            var securityGroup = GetSecurityGroup(connection);

            var parameters = new IDbDataParameter[]
            {
                                DataSource.CreateParameter("@ID",Guid.NewGuid()),
                                DataSource.CreateParameter("@Username",ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                                DataSource.CreateParameter("@MachineName",ToDBString(Environment.MachineName, 256)),
                                DataSource.CreateParameter("@Message",ToDBString(info.Message, 0)),
                                DataSource.CreateParameter("@MessageType",connectionLogMessage),
                                DataSource.CreateParameter("@ConnectionName",ToDBString(GetConnectionName(connection), 512)),
                                DataSource.CreateParameter("@ConnectionTypeName",ToDBString(connection.ConnectionTypeName, 512)),
                                DataSource.CreateParameter("@ConnectionID",connection.ID),
                                DataSource.CreateParameter("@StartDateTime",info.StartDateTime),
                                DataSource.CreateParameter("@EndDateTime",info.EndDateTime),
                                DataSource.CreateParameter("@StartDateTimeUTC",info.StartDateTimeUtc),
                                DataSource.CreateParameter("@EndDateTimeUTC",info.EndDateTimeUtc),
                                DataSource.CreateParameter("@GroupName",ToDBString(GetConnectionGroup(connection))),
                                DataSource.CreateParameter("@Comment",ToDBString(info.Comment, 0)),
                                DataSource.CreateParameter("@LoggedUserName",ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                                DataSource.CreateParameter("@ConnectionUserName",ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
                                DataSource.CreateParameter("@Prompt", info.Prompt),
                                DataSource.CreateParameter("@SecurityGroup",securityGroup),
                                DataSource.CreateParameter("@Cost",DBNull.Value),
                                DataSource.CreateParameter("@Data",DBNull.Value),
                                DataSource.CreateParameter("@UserInfoID",ToDBString(SecurityManager.UserInfoID)),
                                DataSource.CreateParameter("@SupportClose",false),
                                DataSource.CreateParameter("@CloseMode",DBNull.Value),
                                DataSource.CreateParameter("@OpenMode",DBNull.Value),
                                DataSource.CreateParameter("@HostName",ToDBString(connection.HostExpanded, 256)),
                                DataSource.CreateParameter("@Application",ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                DataSource.CreateParameter("@Version",ToDBString(ApplicationManager.Version, 100)),
                                DataSource.CreateParameter("@IsEmbedded",DBNull.Value),
                                DataSource.CreateParameter("@RepositoryID",ToDBGuid(info.RepositoryID)),
                                DataSource.CreateParameter("@TicketNumber",info.TicketNumber),
                                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                                DataSource.CreateParameter("@IsPrivate",connection.IsPrivate)
            };

            try
            {
                DataSource.ExecuteNonQuery(string.Format(SQL_INSERT, DataSource.SQLTablePrefix), parameters);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);
                throw;
            }
        }

        /// <summary>
        /// VPN-closed event row of type VPNClosed, carrying both start and end times from info.
        /// Like the other events that are not session starts, it is marked as not closable.
        /// </summary>
        protected override void InsertLog(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            var connection = info.Connection;

            var securityGroup = GetSecurityGroup(connection);

            var parameters = new IDbDataParameter[]
            {
                                DataSource.CreateParameter("@ID",Guid.NewGuid()),
                                DataSource.CreateParameter("@Username",ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                                DataSource.CreateParameter("@MachineName",ToDBString(Environment.MachineName, 256)),
                                DataSource.CreateParameter("@Message",ToDBString(info.Message, 0)),
                                DataSource.CreateParameter("@MessageType",ConnectionLogMessage.VPNClosed),
                                DataSource.CreateParameter("@ConnectionName",ToDBString(GetConnectionName(connection), 512)),
                                DataSource.CreateParameter("@ConnectionTypeName",ToDBString(connection.ConnectionTypeName, 512)),
                                DataSource.CreateParameter("@ConnectionID",connection.ID),
                                DataSource.CreateParameter("@StartDateTime",info.StartDateTime),
                                DataSource.CreateParameter("@EndDateTime",info.EndDateTime),
                                DataSource.CreateParameter("@StartDateTimeUTC",info.StartDateTimeUtc),
                                DataSource.CreateParameter("@EndDateTimeUTC",info.EndDateTimeUtc),
                                DataSource.CreateParameter("@GroupName",ToDBString(GetConnectionGroup(connection))),
                                DataSource.CreateParameter("@Comment",ToDBString(info.Comment, 0)),
                                DataSource.CreateParameter("@LoggedUserName",ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                                DataSource.CreateParameter("@ConnectionUserName",ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
                                DataSource.CreateParameter("@Prompt",DBNull.Value),
                                DataSource.CreateParameter("@SecurityGroup",securityGroup),
                                DataSource.CreateParameter("@Cost",DBNull.Value),
                                DataSource.CreateParameter("@Data",DBNull.Value),
                                DataSource.CreateParameter("@UserInfoID",ToDBString(SecurityManager.UserInfoID)),
                                DataSource.CreateParameter("@SupportClose",false),
                                DataSource.CreateParameter("@CloseMode",DBNull.Value),
                                DataSource.CreateParameter("@OpenMode",DBNull.Value),
                                DataSource.CreateParameter("@HostName",ToDBString(connection.HostExpanded, 256)),
                                DataSource.CreateParameter("@Application",ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                DataSource.CreateParameter("@Version",ToDBString(ApplicationManager.Version, 100)),
                                DataSource.CreateParameter("@IsEmbedded",DBNull.Value),
                                DataSource.CreateParameter("@RepositoryID",ToDBGuid(info.RepositoryID)),
                                DataSource.CreateParameter("@TicketNumber",DBNull.Value),
                                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                                DataSource.CreateParameter("@IsPrivate",connection.IsPrivate)
            };

            try
            {
                DataSource.ExecuteNonQuery(string.Format(SQL_INSERT, DataSource.SQLTablePrefix), parameters);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);
                throw;
            }
        }

        /// <summary>
        /// VPN-opened event row of type VPNOpened with no end time. SupportClose false keeps it out
        /// of the open-session queries even though its end columns are null.
        /// </summary>
        protected override void InsertLog(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            var connection = info.Connection;

            var securityGroup = GetSecurityGroup(connection);

            var parameters = new IDbDataParameter[]
            {
                                DataSource.CreateParameter("@ID",Guid.NewGuid()),
                                DataSource.CreateParameter("@Username",ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                                DataSource.CreateParameter("@MachineName",ToDBString(Environment.MachineName, 256)),
                                DataSource.CreateParameter("@Message",ToDBString(info.Message, 0)),
                                DataSource.CreateParameter("@MessageType",ConnectionLogMessage.VPNOpened),
                                DataSource.CreateParameter("@ConnectionName",ToDBString(GetConnectionName(connection), 512)),
                                DataSource.CreateParameter("@ConnectionTypeName",ToDBString(connection.ConnectionTypeName, 512)),
                                DataSource.CreateParameter("@ConnectionID",connection.ID),
                                DataSource.CreateParameter("@StartDateTime",info.StartDateTime),
                                DataSource.CreateParameter("@EndDateTime",DBNull.Value),
                                DataSource.CreateParameter("@StartDateTimeUTC",info.StartDateTimeUtc),
                                DataSource.CreateParameter("@EndDateTimeUTC",DBNull.Value),
                                DataSource.CreateParameter("@GroupName",ToDBString(GetConnectionGroup(connection))),
                                DataSource.CreateParameter("@Comment",ToDBString(info.Comment, 0)),
                                DataSource.CreateParameter("@LoggedUserName",ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                                DataSource.CreateParameter("@ConnectionUserName",ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection), 256)),
                                DataSource.CreateParameter("@Prompt",DBNull.Value),
                                DataSource.CreateParameter("@SecurityGroup",securityGroup),
                                DataSource.CreateParameter("@Cost",DBNull.Value),
                                DataSource.CreateParameter("@Data",DBNull.Value),
                                DataSource.CreateParameter("@UserInfoID",ToDBString(SecurityManager.UserInfoID)),
                                DataSource.CreateParameter("@SupportClose",false),
                                DataSource.CreateParameter("@CloseMode",DBNull.Value),
                                DataSource.CreateParameter("@OpenMode",DBNull.Value),
                                DataSource.CreateParameter("@HostName",ToDBString(connection.HostExpanded, 256)),
                                DataSource.CreateParameter("@Application",ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                DataSource.CreateParameter("@Version",ToDBString(ApplicationManager.Version, 100)),
                                DataSource.CreateParameter("@IsEmbedded",DBNull.Value),
                                DataSource.CreateParameter("@RepositoryID",ToDBGuid(info.RepositoryID)),
                                DataSource.CreateParameter("@TicketNumber",DBNull.Value),
                                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                                DataSource.CreateParameter("@IsPrivate",connection.IsPrivate)
            };

            try
            {
                DataSource.ExecuteNonQuery(string.Format(SQL_INSERT, DataSource.SQLTablePrefix), parameters);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the row that marks a session start. Its ID is info.ResultID rather than a fresh
        /// GUID, because that is the key LogConnectionClosed updates later. SupportClose, OpenMode
        /// (as int), IsEmbedded, ConnectionUserName and the message type come from info. Both end
        /// columns start null, so a row with SupportClose true counts as open until it is closed.
        /// </summary>
        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            // A missing connection skips the write silently, since most columns are derived from
            // it.
            if (info.Connection == null)
                return;

            Connection connection = info.Connection;

            var securityGroup = GetSecurityGroup(connection);

            var parameters = new IDbDataParameter[]
            {
                                DataSource.CreateParameter("@ID",info.ResultID),
                                DataSource.CreateParameter("@Username",ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                                DataSource.CreateParameter("@MachineName",ToDBString(Environment.MachineName, 256)),
                                DataSource.CreateParameter("@Message",ToDBString(info.Message, 0)),
                                DataSource.CreateParameter("@MessageType",info.ConnectionLogMessage),
                                DataSource.CreateParameter("@ConnectionName",ToDBString(GetConnectionName(connection), 512)),
                                DataSource.CreateParameter("@ConnectionTypeName",ToDBString(connection.ConnectionTypeName, 512)),
                                DataSource.CreateParameter("@ConnectionID",connection.ID),
                                DataSource.CreateParameter("@StartDateTime",info.StartDateTime),
                                DataSource.CreateParameter("@EndDateTime",DBNull.Value),
                                DataSource.CreateParameter("@StartDateTimeUTC",info.StartDateTimeUtc),
                                DataSource.CreateParameter("@EndDateTimeUTC",DBNull.Value),
                                DataSource.CreateParameter("@GroupName",ToDBString(GetConnectionGroup(connection))),
                                DataSource.CreateParameter("@Comment",ToDBString(info.Comment, 0)),
                                DataSource.CreateParameter("@LoggedUserName",ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                                DataSource.CreateParameter("@ConnectionUserName",ToDBString(info.ConnectionUserName, 256)),
                                DataSource.CreateParameter("@Prompt", ToDBString(info.Prompt, 0)),
                                DataSource.CreateParameter("@SecurityGroup",securityGroup),
                                DataSource.CreateParameter("@Cost",DBNull.Value),
                                DataSource.CreateParameter("@Data",DBNull.Value),
                                DataSource.CreateParameter("@UserInfoID",ToDBString(SecurityManager.UserInfoID)),
                                DataSource.CreateParameter("@SupportClose",info.SupportClose),
                                DataSource.CreateParameter("@CloseMode",DBNull.Value),
                                DataSource.CreateParameter("@OpenMode",(int) info.OpenConnectionMode),
                                DataSource.CreateParameter("@HostName",ToDBString(connection.HostExpanded, 256)),
                                DataSource.CreateParameter("@Application",ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                                DataSource.CreateParameter("@Version",ToDBString(ApplicationManager.Version, 100)),
                                DataSource.CreateParameter("@IsEmbedded",info.IsEmbedded),
                                DataSource.CreateParameter("@RepositoryID",ToDBGuid(info.RepositoryID)),
                                DataSource.CreateParameter("@TicketNumber",info.TicketNumber),
                                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                                DataSource.CreateParameter("@IsPrivate",connection.IsPrivate)
            };

            try
            {
                DataSource.ExecuteNonQuery(string.Format(SQL_INSERT, DataSource.SQLTablePrefix), parameters);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);
                throw;
            }
        }

        /// <summary>
        /// Wraps a value in % wildcards for LIKE, each side only if not already present: startTag
        /// adds a trailing % and endTag a leading one. With the defaults, 'abc' becomes '%abc%' and
        /// 'abc%' also becomes '%abc%'; with startTag false, 'abc' becomes '%abc'. Null or empty
        /// input gives '%', which matches any non-null value, unless both flags are false, which
        /// gives an empty string.
        /// </summary>
        protected virtual string LikeEscapeString(string value, bool startTag = true, bool endTag = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return !startTag && !endTag ? string.Empty : "%";
            }

            if (startTag)
                if (!value.EndsWith("%")) value = value + "%";

            if (endTag)
                if (!value.StartsWith("%")) value = "%" + value;

            return value;
        }

        /// <summary>
        /// Returns the distinct values of one ConnectionLog column for the parent's repository.
        /// fieldName is placed into the SQL text as is, so callers pass column names, as
        /// GetGroupNames, GetMachineNames and GetUserNames do.
        /// </summary>
        protected string[] SelectDistinctFromLog(string fieldName, int maxItems = -1)
        {
            // A maxItems of -1 means no limit. Any other value places the parent's SQLTop fragment
            // right after DISTINCT and its SQLLimit fragment at the end, so a value such as 10
            // asks for both forms.
            var applyMaxItems = maxItems != -1;
            var sql = $"SELECT DISTINCT {(applyMaxItems ? this.DataSource.SQLTop(maxItems) : string.Empty)}{fieldName} FROM {this.DataSource.SQLTablePrefix}ConnectionLog";

            var dbDataParameters = new List<IDbDataParameter>();

            // The repository condition is appended before the limit fragment so that a trailing
            // limit stays after the WHERE clause.
            sql = AddRepositoryCondition(sql, dbDataParameters);

            if (applyMaxItems)
                sql += this.DataSource.SQLLimit(maxItems);

            return this.DataSource.GetDataStrings(sql, dbDataParameters.ToArray());
        }

        /// <summary>
        /// Shared insert text for ConnectionLog rows. {0} is the table prefix, and the markers are
        /// positional with one per listed column, so every InsertLog parameter array must give its
        /// values in exactly this column order.
        /// </summary>
        private const string SQL_INSERT = @"INSERT INTO {0}ConnectionLog (
            ID
           ,Username
           ,MachineName
           ,Message
           ,MessageType
           ,ConnectionName
           ,ConnectionTypeName
           ,ConnectionID
           ,StartDateTime
           ,EndDateTime
           ,StartDateTimeUTC
           ,EndDateTimeUTC
           ,GroupName
           ,Comment
           ,LoggedUserName
           ,ConnectionUserName
           ,Prompt
           ,SecurityGroup
           ,Cost
           ,Data
           ,UserInfoID
           ,SupportClose
           ,CloseMode
           ,OpenMode
           ,HostName
           ,Application
           ,Version
           ,IsEmbedded
           ,RepositoryID
           ,TicketNumber
           ,CreationDate
           ,IsPrivate
)
 VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

        /// <summary>
        /// Appends an exact repository test. When ToDBGuid turns the parent's RepositoryID into
        /// DBNull, the condition is RepositoryID IS NULL with no parameter; otherwise it is
        /// RepositoryID = ? plus one parameter. Unlike the ISNULL comparisons elsewhere, rows
        /// without a repository are not treated as the default here. The where flag chooses WHERE
        /// for a query without conditions or AND to extend one.
        /// </summary>
        private string AddRepositoryCondition(string sql, List<IDbDataParameter> dbDataParameters, bool @where = true)
        {
            var repoID = ToDBGuid(this.Parent.RepositoryID);
            sql += (@where ? " WHERE " : " AND ");
            sql += (repoID == DBNull.Value ? "RepositoryID IS NULL" : "RepositoryID = ?");

            if (repoID != DBNull.Value)
            {
                dbDataParameters.Add(this.DataSource.CreateParameter("@RepositoryID", repoID));
            }

            return sql;
        }

        /// <summary>
        /// Builds the row selection shared by BackupLogs and DeleteLogs, always limited to
        /// CreationDate on or before filter.Date. Three cases follow. All repositories with
        /// administration logs adds nothing more. A single repository where repositories are
        /// supported adds the repository match for connection rows, plus administration rows when
        /// asked. Any other combination adds only a ConnectionID null test.
        /// </summary>
        private string GetDeleteLogSql(DeleteConnectionLogFilter filter, DatabaseConnectionDataSource dataSource, bool backupMode, out List<IDbDataParameter> dbDataParameters)
        {
            var sql = $"{(backupMode ? "SELECT *" : "DELETE")} FROM {dataSource.SQLTablePrefix}ConnectionLog WHERE (CreationDate <= ?)";
            dbDataParameters = new List<IDbDataParameter>();
            dbDataParameters.Add(dataSource.CreateParameter("@CreationDate", filter.Date));
            // Case one: only the date applies, so rows of every repository and of both kinds
            // qualify.
            if (filter.AllRepositories && filter.IncludeAdministrationLogs)
            {
                return sql;
            }

            if (!filter.AllRepositories && dataSource.Security.IsRepositorySupported)
            {
                // {0} receives the ISNULL-style function and {1} receives either ' OR ConnectionID
                // IS NULL' or nothing. With administration logs, the clause becomes
                // ((F(RepositoryID, ?) = ? AND ConnectionID IS NOT NULL) OR ConnectionID IS NULL),
                // so administration rows of every repository are included.
                sql += " AND (({0}(RepositoryID, ?) = ? AND ConnectionID IS NOT NULL){1})";
                sql = string.Format(sql, DataSource.SQLIsNullSyntax, filter.IncludeAdministrationLogs ? " OR ConnectionID IS NULL" : string.Empty);
                dbDataParameters.Add(dataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID.ToString()));
                // The default id comes first and the target id second, matching the two markers. A
                // blank parent repository is treated as the default.
                dbDataParameters.Add(dataSource.CreateParameter("@RepositoryID", ToDBGuid(string.IsNullOrWhiteSpace(this.Parent.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : this.Parent.RepositoryID)));
                return sql;
            }

            // Case three. All repositories without administration logs keeps only connection rows.
            // A single repository without repository support keeps only administration rows when
            // IncludeAdministrationLogs is set and only connection rows otherwise.
            sql += $" AND ConnectionID {(filter.IncludeAdministrationLogs ? "IS NULL" : "IS NOT NULL")}";

            return sql;
        }

        /// <summary>
        /// Deletes ordinary history rows, those whose HistoryType is not 'D', with ModifiedDate on
        /// or before date. It then writes a fresh database-generated GUID into
        /// DatabaseInfo.ConnectionCacheID in the same transaction, so the marker changes only if
        /// the delete commits. A null date, offline mode or any error gives false; errors roll back
        /// and are logged as debug output.
        /// </summary>
        private bool InternalDeleteEntryHistory(DateTime? date = null)
        {
            if (OfflineManager.IsOffline || !date.HasValue)
                return false;

            using (var connection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(connection);

                // Both commands receive this transaction so they run as one unit on this
                // connection; DataSource.Rollback undoes them in the catch.
                var transaction = connection.BeginTransaction();
                try
                {
                    DataSource.ExecuteNonQuery($"DELETE FROM {DataSource.SQLTablePrefix}ConnectionHistory WHERE HistoryType != 'D' AND ModifiedDate <= ?", transaction, new IDbDataParameter[] { DataSource.CreateParameter("@ModifiedDate", date) });
                    DataSource.ExecuteNonQuery($"UPDATE {DataSource.SQLTablePrefix}DatabaseInfo SET ConnectionCacheID = {DataSource.SQLNewGuid}", transaction);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    DataSource.Rollback(transaction);
                    LogManager.LogDebug(e, HandleException: true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes from ConnectionHistory through a self-join: ch is the row removed and chD the
        /// row that qualifies it, joined on ConnectionID, so a condition on chD selects whole
        /// connections. Clauses are added through separator, which starts as WHERE and becomes AND
        /// after a clause. Offline or any error returns false, after a rollback and a debug log.
        /// </summary>
        private bool InternalDeleteHistory(Guid? connectionID = null, int? historyID = null, DateTime? date = null)
        {
            if (OfflineManager.IsOffline)
                return false;

            var parameters = new List<IDbDataParameter>();
            var sql = $"DELETE ch FROM {DataSource.SQLTablePrefix}ConnectionHistory ch INNER JOIN {DataSource.SQLTablePrefix}ConnectionHistory chD ON ch.ConnectionID = chD.ConnectionID";
            var separator = " WHERE ";
            using (var connection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(connection);

                var transaction = connection.BeginTransaction();
                try
                {
                    // With neither a connection nor a history id, the 'D' test on chD limits
                    // deletion to connections that have a 'D' entry, and removes all of their rows
                    // including that entry.
                    if (!connectionID.HasValue && !historyID.HasValue)
                    {
                        sql += separator;
                        sql += "chD.HistoryType = 'D'";
                        separator = " AND ";
                    }

                    if (connectionID.HasValue)
                    {
                        sql += separator;
                        sql += "chD.ConnectionID = ?";
                        separator = " AND ";
                        parameters.Add(DataSource.CreateParameter("@ConnectionID", connectionID.Value));
                    }

                    // When both ids are given, as DeleteHistory(Guid, int, Guid) does, only the
                    // row with that ID in that connection is removed.
                    if (historyID.HasValue)
                    {
                        sql += separator;
                        sql += "ch.ID = ?";
                        parameters.Add(DataSource.CreateParameter("@ID", historyID.Value));
                    }

                    // The date is tested on ch when a connection is given and on chD otherwise.
                    // For example, DeleteHistory(date) produces chD.HistoryType = 'D' AND
                    // chD.ModifiedDate <= ?, which purges connections whose 'D' entry is at least
                    // that old.
                    if (date.HasValue)
                    {
                        sql += separator;
                        sql += connectionID.HasValue ? "ch.ModifiedDate <= ?" : "chD.ModifiedDate <= ?";
                        parameters.Add(DataSource.CreateParameter("@ModifiedDate", date.Value));
                    }

                    DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), transaction, parameters.ToArray());
                    // Runs in the same transaction, so the cache marker is renewed only together
                    // with a committed delete.
                    DataSource.ExecuteNonQuery($"UPDATE {DataSource.SQLTablePrefix}DatabaseInfo SET ConnectionCacheID = {DataSource.SQLNewGuid}", transaction);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    DataSource.Rollback(transaction);
                    LogManager.LogDebug(e, HandleException: true);
                    return false;
                }
            }

            return true;
        }
    }
}
