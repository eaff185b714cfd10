using System;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The connection log and the stored versions of the entries. The Log... methods write one
    /// event each through the protected InsertLog of the data source kind; the base part keeps
    /// nothing and finds nothing. Whether logging is offered to the user is IsSupported; the
    /// caller checks it.
    /// </summary>
    public class LogSubDataSource : SubDataSource
    {
        /// <summary>
        /// Whether the log keeps the administration events (users, roles, settings).
        /// </summary>
        public virtual bool IsAdministrationLogSupported => false;

        public virtual bool IsDeleteLogSupported => false;

        public virtual bool IsGetOpenedConnectionsFromAllVaultsSupported => false;

        /// <summary>
        /// Whether recordings of the sessions can be kept with the log (SaveRecording).
        /// </summary>
        public virtual bool IsSessionRecordingSupported => false;

        /// <summary>
        /// Whether a log row keeps the ticket number the user gave when opening the entry.
        /// </summary>
        public virtual bool IsTicketNumberSupported => false;

        public virtual bool IsVersionHistoryDeleteSupported => false;

        public virtual bool IsVersionHistorySupported => false;

        /// <summary>
        /// Writes the rows that DeleteLogs would remove to a file; false when not done.
        /// </summary>
        public virtual bool BackupLogs(DeleteConnectionLogFilter filter, string backupPath)
        {
            return false;
        }

        public virtual bool DeleteEntryHistory(DateTime date)
        {
            return false;
        }

        public virtual void DeleteHistory()
        {
        }

        public virtual bool DeleteHistory(DateTime date)
        {
            return false;
        }

        public virtual void DeleteHistory(Guid connectionID)
        {
        }

        public virtual void DeleteHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
        }

        public virtual bool DeleteLogs(DeleteConnectionLogFilter filter)
        {
            return false;
        }

        public virtual ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
        {
            return new ConnectionLogEntity[0];
        }

        public virtual ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
        {
            return new ConnectionLastUsageEntity[0];
        }

        public virtual string[] GetGroupNames()
        {
            return new string[0];
        }

        public virtual ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            return new ConnectionHistoryEntity[0];
        }

        /// <summary>
        /// The entry as it was in one stored version (its XML); null when there is none.
        /// </summary>
        public virtual string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            return null;
        }

        public virtual ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            return new ConnectionHistoryEntity[0];
        }

        public virtual ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            return new ConnectionLogEntity[0];
        }

        public virtual string[] GetMachineNames()
        {
            return new string[0];
        }

        public virtual ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            return new ConnectionLogEntity[0];
        }

        public virtual ConnectionLogEntity[] GetOpenedConnections()
        {
            return new ConnectionLogEntity[0];
        }

        public virtual ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
        {
            return new ConnectionLogEntity[0];
        }

        public virtual SessionRecordingEpisodeEntity[] GetRecordingEpisodes(SessionRecordingFilter filter)
        {
            return new SessionRecordingEpisodeEntity[0];
        }

        public virtual LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            return new LogMessageEntity[0];
        }

        public virtual string[] GetUserNames()
        {
            return new string[0];
        }

        public void LogAdministrationAudit(LogAdministrationAuditInfo info)
        {
            this.InsertLog(info);
        }

        /// <summary>
        /// Writes an event of the given kind about an entry.
        /// </summary>
        public void LogConnection(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            this.InsertLog(info, connectionLogMessage);
        }

        /// <summary>
        /// Writes the end of the session whose opening was logged with info.ResultID.
        /// </summary>
        public virtual void LogConnectionClosed(LogConnectionClosedInfo info)
        {
        }

        /// <summary>
        /// Writes an entry's opening; keep info.ResultID to log its end.
        /// </summary>
        public void LogConnectionOpened(LogConnectionOpenedInfo info)
        {
            this.InsertLog(info);
        }

        public void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo info)
        {
            this.InsertLog(info);
        }

        public void LogServer(LogServerInfo info)
        {
            this.InsertLog(info);
        }

        public void LogVPNClosed(LogVPNClosedInfo info)
        {
            this.InsertLog(info);
        }

        public void LogVPNOpened(LogVPNOpenedInfo info)
        {
            this.InsertLog(info);
        }

        public virtual bool SaveRecording(SessionRecordingInfo info)
        {
            return false;
        }

        /// <summary>
        /// Rewrites the status, comment and prompts of a log row.
        /// </summary>
        public virtual void UpdateLog(ConnectionLogEntity connectionLog)
        {
        }

        /// <summary>
        /// The folder that a log row names: a folder entry's own path, or else the folder holding
        /// the entry.
        /// </summary>
        protected string GetConnectionGroup(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.GroupNameFormatted;
        }

        protected string GetConnectionName(Connection connection)
        {
            return connection?.Name;
        }

        /// <summary>
        /// The entry's security group for the log row, or DBNull when it has none.
        /// </summary>
        protected object GetSecurityGroup(Connection connection)
        {
            if (connection == null || connection.SecurityGroup.ToGuid() == Guid.Empty)
            {
                return DBNull.Value;
            }

            return connection.SecurityGroup.ToGuid();
        }

        protected virtual void InsertLog(LogAdministrationAuditInfo info)
        {
        }

        protected virtual void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
        }

        protected virtual void InsertLog(LogConnectionOpenedInfo info)
        {
        }

        protected virtual void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
        }

        protected virtual void InsertLog(LogServerInfo info)
        {
        }

        protected virtual void InsertLog(LogVPNClosedInfo info)
        {
        }

        protected virtual void InsertLog(LogVPNOpenedInfo info)
        {
        }
    }
}
