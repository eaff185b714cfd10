/*
 * Maps one ConnectionLog row to an object through the static ToEntity. Start times are plain
 * DateTime values that fall back to DateTime.MinValue, while end times and IDs other than the
 * row's own stay nullable.
 */
using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// One row of a data source's connection log: an entry opened or closed, a VPN, a tool run
    /// or an administration action.
    /// </summary>
    public class ConnectionLogEntity
    {
        /// <summary>
        /// Seconds the session was active.
        /// </summary>
        public int ActiveTime { get; set; }

        public string Application { get; set; }

        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Nullable, unlike the row's own ID, since this column accepts NULL.
        /// </summary>
        public Guid? ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string ConnectionTypeName { get; set; }

        public string ConnectionUserName { get; set; }

        /// <summary>
        /// Stays null when the column is NULL, unlike StartDateTime, which ToEntity always fills.
        /// </summary>
        public DateTime? EndDateTime { get; set; }

        public DateTime? EndDateTimeUtc { get; set; }

        public string GroupName { get; set; }

        public string HostName { get; set; }

        public Guid ID { get; set; }

        public bool IsEmbedded { get; set; }

        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string ManualClosedBy { get; set; }

        public DateTime? ManualEndDateTime { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Cast from the stored int without checking that it is a defined ConnectionLogMessage
        /// value.
        /// </summary>
        public ConnectionLogMessage MessageType { get; set; }

        public string Prompt { get; set; }

        public Guid? SecurityGroup { get; set; }

        /// <summary>
        /// DateTime.MinValue when the column is NULL, so a row with no start compares earlier than
        /// every real start time.
        /// </summary>
        public DateTime StartDateTime { get; set; }

        public DateTime StartDateTimeUtc { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Stored as TINYINT(1), NOT NULL with default 0, unlike IsEmbedded, whose column accepts
        /// NULL.
        /// </summary>
        public bool SupportClose { get; set; }

        public string TicketNumber { get; set; }

        public string UserName { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Reads each column by name. The table's Cost, Data, UserInfoID, CloseMode, OpenMode,
        /// HasRecording, RepositoryID, IsPrivate and CreationDate columns are not copied into the
        /// entity.
        /// </summary>
        public static ConnectionLogEntity ToEntity(DataRow row)
        {
            return new ConnectionLogEntity
            {
                ID = row.GetGuidField("ID"),
                UserName = row.GetStringField("UserName"),
                MachineName = row.GetStringField("MachineName"),
                Message = row.GetStringField("Message"),
                MessageType = (ConnectionLogMessage)row.GetIntField("MessageType"),
                ConnectionName = row.GetStringField("ConnectionName"),
                ConnectionTypeName = row.GetStringField("ConnectionTypeName"),
                ConnectionID = row.GetNullGuidField("ConnectionID"),
                ConnectionUserName = row.GetStringField("ConnectionUserName"),
                StartDateTime = row.GetDateTimeField("StartDateTime") ?? DateTime.MinValue,
                EndDateTime = row.GetDateTimeField("EndDateTime"),
                StartDateTimeUtc = row.GetDateTimeField("StartDateTimeUTC") ?? DateTime.MinValue,
                EndDateTimeUtc = row.GetDateTimeField("EndDateTimeUTC"),
                GroupName = row.GetStringField("GroupName"),
                Comment = row.GetStringField("Comment"),
                LoggedUserName = row.GetStringField("LoggedUserName"),
                Prompt = row.GetStringField("Prompt"),
                TicketNumber = row.GetStringField("TicketNumber"),
                SecurityGroup = row.GetNullGuidField("SecurityGroup"),
                SupportClose = row.GetBoolField("SupportClose"),
                HostName = row.GetStringField("HostName"),
                Application = row.GetStringField("Application"),
                Version = row.GetStringField("Version"),
                IsEmbedded = row.GetBoolField("IsEmbedded"),
                ManualEndDateTime = row.GetDateTimeField("ManualEndDateTime"),
                ManualClosedBy = row.GetStringField("ManualClosedBy"),
                ClosePrompt = row.GetStringField("ClosePrompt"),
                ActiveTime = row.GetIntField("ActiveTime"),
                Status = row.GetStringField("Status")
            };
        }
    }
}
