/*
 * Holds one LogMessage row, which FromDataRow fills in place.
 */
using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A message that the program wrote to the data source's server log.
    /// </summary>
    public class LogMessageEntity
    {
        public int Category { get; set; }

        public string ContextID { get; set; }

        public DateTime? CreationDate { get; set; }

        public string Message { get; set; }

        public int MessageType { get; set; }

        public string ServerName { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Kept as a string, since the column is VARCHAR(36) and not a CHAR(36) identifier.
        /// </summary>
        public string UserID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Overwrites every property of this instance from the row, unlike the static ToEntity of
        /// the other entities. The row's ID and RepositoryID are not read.
        /// </summary>
        public void FromDataRow(DataRow row)
        {
            this.Message = row.GetStringField("Message");
            this.UserName = row.GetStringField("UserName");
            this.Title = row.GetStringField("Title");
            this.Category = row.GetIntField("Category");
            this.MessageType = row.GetIntField("MessageType");
            this.ServerName = row.GetStringField("ServerName");
            this.UserID = row.GetStringField("UserID");
            this.ContextID = row.GetStringField("ContextID");
            this.CreationDate = row.GetDateTimeField("CreationDate");
        }
    }
}
