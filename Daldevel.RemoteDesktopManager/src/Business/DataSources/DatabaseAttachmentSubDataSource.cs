/*
 * Stores and reads file attachments of connections in the Attachment table of a database data
 * source, through the parent data source's query helpers. Each row holds the serialized
 * description of the attachment in Data, the file bytes in AttachmentData, and copies of key
 * fields as plain columns. A read rebuilds an AttachmentItem from the XML and then overwrites it
 * with those columns. Listing never loads file bytes; GetDocument fetches them for one item when
 * asked. Every public method except DeleteAttachments returns an empty result while
 * OfflineManager.IsOffline is true.
 */
using System;
using System.Data;
using System.IO;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Attachments kept in the data source's database, in the Attachment table: the description
    /// of each (Data, the attachment's XML) beside its file (AttachmentData).
    /// </summary>
    public class DatabaseAttachmentSubDataSource : AttachmentSubDataSource
    {
        /// <summary>
        /// This is Parent cast with as, so it is null when Parent is not a
        /// DatabaseConnectionDataSource, and every query method below then fails on first use.
        /// </summary>
        protected DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;

        /// <summary>
        /// Returns true only when a row with this ID was removed; a null item, offline mode or an
        /// unknown ID all give false.
        /// </summary>
        public override bool DeleteAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null || OfflineManager.IsOffline)
            {
                return false;
            }

            // Every parameter array in this class lists its values in the same order as the ?
            // marks of its statement, and each ID goes through GetGuidValue first; keep the two in
            // step when editing a query.
            var parameters = new[] { this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(attachmentItem.ID)) };
            return this.DataSource.ExecuteNonQuery($"DELETE FROM {this.DataSource.SQLTablePrefix}Attachment WHERE ID = ?", parameters) > 0;
        }

        /// <summary>
        /// Removes every attachment of one connection inside the caller's transaction, so the
        /// delete commits or rolls back with the rest of that work. Without a connection or a
        /// transaction it returns and reports nothing, and it does not check offline mode.
        /// </summary>
        public override void DeleteAttachments(Connection connection, IDbTransaction dbTransaction)
        {
            if (connection == null || dbTransaction == null)
            {
                return;
            }

            var parameters = new[] { this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(connection.ID)) };
            this.DataSource.ExecuteNonQuery($"DELETE FROM {this.DataSource.SQLTablePrefix}Attachment WHERE ConnectionID = ?", dbTransaction, parameters);
        }

        /// <summary>
        /// Returns the non-private attachments of a connection, oldest first; the list is empty,
        /// never null, for a null connection or in offline mode.
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            var list = new SortableBindingList<AttachmentItem>();
            if (connection == null || OfflineManager.IsOffline)
            {
                return list;
            }

            var parameters = new[] { this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(connection.ID)) };
            // AttachmentData is left out so that listing stays light. Private rows (IsPrivate = 1)
            // are reached only through GetEmbeddedAttachment.
            var table = this.DataSource.GetData($"SELECT ID, ConnectionID, Data, FileSize, IsPrivate, PrivateSubType, SecurityGroup, Username, CreationDate FROM {this.DataSource.SQLTablePrefix}Attachment WHERE ConnectionID = ? AND IsPrivate = 0 ORDER BY CreationDate", parameters);
            foreach (DataRow row in table.Rows)
            {
                list.Add(ToAttachmentItem(row));
            }

            return list;
        }

        /// <summary>
        /// Loads the stored file bytes of one attachment. The result is null when offline, for a
        /// null item, when no row matches, or when the column holds no binary value, because the as
        /// cast then yields null.
        /// </summary>
        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null || OfflineManager.IsOffline)
            {
                return null;
            }

            var parameters = new[] { this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(attachmentItem.ID)) };
            return this.DataSource.ExecuteScalar<object>($"SELECT AttachmentData FROM {this.DataSource.SQLTablePrefix}Attachment WHERE ID = ?", parameters) as byte[];
        }

        /// <summary>
        /// Finds the private attachment of one kind for a connection. The kind is matched by its
        /// stored text, so None matches rows whose PrivateSubType is empty.
        /// </summary>
        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            if (string.IsNullOrEmpty(connectionID) || OfflineManager.IsOffline)
            {
                return null;
            }

            var parameters = new[]
            {
                this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(connectionID)),
                this.DataSource.CreateParameter("@PrivateSubType", ToPrivateSubTypeText(privateSubType))
            };
            var table = this.DataSource.GetData($"SELECT ID, ConnectionID, Data, FileSize, IsPrivate, PrivateSubType, SecurityGroup, Username, CreationDate FROM {this.DataSource.SQLTablePrefix}Attachment WHERE ConnectionID = ? AND IsPrivate = 1 AND PrivateSubType = ?", parameters);
            // If several rows match, the first row the engine returns is used, because the query
            // sets no order.
            return table.Rows.Count == 0 ? null : ToAttachmentItem(table.Rows[0]);
        }

        /// <summary>
        /// Writes the file and the item, updating the row when the ID already exists and inserting
        /// it otherwise. The item is changed in place first (file name, size, creation date, user
        /// name) so that the serialized XML and the columns agree.
        /// </summary>
        public override bool SaveAttachment(AttachmentItem attachmentItem, string fileName)
        {
            if (attachmentItem == null || OfflineManager.IsOffline)
            {
                return false;
            }

            // A blank or missing path shows an error to the user and returns false without
            // touching the database.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.TheFileXDoesNotExist, fileName));
                return false;
            }

            // The whole file is read into memory and sent as one binary parameter.
            var document = File.ReadAllBytes(fileName);
            // A file name already on the item is kept; otherwise the full path given here is
            // recorded.
            attachmentItem.Filename = string.IsNullOrEmpty(attachmentItem.Filename) ? fileName : attachmentItem.Filename;
            attachmentItem.FileSize = document.LongLength;
            // DateTime.MinValue marks an item that has never been saved, so the creation date is
            // set once, in UTC, and kept on later saves.
            if (attachmentItem.CreationDate == DateTime.MinValue)
            {
                attachmentItem.CreationDate = DateTime.UtcNow;
            }

            if (string.IsNullOrEmpty(attachmentItem.Username))
            {
                attachmentItem.Username = SecurityManager.CurrentLoggedUserName;
            }

            var prefix = this.DataSource.SQLTablePrefix;
            // SELECT 1 gives null from ExecuteScalar when no row has this ID, and that null
            // chooses the INSERT below.
            var exists = this.DataSource.ExecuteScalar<object>($"SELECT 1 FROM {prefix}Attachment WHERE ID = ?", new[] { this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(attachmentItem.ID)) }) != null;
            // Serialized after the fields above are filled, so the Data XML carries the same size,
            // date and user as the columns.
            var data = SerializationManager.SaveObjectToString(attachmentItem);
            var privateSubType = ToPrivateSubTypeText(attachmentItem.PrivateSubType);
            // A missing group and Guid.Empty are both stored as SQL NULL.
            var securityGroup = attachmentItem.SecurityGroup.HasValue && attachmentItem.SecurityGroup.Value != Guid.Empty ? (object)attachmentItem.SecurityGroup.Value : DBNull.Value;
            if (exists)
            {
                // The update leaves ConnectionID, Username and CreationDate as they were first
                // inserted. It rewrites the file bytes and the other columns and stamps the change
                // with the Windows user name and the logged user name.
                var parameters = new[]
                {
                    this.DataSource.CreateParameter("@Description", ToDBString(attachmentItem.Description)),
                    this.DataSource.CreateParameter("@Data", data),
                    this.DataSource.CreateParameter("@AttachmentData", DbType.Binary, document),
                    this.DataSource.CreateParameter("@FileSize", attachmentItem.FileSize),
                    this.DataSource.CreateParameter("@IsPrivate", attachmentItem.IsPrivate),
                    this.DataSource.CreateParameter("@PrivateSubType", privateSubType),
                    this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                    this.DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    this.DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                    this.DataSource.CreateParameter("@ModifiedLoggedUsername", ToDBString(SecurityManager.CurrentLoggedUserName)),
                    this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(attachmentItem.ID))
                };
                return this.DataSource.ExecuteNonQuery($"UPDATE {prefix}Attachment SET Description = ?, Data = ?, AttachmentData = ?, FileSize = ?, IsPrivate = ?, PrivateSubType = ?, SecurityGroup = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUsername = ? WHERE ID = ?", parameters) > 0;
            }

            // A new row gets fourteen columns; Flags is not among them and is left NULL.
            var insertParameters = new[]
            {
                this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(attachmentItem.ID)),
                this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(attachmentItem.ConnectionID)),
                this.DataSource.CreateParameter("@Description", ToDBString(attachmentItem.Description)),
                this.DataSource.CreateParameter("@Username", ToDBString(attachmentItem.Username)),
                this.DataSource.CreateParameter("@CreationDate", attachmentItem.CreationDate),
                this.DataSource.CreateParameter("@Data", data),
                this.DataSource.CreateParameter("@AttachmentData", DbType.Binary, document),
                this.DataSource.CreateParameter("@FileSize", attachmentItem.FileSize),
                this.DataSource.CreateParameter("@IsPrivate", attachmentItem.IsPrivate),
                this.DataSource.CreateParameter("@PrivateSubType", privateSubType),
                this.DataSource.CreateParameter("@SecurityGroup", securityGroup),
                this.DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                this.DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                this.DataSource.CreateParameter("@ModifiedLoggedUsername", ToDBString(SecurityManager.CurrentLoggedUserName))
            };
            return this.DataSource.ExecuteNonQuery($"INSERT INTO {prefix}Attachment (ID, ConnectionID, Description, Username, CreationDate, Data, AttachmentData, FileSize, IsPrivate, PrivateSubType, SecurityGroup, ModifiedDate, ModifiedUsername, ModifiedLoggedUsername) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", insertParameters) > 0;
        }

        /// <summary>
        /// The stored form of a private attachment kind: empty for None, else its name.
        /// </summary>
        private static string ToPrivateSubTypeText(PrivateAttachmentType privateSubType)
        {
            return privateSubType == PrivateAttachmentType.None ? string.Empty : privateSubType.ToString();
        }

        /// <summary>
        /// Reverses ToPrivateSubTypeText: null or empty text gives None. Any other text must be an
        /// exact, case-sensitive member name of PrivateAttachmentType, or Enum.Parse throws an
        /// ArgumentException.
        /// </summary>
        private static PrivateAttachmentType ToPrivateSubType(string text)
        {
            return string.IsNullOrEmpty(text) ? PrivateAttachmentType.None : (PrivateAttachmentType)Enum.Parse(typeof(PrivateAttachmentType), text);
        }

        /// <summary>
        /// The attachment described by a row: its XML (Data), with the row's own columns taking
        /// precedence.
        /// </summary>
        private static AttachmentItem ToAttachmentItem(DataRow row)
        {
            var data = row.GetStringField("Data");
            // An empty Data column gives a fresh AttachmentItem. Otherwise the XML supplies fields
            // that this select does not read as columns, such as Filename and Description.
            var item = string.IsNullOrEmpty(data) ? new AttachmentItem() : SerializationManager.LoadObjectFromString<AttachmentItem>(data, false);
            item.ID = row.GetGuidField("ID");
            item.ConnectionID = row.GetGuidField("ConnectionID");
            var fileSize = row.GetField("FileSize");
            // A null field becomes 0; any numeric type the driver returns is widened with
            // Convert.ToInt64.
            item.FileSize = fileSize == null ? 0 : Convert.ToInt64(fileSize);
            item.IsPrivate = row.GetBoolField("IsPrivate");
            item.PrivateSubType = ToPrivateSubType(row.GetStringField("PrivateSubType"));
            item.SecurityGroup = row.GetNullGuidField("SecurityGroup");
            item.Username = row.GetStringField("Username");
            // When the column is null, the creation date taken from the XML is kept.
            item.CreationDate = row.GetDateTimeField("CreationDate") ?? item.CreationDate;
            return item;
        }
    }
}
