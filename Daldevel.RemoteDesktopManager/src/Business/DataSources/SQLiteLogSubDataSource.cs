/*
 * Writes connection-log and administration-audit rows to the ConnectionLog table of a
 * SQLite-backed data source, reads them back through filters, and reads or purges the
 * ConnectionHistory table. Every database call goes through the DataSource property, which is the
 * parent data source cast to SQLiteConnectionDataSource. The insert overloads all build a
 * parameter array in the column order of SQL_INSERT and run that one statement. An
 * opened-connection row gets its ID from the opening info's ResultID, and LogConnectionClosed
 * later updates the row whose ID matches its own ResultID. Most entity readers return an empty
 * array when OfflineManager.IsOffline, and the history deletes share InternalDeleteHistory, which
 * runs each purge in its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{


    /// <summary>
    /// SQLite implementation of the database log sub-source; statements use positional ?
    /// placeholders, so each parameter array must list its values in the same order as the
    /// placeholders in its SQL.
    /// </summary>
    public class SQLiteLogSubDataSource : DatabaseLogSubDataSource
    {
        /// <summary>
        /// Shared by every InsertLog overload. The column list is fixed, so each overload's
        /// parameter array lists the values in this exact column order, from ID through IsEmbedded;
        /// adding a column means adding a value at the same position in every overload.
        /// </summary>
        private const string SQL_INSERT = @"INSERT INTO ConnectionLog (
            [ID]
           ,[Username]
           ,[MachineName]
           ,[Message]
           ,[MessageType]
           ,[ConnectionName]
           ,[ConnectionTypeName]
           ,[ConnectionID]
           ,[ConnectionUserName]
           ,[StartDateTime]
           ,[EndDateTime]
           ,[StartDateTimeUTC]
           ,[EndDateTimeUTC]
           ,[GroupName]
           ,[Comment]
           ,[LoggedUserName]
           ,[Prompt]
           ,[TicketNumber]
           ,[SecurityGroup]
           ,[Cost]
           ,[Data]
           ,[UserInfoID]
           ,[SupportClose]
           ,[CloseMode]
           ,[OpenMode]
           ,[HostName]
           ,[Application]
           ,[Version]
           ,[IsEmbedded]
)
 VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
        
        /// <summary>
        /// This flag and the two version-history flags below all depend on the same
        /// enterprise-edition check, so they are either all on or all off.
        /// </summary>
        public override bool IsSupported => RegistrationManager.IsEnterpriseEdition;

        public override bool IsVersionHistoryDeleteSupported => RegistrationManager.IsEnterpriseEdition;

        public override bool IsVersionHistorySupported => RegistrationManager.IsEnterpriseEdition;

        /// <summary>
        /// Returns null when Parent is some other type, and any member that then calls through it
        /// will throw a NullReferenceException.
        /// </summary>
        protected SQLiteConnectionDataSource DataSource
        {
            get { return this.Parent as SQLiteConnectionDataSource; }
        }

        /// <summary>
        /// Deletes the non-deleted history entries modified on or before date; returns false when
        /// offline or when the transaction fails.
        /// </summary>
        public override bool DeleteEntryHistory(DateTime date)
        {
            return this.InternalDeleteEntryHistory(date);
        }

        /// <summary>
        /// With no arguments InternalDeleteHistory takes its purge branch, which removes the rows
        /// of deleted entries ('D') and the older history of those entries.
        /// </summary>
        public override void DeleteHistory()
        {
            this.InternalDeleteHistory();

        }

        /// <summary>
        /// Removes every history row of one connection, of any HistoryType.
        /// </summary>
        public override void DeleteHistory(Guid connectionID)
        {
            this.InternalDeleteHistory(connectionID);
        }

        /// <summary>
        /// The named argument sends the value to the date parameter, leaving connectionID and
        /// historyID null so the date branch also purges history of deleted entries.
        /// </summary>
        public override bool DeleteHistory(DateTime date)
        {
            return this.InternalDeleteHistory(date: date);
        }

        /// <summary>
        /// Only connectionID and historyID go into the delete; historyUuid does not appear in the
        /// statement.
        /// </summary>
        public override void DeleteHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            this.InternalDeleteHistory(connectionID, historyID);
        }

        /// <summary>
        /// Returns each distinct group name in the log. It does no offline check and is not wrapped
        /// in try/catch, and the same holds for GetMachineNames and GetUserNames.
        /// </summary>
        public override string[] GetGroupNames()
        {
            return this.DataSource.GetDataStrings("SELECT DISTINCT [GroupName] FROM ConnectionLog");
        }

        /// <summary>
        /// Returns an empty array when offline or when the query throws, after logging the error,
        /// so callers cannot tell "no history" from a failure.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionHistoryEntity[0];

            var pars = new List<IDbDataParameter>();
            pars.Add(this.DataSource.CreateParameter("@ConnectionID", connectionID));

            try
            {
                // Selects the summary columns only, not Data, which GetHistoryData fetches one row
                // at a time.
                return LogConverterHelper.ToConnectionHistoryEntities(this.DataSource.GetData("select HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName from ConnectionHistory where ConnectionID = ?", pars.ToArray()));
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return new ConnectionHistoryEntity[0];
            }
        }

        /// <summary>
        /// Loads one stored history payload and decrypts it for the given connection, or returns
        /// null when offline, when the row is missing or empty, or when anything fails.
        /// </summary>
        public override string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            if (OfflineManager.IsOffline)
                return null;

            var pars = new List<IDbDataParameter>();
            pars.Add(this.DataSource.CreateParameter("@ID", historyID));
            pars.Add(this.DataSource.CreateParameter("@ConnectionID", connectionID));

            try
            {
                // Parameters are added ID first and ConnectionID second, which matches the order
                // of the two placeholders in this WHERE clause.
                string v = this.DataSource.ExecuteScalar<string>("select Data from ConnectionHistory where ID = ? and ConnectionID = ?", pars.ToArray());

                if (string.IsNullOrEmpty(v))
                {
                    return null;
                }
                else
                {
                    // Parent, the data source, and the connection ID are both passed to the
                    // provider, so it can decrypt with the data source and connection settings.
                    return SecurityProviderManager.Provider.Decrypt(this.Parent, connectionID, v);
                }

            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Lists the history rows of type 'D', which mark deleted entries; unlike GetHistory it
        /// also selects MetaData.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            if (OfflineManager.IsOffline)
                return new ConnectionHistoryEntity[0];

            var pars = new List<IDbDataParameter>();
            pars.Add(this.DataSource.CreateParameter("@HistoryType", "D"));

            try
            {
                // Any query error is logged and an empty array is returned, the same as when
                // offline.
                return LogConverterHelper.ToConnectionHistoryEntities(this.DataSource.GetData("select HistoryType, ID, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, CreationDate, Description, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, MetaData from ConnectionHistory where HistoryType = ?", pars.ToArray()));
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return new ConnectionHistoryEntity[0];
            }
        }

        /// <summary>
        /// Builds a WHERE clause from whichever fields of filter are set, adding one predicate and
        /// one parameter per set field in matching order. For example, only ConnectionID and
        /// StartDate set gives two fragments and two parameters in that order.
        /// </summary>
        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            var filters = new List<string>();
            var pars = new List<IDbDataParameter>();

            if (filter.ConnectionID.HasValue)
            {
                filters.Add("ConnectionID = ?");
                pars.Add(this.DataSource.CreateParameter("@ConnectionID", filter.ConnectionID.Value));
            }
            if (filter.StartDate.HasValue)
            {
                filters.Add("StartDateTime >= ?");
                pars.Add(this.DataSource.CreateParameter("@StartDateTime", filter.StartDate.Value));
            }
            // EndDate bounds StartDateTime, not EndDateTime, so a session started before EndDate
            // is included even if it ended later; the UTC pair below works the same way on
            // StartDateTimeUTC.
            if (filter.EndDate.HasValue)
            {
                filters.Add("StartDateTime <= ?");
                pars.Add(this.DataSource.CreateParameter("@EndDateTime", filter.EndDate.Value));
            }
            if (filter.StartDateUTC.HasValue)
            {
                filters.Add("StartDateTimeUTC >= ?");
                pars.Add(this.DataSource.CreateParameter("@StartDateTimeUTC", filter.StartDateUTC.Value));
            }
            if (filter.EndDateUTC.HasValue)
            {
                filters.Add("StartDateTimeUTC <= ?");
                pars.Add(this.DataSource.CreateParameter("@EndDateTimeUTC", filter.EndDateUTC.Value));
            }
            if (!string.IsNullOrEmpty(filter.UserName))
            {
                filters.Add("UserName = ?");
                pars.Add(this.DataSource.CreateParameter("@UserName", filter.UserName));
            }
            if (!string.IsNullOrEmpty(filter.MachineName))
            {
                filters.Add("MachineName = ?");
                pars.Add(this.DataSource.CreateParameter("@MachineName", filter.MachineName));
            }
            if (!string.IsNullOrEmpty(filter.ConnectionName))
            {
                filters.Add("ConnectionName = ?");
                pars.Add(this.DataSource.CreateParameter("@ConnectionName", filter.ConnectionName));
            }
            if (!string.IsNullOrEmpty(filter.LoggedUserName))
            {
                filters.Add("LoggedUserName = ?");
                pars.Add(this.DataSource.CreateParameter("@LoggedUserName", filter.LoggedUserName));
            }

            // The text fields from here on use LIKE, and each value passes through
            // LikeEscapeString with both flags set before it is bound; the fields above match
            // exactly with =.
            if (!string.IsNullOrEmpty(filter.GroupName))
            {
                filters.Add("GroupName like ?");
                pars.Add(this.DataSource.CreateParameter("@GroupName", LikeEscapeString(filter.GroupName, true, true)));
            }

            if (!string.IsNullOrEmpty(filter.Message))
            {
                filters.Add("Message like ?");
                pars.Add(this.DataSource.CreateParameter("@Message", LikeEscapeString(filter.Message, true, true)));
            }
            if (!string.IsNullOrEmpty(filter.Comment))
            {
                filters.Add("Comment like ?");
                pars.Add(this.DataSource.CreateParameter("@Comment", LikeEscapeString(filter.Comment, true, true)));
            }

            if (!string.IsNullOrEmpty(filter.Prompt))
            {
                filters.Add("Prompt like ?");
                pars.Add(this.DataSource.CreateParameter("@Prompt", LikeEscapeString(filter.Prompt, true, true)));
            }

            if (!string.IsNullOrEmpty(filter.ClosePrompt))
            {
                filters.Add("ClosePrompt like ?");
                pars.Add(this.DataSource.CreateParameter("@ClosePrompt", LikeEscapeString(filter.ClosePrompt, true, true)));
            }

            // An empty filter returns no rows rather than the whole table, so a caller must set at
            // least one field to get results.
            try
            {
                if (filters.Count == 0)
                    return new ConnectionLogEntity[0];

                // Newest sessions come first because of the descending StartDateTime order; the
                // fragments are combined by DatabaseConnectionDataSource.BuildPredicates.
                return LogConverterHelper.ToConnectionLogEntities(this.DataSource.GetData(string.Format("SELECT * From ConnectionLog WHERE {0} ORDER BY StartDateTime DESC", DatabaseConnectionDataSource.BuildPredicates(filters)), pars.ToArray()));
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return new ConnectionLogEntity[0];
            }
        }

        public override string[] GetMachineNames()
        {
            return this.DataSource.GetDataStrings("SELECT DISTINCT [MachineName] FROM ConnectionLog");
        }

        /// <summary>
        /// Finds sessions of one connection still shown as open: Open messages written with
        /// SupportClose true, with neither EndDateTime nor ManualEndDateTime set, started after the
        /// start of the day seven days ago.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            // The three values follow the placeholder order in the query below: MessageType, then
            // ConnectionID, then the start-date cutoff.
            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@MessageType", ConnectionLogMessage.Open),
                this.DataSource.CreateParameter("@ConnectionID", connectionID),
                this.DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7)))
            };

            try
            {
                // SupportClose is stored as true only by the opened-connection InsertLog in this
                // class, so rows from the other overloads, which store false, never match here.
                return LogConverterHelper.ToConnectionLogEntities(this.DataSource.GetData("SELECT * From ConnectionLog WHERE SupportClose = 1 AND MessageType = ? AND ConnectionID = ? AND EndDateTime is null AND ManualEndDateTime is null AND StartDateTime > ? ORDER BY StartDateTime DESC", pars));
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return new ConnectionLogEntity[0];
            }
        }

        /// <summary>
        /// Same query as GetOpenedConnectionInfo without the ConnectionID condition, covering all
        /// connections.
        /// </summary>
        public override ConnectionLogEntity[] GetOpenedConnections()
        {
            if (OfflineManager.IsOffline)
                return new ConnectionLogEntity[0];

            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@MessageType", ConnectionLogMessage.Open),
                this.DataSource.CreateParameter("@StartDateTime", DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7)))
            };

            try
            {
                return LogConverterHelper.ToConnectionLogEntities(this.DataSource.GetData("SELECT * From ConnectionLog WHERE SupportClose = 1 AND MessageType = ? AND EndDateTime is null AND ManualEndDateTime is null AND StartDateTime > ? ORDER BY StartDateTime DESC", pars));
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                // On failure this method returns null, while the offline case above returns an
                // empty array, so callers must handle both.
                return null;
            }
        }


        /// <summary>
        /// Queries the LogMessage table. Unlike the other readers it uses named parameters in its
        /// SQL, has no offline check or try/catch, and returns an empty array only for a null
        /// filter.
        /// </summary>
        public override LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            if (filter == null)
                return new LogMessageEntity[0];

            var filters = new List<string>();
            var pars = new List<IDbDataParameter>();


            // Each set field appends one parenthesized fragment and one typed parameter whose name
            // matches the fragment's @ name.
            if (filter.Category.HasValue)
            {
                filters.Add("(category = @category)");
                var par = DataSource.CreateParameter("@category", SqlDbType.Int);
                par.Value = filter.Category.Value;
                pars.Add(par);
            }
            if (filter.MessageType.HasValue)
            {
                filters.Add("(messageType = @messageType)");
                var par = DataSource.CreateParameter("@messageType", SqlDbType.Int);
                par.Value = filter.MessageType.Value;
                pars.Add(par);
            }

            // A user name with no % is wrapped on both sides for a contains match: "adm" becomes
            // "%adm%". One that already contains % anywhere, such as "adm%", is passed unchanged
            // so the caller's own pattern applies.
            if (!string.IsNullOrEmpty(filter.UserName))
            {
                filters.Add("(UserName like @UserName)");
                var par = DataSource.CreateParameter("@UserName", SqlDbType.NVarChar);
                string s = filter.UserName;
                if (s.Contains("%") == false)
                {
                    if (s.StartsWith("%") == false)
                        s = "%" + s;
                    if (s.EndsWith("%") == false)
                        s = s + "%";
                }
                par.Value = s;
                pars.Add(par);
            }

            // The same wrapping as for UserName; the single @text parameter appears twice in the
            // fragment, so Message and Title are searched for the same pattern.
            if (!string.IsNullOrEmpty(filter.Text))
            {
                filters.Add("(Message like @text or Title like @text)");
                var par = DataSource.CreateParameter("@text", SqlDbType.NVarChar);
                string s = filter.Text;
                if (s.Contains("%") == false)
                {
                    if (s.StartsWith("%") == false)
                        s = "%" + s;
                    if (s.EndsWith("%") == false)
                        s = s + "%";
                }
                par.Value = s;
                pars.Add(par);
            }

            // When both dates are set, ToDate is pushed to the last millisecond of its day, so a
            // ToDate at midnight covers up to 23:59:59.999 of that day and the range includes the
            // whole end day.
            if (filter.FromDate.HasValue && filter.ToDate.HasValue)
            {
                filters.Add("(CreationDate between @fromDate and @toDate)");
                var par = DataSource.CreateParameter("@fromDate", SqlDbType.DateTime);
                par.Value = filter.FromDate.Value;
                pars.Add(par);
                par = DataSource.CreateParameter("@toDate", SqlDbType.DateTime);
                par.Value = filter.ToDate.Value.AddDays(1).AddMilliseconds(-1);
                pars.Add(par);
            }
            else if (filter.FromDate.HasValue)
            {
                filters.Add("(CreationDate >= @fromDate)");
                var par = DataSource.CreateParameter("@fromDate", SqlDbType.DateTime);
                par.Value = filter.FromDate.Value;
                pars.Add(par);

            }
            else if (filter.ToDate.HasValue)
            {
                filters.Add("(CreationDate <= @toDate)");
                var par = DataSource.CreateParameter("@toDate", SqlDbType.DateTime);
                par.Value = filter.ToDate.Value;
                pars.Add(par);
            }

            // Without filters the whole LogMessage table is returned.
            string sql = "SELECT * From LogMessage";

            if (filters.Count > 0)
            {
                // The fragments are joined with " and "; for example, a category and a text filter
                // give "where (category = @category) and (Message like @text or Title like
                // @text)".
                sql = $"{sql} where {filters.Aggregate((current, next) => current + " and " + next)}";
            }

            return ToLogMessageEntities(this.DataSource.GetData(sql, pars.ToArray()));
        }

        /// <summary>
        /// Distinct values of the UserName column, which the insert overloads fill with the current
        /// Windows user name.
        /// </summary>
        public override string[] GetUserNames()
        {
            return this.DataSource.GetDataStrings("SELECT DISTINCT [UserName] FROM ConnectionLog");
        }

        /// <summary>
        /// Marks the ConnectionLog row written when the connection opened as closed. The row is
        /// found by converting info.ResultID to a Guid, the same conversion the opened-connection
        /// insert uses for its ID, so both must carry the same ResultID.
        /// </summary>
        public override void LogConnectionClosed(LogConnectionClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;


            // DBNull.Value makes the manual-close columns NULL for auto-detected closes.
            object manualEndTime = DBNull.Value;
            object manualClosedBy = DBNull.Value;

            // For any close mode other than AutoDetected, ManualEndDateTime is set from
            // info.StartDateTime and ManualClosedBy from the current Windows user. Either manual
            // column being non-null keeps the row out of the opened-connection queries.
            if (info.CloseMode != LogConnectionClosedMode.AutoDetected)
            {
                manualEndTime = info.StartDateTime;
                manualClosedBy = SecurityManager.CurrentWindowsUserName;
            }

            // Values follow the SET order of the UPDATE below, with the row ID last for the WHERE
            // clause; new Guid throws if ResultID is not a valid GUID string, and that happens
            // before the try block.
            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                this.DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                this.DataSource.CreateParameter("@ManualEndDateTime", manualEndTime),
                this.DataSource.CreateParameter("@ManualClosedBy", manualClosedBy),
                this.DataSource.CreateParameter("@CloseMode", info.CloseMode),
                this.DataSource.CreateParameter("@ClosePrompt", info.ClosePrompt),
                this.DataSource.CreateParameter("@ActiveTime", info.ActiveTime),
                this.DataSource.CreateParameter("@ID", new Guid(info.ResultID))
            };
            

            try
            {
                this.DataSource.ExecuteNonQuery(@"UPDATE ConnectionLog SET 
  [EndDateTime] = ?, 
  [EndDateTimeUTC] = ?, 
  [ManualEndDateTime] = ?, 
  [ManualClosedBy] = ?, 
  [CloseMode] = ?,
  [ClosePrompt] = ?,
  [ActiveTime] = ?
WHERE [ID] = ?", pars);
            }
            catch (Exception ex)
            {
                // HandleException only decides whether the error is logged silently; the exception
                // is rethrown in every case, so the caller always sees the failure. Each InsertLog
                // overload uses the same pattern.
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }

        }

        /// <summary>
        /// Updates only Status, Comment and ClosePrompt of an existing row by ID; unlike the insert
        /// and close paths, errors are logged silently and swallowed, not rethrown.
        /// </summary>
        public override void UpdateLog(ConnectionLogEntity connectionLog)
        {
            if (OfflineManager.IsOffline || connectionLog == null)
            {
                return;
            }

            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@Status", connectionLog.Status),
                this.DataSource.CreateParameter("@Comment", connectionLog.Comment),
                this.DataSource.CreateParameter("@ClosePrompt", connectionLog.ClosePrompt),
                this.DataSource.CreateParameter("@ID", connectionLog.ID)
            };

            try
            {
                // The parameter array above follows this SET order, with ID last for the WHERE
                // clause.
                this.DataSource.ExecuteNonQuery(@"UPDATE ConnectionLog SET 
  [Status] = ?, 
  [Comment] = ?, 
  [ClosePrompt] = ? 
WHERE [ID] = ?", pars);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Generic connection event: the row gets a fresh Guid ID, the message type the caller
        /// passes, and the end times from info. SupportClose is false, so the row never shows up as
        /// an open session.
        /// </summary>
        protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            // c is dereferenced for its name, type, ID and host without a null check here, unlike
            // the opened-connection overload.
            Connection c = info.Connection;
            var securityGroup = GetSecurityGroup(c);

            // Each parameter sits at the position of its column in SQL_INSERT; columns this event
            // does not carry, such as Prompt, TicketNumber, Cost and Data, are bound as
            // DBNull.Value.
            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", Guid.NewGuid()),
                this.DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                this.DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                this.DataSource.CreateParameter("@MessageType", connectionLogMessage),
                this.DataSource.CreateParameter("@ConnectionName", ToDBString(GetConnectionName(c))),
                this.DataSource.CreateParameter("@ConnectionTypeName", ToDBString(c.ConnectionTypeName)),
                this.DataSource.CreateParameter("@ConnectionID", c.ID),
                this.DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection, false))),
                this.DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                this.DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                this.DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                this.DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                this.DataSource.CreateParameter("@GroupName", ToDBString(GetConnectionGroup(c))),
                this.DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                this.DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                this.DataSource.CreateParameter("@Prompt", DBNull.Value),
                this.DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                this.DataSource.CreateParameter("@Cost", DBNull.Value),
                this.DataSource.CreateParameter("@Data", DBNull.Value),
                this.DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                this.DataSource.CreateParameter("@SupportClose", false),
                this.DataSource.CreateParameter("@CloseMode", DBNull.Value),
                this.DataSource.CreateParameter("@OpenMode", DBNull.Value),
                this.DataSource.CreateParameter("@HostName", c.HostExpanded),
                this.DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                this.DataSource.CreateParameter("@Version", ApplicationManager.Version),
                this.DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
            };

            try
            {
                this.DataSource.ExecuteNonQuery(SQL_INSERT, pars);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// Records a VPN close with message type VPNClose and the end times taken from info;
        /// otherwise it fills the same columns as the generic connection insert.
        /// </summary>
        protected override void InsertLog(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            Connection c = info.Connection;
            object securityGroup = GetSecurityGroup(c);

            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", Guid.NewGuid()),
                this.DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                this.DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                this.DataSource.CreateParameter("@MessageType", ConnectionLogMessage.VPNClose),
                this.DataSource.CreateParameter("@ConnectionName", ToDBString(GetConnectionName(c))),
                this.DataSource.CreateParameter("@ConnectionTypeName", ToDBString(c.ConnectionTypeName)),
                this.DataSource.CreateParameter("@ConnectionID", c.ID),
                this.DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection, false))),
                this.DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                this.DataSource.CreateParameter("@EndDateTime", info.EndDateTime),
                this.DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                this.DataSource.CreateParameter("@EndDateTimeUTC", info.EndDateTimeUtc),
                this.DataSource.CreateParameter("@GroupName", ToDBString(GetConnectionGroup(c))),
                this.DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                this.DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                this.DataSource.CreateParameter("@Prompt", DBNull.Value),
                this.DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                this.DataSource.CreateParameter("@Cost", DBNull.Value),
                this.DataSource.CreateParameter("@Data", DBNull.Value),
                this.DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                this.DataSource.CreateParameter("@SupportClose", false),
                this.DataSource.CreateParameter("@CloseMode", DBNull.Value),
                this.DataSource.CreateParameter("@OpenMode", DBNull.Value),
                this.DataSource.CreateParameter("@HostName", c.HostExpanded),
                this.DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                this.DataSource.CreateParameter("@Version", ApplicationManager.Version),
                this.DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
            };

            try
            {
                this.DataSource.ExecuteNonQuery(SQL_INSERT, pars);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// Records a VPN open with message type VPNOpen; both end-time columns are NULL because the
        /// VPN is still running.
        /// </summary>
        protected override void InsertLog(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            Connection c = info.Connection;
            object securityGroup = GetSecurityGroup(c);

            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", Guid.NewGuid()),
                this.DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                this.DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                this.DataSource.CreateParameter("@MessageType", ConnectionLogMessage.VPNOpen),
                this.DataSource.CreateParameter("@ConnectionName", ToDBString(GetConnectionName(c))),
                this.DataSource.CreateParameter("@ConnectionTypeName", ToDBString(c.ConnectionTypeName)),
                this.DataSource.CreateParameter("@ConnectionID", c.ID),
                this.DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection, false))),
                this.DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                this.DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                this.DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                this.DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                this.DataSource.CreateParameter("@GroupName", ToDBString(GetConnectionGroup(c))),
                this.DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                this.DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                this.DataSource.CreateParameter("@Prompt", DBNull.Value),
                this.DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                this.DataSource.CreateParameter("@Cost", DBNull.Value),
                this.DataSource.CreateParameter("@Data", DBNull.Value),
                this.DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                this.DataSource.CreateParameter("@SupportClose", false),
                this.DataSource.CreateParameter("@CloseMode", DBNull.Value),
                this.DataSource.CreateParameter("@OpenMode", DBNull.Value),
                this.DataSource.CreateParameter("@HostName", c.HostExpanded),
                this.DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                this.DataSource.CreateParameter("@Version", ApplicationManager.Version),
                this.DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
            };

            try
            {
                this.DataSource.ExecuteNonQuery(SQL_INSERT, pars);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// The only insert that can mark a row as closable. Its ID comes from info.ResultID rather
        /// than a new Guid, so LogConnectionClosed can later find the row, and it also stores
        /// Prompt, TicketNumber, OpenMode and IsEmbedded.
        /// </summary>
        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            var c = info.Connection;

            // A missing connection ends the call silently here, whereas the other connection-based
            // overloads would throw on c.
            if (c == null)
                return;

            var securityGroup = GetSecurityGroup(c);

            // ConnectionUserName comes from info and is limited to 256 by ToDBString, instead of
            // being looked up through ConnectionTypeManager. OpenMode is stored as the enum's int
            // value, and SupportClose comes from info, so only rows opened with it true appear in
            // GetOpenedConnections.
            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", new Guid(info.ResultID)),
                this.DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                this.DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                this.DataSource.CreateParameter("@MessageType", ConnectionLogMessage.Open),
                this.DataSource.CreateParameter("@ConnectionName", ToDBString(GetConnectionName(c))),
                this.DataSource.CreateParameter("@ConnectionTypeName", ToDBString(c.ConnectionTypeName)),
                this.DataSource.CreateParameter("@ConnectionID", c.ID),
                this.DataSource.CreateParameter("@ConnectionUserName", ToDBString(info.ConnectionUserName, 256)),
                this.DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                this.DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                this.DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                this.DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                this.DataSource.CreateParameter("@GroupName", ToDBString(GetConnectionGroup(c))),
                this.DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                this.DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                this.DataSource.CreateParameter("@Prompt", ToDBString(info.Prompt)),
                this.DataSource.CreateParameter("@TicketNumber", ToDBString(info.TicketNumber)),
                this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                this.DataSource.CreateParameter("@Cost", DBNull.Value),
                this.DataSource.CreateParameter("@Data", DBNull.Value),
                this.DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                this.DataSource.CreateParameter("@SupportClose",  info.SupportClose),
                this.DataSource.CreateParameter("@CloseMode", DBNull.Value),
                this.DataSource.CreateParameter("@OpenMode", (int)info.OpenConnectionMode),
                this.DataSource.CreateParameter("@HostName", c.HostExpanded),
                this.DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                this.DataSource.CreateParameter("@Version", ApplicationManager.Version),
                this.DataSource.CreateParameter("@IsEmbedded", info.IsEmbedded)
            };

            try
            {
                this.DataSource.ExecuteNonQuery(SQL_INSERT, pars);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// Audit rows have no connection, so every connection-related column is NULL and the
        /// message type comes from info.LogMessage.
        /// </summary>
        protected override void InsertLog(LogAdministrationAuditInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            // A non-empty Name is appended in brackets after the message: Message "Deleted" with
            // Name "Folder" is stored as "Deleted [Folder]"; with no Name the message is stored
            // unchanged.
            var name = string.IsNullOrEmpty(info.Name) == false ? $" [{info.Name}]" : string.Empty;

            // Unlike the other overloads, the user, machine and logged-user names are limited to
            // 256 and Application and Version to 100 by ToDBString, and Application is the
            // descriptor's ClientApplication text rather than ApplicationName.
            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", Guid.NewGuid()),
                this.DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                this.DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName, 256)),
                this.DataSource.CreateParameter("@Message", ToDBString($"{info.Message}{name}")),
                this.DataSource.CreateParameter("@MessageType", info.LogMessage),
                this.DataSource.CreateParameter("@ConnectionName", DBNull.Value),
                this.DataSource.CreateParameter("@ConnectionTypeName", DBNull.Value),
                this.DataSource.CreateParameter("@ConnectionID", DBNull.Value),
                this.DataSource.CreateParameter("@ConnectionUserName", DBNull.Value),
                this.DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                this.DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                this.DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                this.DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                this.DataSource.CreateParameter("@GroupName", DBNull.Value),
                this.DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                this.DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 256)),
                this.DataSource.CreateParameter("@Prompt", DBNull.Value),
                this.DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                this.DataSource.CreateParameter("@SecurityGroup", DBNull.Value),
                this.DataSource.CreateParameter("@Cost", DBNull.Value),
                this.DataSource.CreateParameter("@Data", DBNull.Value),
                this.DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                this.DataSource.CreateParameter("@SupportClose", false),
                this.DataSource.CreateParameter("@CloseMode", DBNull.Value),
                this.DataSource.CreateParameter("@OpenMode", DBNull.Value),
                this.DataSource.CreateParameter("@HostName", DBNull.Value),
                this.DataSource.CreateParameter("@Application", ToDBString(ApplicationManager.Descriptor.ClientApplication.ToString(), 100)),
                this.DataSource.CreateParameter("@Version", ToDBString(ApplicationManager.Version, 100)),
                this.DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
            };

            try
            {
                this.DataSource.ExecuteNonQuery(SQL_INSERT, pars);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// Records a macro, script or tool execution against a connection with message type
        /// ToolMacroScript; the end times are NULL and the row cannot be closed.
        /// </summary>
        protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            Connection c = info.Connection;
            object securityGroup = GetSecurityGroup(c);

            IDbDataParameter[] pars = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", Guid.NewGuid()),
                this.DataSource.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.DataSource.CreateParameter("@MachineName", ToDBString(Environment.MachineName)),
                this.DataSource.CreateParameter("@Message", ToDBString(info.Message)),
                this.DataSource.CreateParameter("@MessageType", ConnectionLogMessage.ToolMacroScript),
                this.DataSource.CreateParameter("@ConnectionName", ToDBString(GetConnectionName(c))),
                this.DataSource.CreateParameter("@ConnectionTypeName", ToDBString(c.ConnectionTypeName)),
                this.DataSource.CreateParameter("@ConnectionID", c.ID),
                this.DataSource.CreateParameter("@ConnectionUserName", ToDBString(ConnectionTypeManager.GetHostUserName(info.Connection, false))),
                this.DataSource.CreateParameter("@StartDateTime", info.StartDateTime),
                this.DataSource.CreateParameter("@EndDateTime", DBNull.Value),
                this.DataSource.CreateParameter("@StartDateTimeUTC", info.StartDateTimeUtc),
                this.DataSource.CreateParameter("@EndDateTimeUTC", DBNull.Value),
                this.DataSource.CreateParameter("@GroupName", ToDBString(GetConnectionGroup(c))),
                this.DataSource.CreateParameter("@Comment", ToDBString(info.Comment)),
                this.DataSource.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                this.DataSource.CreateParameter("@Prompt", DBNull.Value),
                this.DataSource.CreateParameter("@TicketNumber", DBNull.Value),
                this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                this.DataSource.CreateParameter("@Cost", DBNull.Value),
                this.DataSource.CreateParameter("@Data", DBNull.Value),
                this.DataSource.CreateParameter("@UserInfoID", ToDBString(SecurityManager.UserInfoID)),
                this.DataSource.CreateParameter("@SupportClose", false),
                this.DataSource.CreateParameter("@CloseMode", DBNull.Value),
                this.DataSource.CreateParameter("@OpenMode", DBNull.Value),
                this.DataSource.CreateParameter("@HostName", c.HostExpanded),
                this.DataSource.CreateParameter("@Application", ApplicationManager.ApplicationName),
                this.DataSource.CreateParameter("@Version", ApplicationManager.Version),
                this.DataSource.CreateParameter("@IsEmbedded", DBNull.Value)
            };

            try
            {
                this.DataSource.ExecuteNonQuery(SQL_INSERT, pars);
            }
            catch (Exception ex)
            {
                if (info.HandleException)
                    LogManager.LogSilentError(ex);

                throw;
            }
        }

        /// <summary>
        /// Deletes non-'D' history rows modified on or before date and renews the cache ID in the
        /// same transaction. It returns false when offline, when date is null, or on any failure,
        /// after rolling back.
        /// </summary>
        private bool InternalDeleteEntryHistory(DateTime? date = null)
        {
            if (OfflineManager.IsOffline || date.HasValue == false)
                return false;

            // A dedicated connection is opened so the transaction covers exactly these two
            // statements; both usings dispose the transaction and connection on every path,
            // including the early return in the catch.
            using (var con = this.DataSource.CreateDbConnection())
            {
                con.Open();
                using (var trans = con.BeginTransaction())
                {
                    try
                    {
                        // Rows of type 'D' are kept, so a deleted entry's marker survives even
                        // when its older versions are purged.
                        this.DataSource.ExecuteNonQuery("delete from ConnectionHistory where HistoryType != 'D' and ModifiedDate <= ?", trans, new IDbDataParameter[] { this.DataSource.CreateParameter("@ModifiedDate", date) }, -1);
                        // ConnectionCacheID receives a new random 16-byte value from SQLite's
                        // randomblob, inside the same transaction, so the value changes only if
                        // the deletion commits.
                        this.DataSource.ExecuteNonQuery("UPDATE DatabaseInfo SET ConnectionCacheID = randomblob(16)", trans, null, -1);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback goes through the data source helper. The error is only logged
                        // at debug level and the method reports false instead of throwing.
                        this.DataSource.Rollback(trans);
                        LogManager.LogDebug(ex, false, true);

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one DELETE on ConnectionHistory from whichever arguments are set. With none set
        /// it purges deleted entries; with date alone it purges deleted entries and their history
        /// older than date; otherwise it deletes by connection, with or without a history ID.
        /// </summary>
        private bool InternalDeleteHistory(Guid? connectionID = null, int? historyID = null, DateTime? date = null)
        {
            if (OfflineManager.IsOffline)
                return false;

            using (var con = this.DataSource.CreateDbConnection())
            {
                con.Open();
                using (var trans = con.BeginTransaction())
                {
                    try
                    {
                        var pars = new List<IDbDataParameter>();

                        // The WHERE clause is appended piece by piece; and starts as " where " and
                        // becomes " and " once a first condition is in place.
                        string sql = "delete from ConnectionHistory";

                        string and = " where ";

                        // Purge case with no arguments: the main statement becomes "delete from
                        // ConnectionHistory where HistoryType = 'D'". Before that, the history
                        // rows of every connection that has a 'D' marker are removed, while the
                        // markers still exist for the subquery to find.
                        if (connectionID.HasValue == false && historyID.HasValue == false && date.HasValue == false)
                        {
                            sql += and;
                            sql += "HistoryType = 'D'";

                            and = " and ";

                            try
                            {
                                // Errors from this pre-delete are logged silently and do not stop
                                // the main delete in the same transaction.
                                this.DataSource.ExecuteNonQuery("delete from ConnectionHistory where HistoryType != 'D' and ConnectionID in (select chD.ConnectionID from ConnectionHistory chD where chD.HistoryType = 'D')", trans);
                            }
                            catch (Exception ex)
                            {
                                LogManager.LogSilentError(ex);
                            }
                        }

                        // With only connectionID the statement becomes "... where ConnectionID =
                        // ?", which removes every row of that connection, 'D' markers included.
                        if (connectionID.HasValue)
                        {
                            sql += and;
                            sql += "ConnectionID = ?";
                            and = " and ";
                            pars.Add(this.DataSource.CreateParameter("@ConnectionID", connectionID.Value));
                        }

                        // Together with connectionID this gives "... where ConnectionID = ? and ID
                        // = ?", with parameters in that order.
                        if (historyID.HasValue)
                        {
                            sql += $"{and}ID = ?";
                            pars.Add(this.DataSource.CreateParameter("@ID", historyID.Value));
                        }

                        // The date path from DeleteHistory(DateTime), where connectionID is null,
                        // gives "... where HistoryType = 'D' and ModifiedDate <= ?": markers
                        // modified on or before date go away.
                        if (date.HasValue)
                        {
                            // As in the no-argument case, the history of deleted entries is
                            // removed first while the markers still exist, limited here to rows
                            // modified on or before the same date.
                            if (connectionID.HasValue == false)
                            {
                                sql += $"{and}HistoryType = 'D'";

                                and = " and ";

                                try
                                {
                                    this.DataSource.ExecuteNonQuery("delete from ConnectionHistory where HistoryType != 'D' and ConnectionID in (select chD.ConnectionID from ConnectionHistory chD where chD.HistoryType = 'D') and ModifiedDate <= ?", trans, new IDbDataParameter[] { this.DataSource.CreateParameter("@ModifiedDate", date.Value) }, -1);
                                }
                                catch (Exception ex)
                                {
                                    LogManager.LogSilentError(ex);
                                }
                            }

                            // The date condition is appended last, and its parameter is added
                            // after any connection or ID parameter, which keeps the placeholder
                            // order.
                            sql += $"{and}ModifiedDate <= ?";
                            pars.Add(this.DataSource.CreateParameter("@ModifiedDate", date.Value));
                        }

                        try
                        {
                            // The cache ID is renewed before the main delete, and both commit
                            // together.
                            this.DataSource.ExecuteNonQuery("UPDATE DatabaseInfo SET ConnectionCacheID = randomblob(16)", trans, null, -1);
                            this.DataSource.ExecuteNonQuery(sql, trans, pars.ToArray(), -1);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged silently and false is returned; the
                            // transaction is then disposed by its using block without Commit.
                            LogManager.LogSilentError(ex);

                            return false;
                        }
                    }
                    catch
                    {
                        // Catches failures in building the statement and adding parameters above,
                        // rolls back through the data source, and reports false without logging.
                        this.DataSource.Rollback(trans);

                        return false;
                    }
                }
            }
            // Reached only after Commit succeeded, or when the builder and both statements ran
            // without throwing.
            return true;
        }
    }
}
