/*
 * Maps one row of the ConnectionHistory table, which the database triggers fill, to an object
 * through the static ToEntity.
 */
using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// One stored version of an entry; HistoryType "D" marks the version kept for a deleted
    /// entry. The entry's data itself is read apart.
    /// </summary>
    public class ConnectionHistoryEntity
    {
        /// <summary>
        /// Non-nullable, matching the NOT NULL column; SecurityGroup stays nullable because its
        /// column accepts NULL.
        /// </summary>
        public Guid ConnectionID { get; set; }

        public int ConnectionSubType { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public DateTime? CreationDate { get; set; }

        public string Description { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// 'U' rows hold an entry's values from before an update that changed its Data; 'D' rows
        /// hold them from before its deletion.
        /// </summary>
        public string HistoryType { get; set; }

        public int ID { get; set; }

        public string MetaData { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUsername { get; set; }

        public string Name { get; set; }

        public Guid? SecurityGroup { get; set; }

        /// <summary>
        /// Copies the columns by name. ConnectionType is cast from its stored int with no check
        /// against the enum. The row's Version and RepositoryID are not read.
        /// </summary>
        public static ConnectionHistoryEntity ToEntity(DataRow row)
        {
            return new ConnectionHistoryEntity
            {
                HistoryType = row.GetStringField("HistoryType"),
                ID = row.GetIntField("ID"),
                ConnectionID = row.GetGuidField("ConnectionID"),
                SecurityGroup = row.GetNullGuidField("SecurityGroup"),
                ConnectionType = (ConnectionType)row.GetIntField("ConnectionType"),
                ConnectionSubType = row.GetIntField("ConnectionSubType"),
                GroupName = row.GetStringField("GroupName"),
                Name = row.GetStringField("Name"),
                CreationDate = row.GetDateTimeField("CreationDate"),
                Description = row.GetStringField("Description"),
                ModifiedDate = row.GetDateTimeField("ModifiedDate"),
                ModifiedUsername = row.GetStringField("ModifiedUsername"),
                ModifiedLoggedUserName = row.GetStringField("ModifiedLoggedUserName"),
                MetaData = row.GetStringField("MetaData")
            };
        }
    }
}
