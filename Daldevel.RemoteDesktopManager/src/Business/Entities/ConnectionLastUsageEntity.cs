using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// When an entry was last modified, viewed, opened and had its password viewed, and when it
    /// was made, from the connection log.
    /// </summary>
    public class ConnectionLastUsageEntity
    {
        public Guid ConnectionID { get; set; }

        public DateTime? CreationDate { get; set; }

        public DateTime? LastModifiedOn { get; set; }

        public DateTime? LastOpenedOn { get; set; }

        public DateTime? LastViewedOn { get; set; }

        public DateTime? PasswordLastViewedOn { get; set; }

        public static ConnectionLastUsageEntity ToEntity(DataRow row)
        {
            return new ConnectionLastUsageEntity
            {
                ConnectionID = row.GetGuidField("ConnectionID"),
                LastModifiedOn = row.GetDateTimeField("LastModifiedOn"),
                LastViewedOn = row.GetDateTimeField("LastViewedOn"),
                LastOpenedOn = row.GetDateTimeField("LastOpenedOn"),
                CreationDate = row.GetDateTimeField("CreationDate"),
                PasswordLastViewedOn = row.GetDateTimeField("PasswordLastViewedOn")
            };
        }
    }
}
