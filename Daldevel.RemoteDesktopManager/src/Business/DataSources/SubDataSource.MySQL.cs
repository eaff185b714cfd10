/*
 * Restores the attachments of the given connections on a MySQL data source by copying their
 * deleted-by-connection rows from AttachmentHistory back into Attachment. All matching history
 * rows for every connection ID are read first and buffered in memory. Each row is then inserted
 * with IsDeletedByConnection reset to 0 and the modification fields stamped with the current UTC
 * time and user names. Reads and inserts share one connection and one transaction, so any failure
 * rolls back every restored row and is shown to the user instead of being thrown.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Every capability flag below is overridden to report support.
    /// </summary>
    public class MySQLAttachmentSubDataSource : DatabaseAttachmentSubDataSource
    {

        /// <summary>
        /// Returning true here is also what lets DoAfterSessionResurrected get past its first
        /// guard.
        /// </summary>
        public override bool IsAttachmentHistorySupported
        {
            get { return true; }
        }


        public override bool IsPrivateAttachmentSupported
        {
            get { return true; }
        }

        public override bool IsSupported
        {
            get { return true; }
        }

        public override void DoAfterSessionResurrected(Guid[] connectionIDs)
        {
            // The guard reads the overridable property, so a subclass that reports no history
            // support turns the whole restore into a no-op.
            if (!this.IsAttachmentHistorySupported)
                return;
            // Returns before any connection is opened when ArrayUtils.IsNullOrEmpty reports the ID
            // array as null or empty.
            if (ArrayUtils.IsNullOrEmpty(connectionIDs))
                return;
            using (MySqlConnection connection = (MySqlConnection)this.DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(connection);
                // One transaction spans both the read phase and the insert phase, so the restore
                // is all-or-nothing.
                MySqlTransaction transaction = connection.BeginTransaction();
                try
                {
                    
                    // The reader below reads by ordinal, so the column order in this SELECT must
                    // match indexes 0 to 14 used in the loop. Only rows deleted together with
                    // their connection ('D' entries with IsDeletedByConnection = 1) are picked.
                    MySqlCommand command = (MySqlCommand)DataSource.CreateDbCommand(@"SELECT AttachmentID, Description, Username, CreationDate, Data, AttachmentData, FileSize, Flags, IsPrivate, SecurityGroup, HistoryID, GroupName, PrivateSubType, TodoID, EncryptionKey
FROM AttachmentHistory
WHERE @ConnectionID = ConnectionID AND IsDeletedByConnection = 1 AND HistoryType = 'D';", connection);
                    command.Transaction = transaction;
                    IDbDataParameter parameterConnectionID = DataSource.CreateParameter("@ConnectionID", DbType.Guid);
                    command.Parameters.Add(parameterConnectionID);
                    DataSource.PrepareDbCommand(command);
                    // Prepared once and reused for every connection ID; only the parameter value
                    // changes between executions.
                    command.Prepare();

                    // Rows are buffered rather than inserted while reading, because a MySQL
                    // connection cannot run another command while a data reader on it is still
                    // open.
                    List<RessurectAttachment> attachments = new List<RessurectAttachment>();
                   
                    foreach (Guid connectionID in connectionIDs)
                    {
                        parameterConnectionID.Value = connectionID;
                        // Each reader is disposed before the next connection ID executes the
                        // command again.
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                RessurectAttachment ra =  new RessurectAttachment();
                                // The connection ID comes from the loop variable, not from the
                                // row, so each buffered entry remembers which requested connection
                                // it belongs to.
                                ra.ConnectionID = connectionID;
                                // AttachmentID, Description and Data are read without a null
                                // check, so a NULL in any of them throws and sends the whole
                                // restore to the rollback path.
                                ra.AttachmentID = reader.GetString(0);
                                ra.Description = reader.GetString(1);
                                // Nullable columns are kept as DBNull.Value so they can be
                                // assigned directly to insert parameters; for example, a history
                                // row with no FileSize is reinserted with a NULL FileSize.
                                ra.Username = (!reader.IsDBNull(2) ? (object)reader.GetString(2) : DBNull.Value);
                                ra.CreationDate = (!reader.IsDBNull(3) ? (object)reader.GetDateTime(3) : DBNull.Value);
                                ra.Data = reader.GetString(4);
                                // The blob is fetched through the name indexer rather than a typed
                                // getter, passing the provider's value through unchanged.
                                ra.AttachmentData = (!reader.IsDBNull(5) ? reader["AttachmentData"] : DBNull.Value);
                                ra.FileSize = (!reader.IsDBNull(6) ? (object)reader.GetInt32(6) : DBNull.Value);
                                ra.Flags = (!reader.IsDBNull(7) ? (object)reader.GetInt32(7) : DBNull.Value);
                                ra.IsPrivate = (!reader.IsDBNull(8) ? (object)reader.GetBoolean(8) : DBNull.Value);
                                ra.SecurityGroup = (!reader.IsDBNull(9) ? (object)reader.GetString(9) : DBNull.Value);
                                ra.HistoryID = (!reader.IsDBNull(10) ? (object)reader.GetString(10) : DBNull.Value);
                                ra.GroupName = (!reader.IsDBNull(11) ? (object)reader.GetString(11) : DBNull.Value);
                                ra.PrivateSubType = (!reader.IsDBNull(12) ? (object)reader.GetString(12) : DBNull.Value);
                                ra.TodoID = (!reader.IsDBNull(13) ? (object)reader.GetString(13) : DBNull.Value);
                                ra.EncryptionKey = (!reader.IsDBNull(14) ? (object)reader.GetString(14) : DBNull.Value);
                                attachments.Add(ra);
                            }
                        }
                    }

                    // INSERT ... SELECT with no FROM clause inserts exactly one row per execution.
                    // IsDeletedByConnection is fixed to 0 to mark the row as live again, and
                    // @CreationDate feeds both CreationDateTime and CreationDate.
                    MySqlCommand commandInsert = new MySqlCommand(@"INSERT INTO Attachment (ID, Description, ConnectionID, IsDeletedByConnection, Username, CreationDateTime, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUsername, Data, AttachmentData, FileSize, Flags, IsPrivate, SecurityGroup, HistoryID, GroupName, PrivateSubType, TodoID, EncryptionKey)
SELECT @AttachmentID, @Description, @ConnectionID, 0, @Username, @CreationDate, @CreationDate, @ModifiedDate, @ModifiedUsername, @ModifiedLoggedUserName, @Data, @AttachmentData, @FileSize, @Flags, @IsPrivate, @SecurityGroup, @HistoryID, @GroupName, @PrivateSubType, @TodoID, @EncryptionKey;", connection, transaction);
                    // The modification stamps are set once before the loop, so every restored row
                    // gets the same UTC time and the same Windows and logged user names.
                    commandInsert.Parameters.Add(DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow));
                    commandInsert.Parameters.Add(DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)));
                    commandInsert.Parameters.Add(DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)));
                    var parameterConnectionIDInsert = DataSource.CreateParameter("@ConnectionID", DbType.Guid);
                    commandInsert.Parameters.Add(parameterConnectionIDInsert);
                    var parameterID = DataSource.CreateParameter("@AttachmentID", DbType.Guid);
                    commandInsert.Parameters.Add(parameterID);
                    var parameterDescription = DataSource.CreateParameter("@Description", DbType.String);
                    commandInsert.Parameters.Add(parameterDescription);
                    var parameterUsername = DataSource.CreateParameter("@Username", DbType.String);
                    commandInsert.Parameters.Add(parameterUsername);
                    var parameterCreationDate = DataSource.CreateParameter("@CreationDate", DbType.DateTime);
                    commandInsert.Parameters.Add(parameterCreationDate);
                    var parameterdData = DataSource.CreateParameter("@Data", DbType.String);
                    commandInsert.Parameters.Add(parameterdData);
                    var parameterAttachmentData = DataSource.CreateParameter("@AttachmentData", DbType.Binary);
                    commandInsert.Parameters.Add(parameterAttachmentData);
                    var parameterFileSize = DataSource.CreateParameter("@FileSize", DbType.Int32);
                    commandInsert.Parameters.Add(parameterFileSize);
                    var parameterFlags = DataSource.CreateParameter("@Flags", DbType.Int32);
                    commandInsert.Parameters.Add(parameterFlags);
                    var parameterIsPrivate = DataSource.CreateParameter("@IsPrivate", DbType.Int32);
                    commandInsert.Parameters.Add(parameterIsPrivate);
                    var parameterSecurityGroup = DataSource.CreateParameter("@SecurityGroup", DbType.String);
                    commandInsert.Parameters.Add(parameterSecurityGroup);
                    var parameterHistoryId = DataSource.CreateParameter("@HistoryID", DbType.String);
                    commandInsert.Parameters.Add(parameterHistoryId);
                    var parameterGroupName = DataSource.CreateParameter("@GroupName", DbType.String);
                    commandInsert.Parameters.Add(parameterGroupName);
                    var parameterPrivateSubType = DataSource.CreateParameter("@PrivateSubType", DbType.String);
                    commandInsert.Parameters.Add(parameterPrivateSubType);
                    var parameterTodoID = DataSource.CreateParameter("@TodoID", DbType.String);
                    commandInsert.Parameters.Add(parameterTodoID);
                    var parameterEncryptionKey = DataSource.CreateParameter("@EncryptionKey", DbType.String);
                    commandInsert.Parameters.Add(parameterEncryptionKey);
                    DataSource.PrepareDbCommand(commandInsert);
                    // Prepared once, then executed once per buffered row with only the per-row
                    // parameter values replaced.
                    commandInsert.Prepare();

                    // Rows are inserted in the order they were read: grouped by connection ID in
                    // the order of the input array, then in the order the server returned them.
                    foreach (var ressurectAttachment in attachments)
                    {
                        parameterConnectionIDInsert.Value = ressurectAttachment.ConnectionID;
                        parameterID.Value = ressurectAttachment.AttachmentID;
                        parameterDescription.Value = ressurectAttachment.Description;
                        parameterUsername.Value = ressurectAttachment.Username;
                        parameterCreationDate.Value = ressurectAttachment.CreationDate;
                        parameterdData.Value = ressurectAttachment.Data;
                        parameterAttachmentData.Value = ressurectAttachment.AttachmentData;
                        parameterFileSize.Value = ressurectAttachment.FileSize;
                        parameterFlags.Value = ressurectAttachment.Flags;
                        parameterIsPrivate.Value = ressurectAttachment.IsPrivate;
                        parameterSecurityGroup.Value = ressurectAttachment.SecurityGroup;
                        parameterHistoryId.Value = ressurectAttachment.HistoryID;
                        parameterGroupName.Value = ressurectAttachment.GroupName;
                        parameterPrivateSubType.Value = ressurectAttachment.PrivateSubType;
                        parameterTodoID.Value = ressurectAttachment.TodoID;
                        parameterEncryptionKey.Value = ressurectAttachment.EncryptionKey;
                        commandInsert.ExecuteNonQuery();
                    }

                    // The commit is reached only after every insert has succeeded; an exception
                    // from either phase skips it.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // After the rollback the exception text is shown and not rethrown, so the
                    // caller gets no exception when the restore fails.
                    transaction.Rollback();
                    UIService.ShowErrorMessage(ex.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Buffer for one history row between the read and insert phases. Most properties are typed
        /// object so they can hold either a value or DBNull.Value and be handed straight to a
        /// parameter.
        /// </summary>
        private class RessurectAttachment
        {
            public Guid ConnectionID { get; set; }
            public string AttachmentID { get; set; }
            public object Description { get; set; }
            public object Username { get; set; }
            public object CreationDate { get; set; }
            public object Data { get; set; }
            public object AttachmentData { get; set; }
            public object FileSize { get; set; }
            public object Flags { get; set; }
            public object IsPrivate { get; set; }
            public object SecurityGroup { get; set; }
            public object HistoryID { get; set; }
            public object GroupName { get; set; }
            public object PrivateSubType { get; set; }
            public object TodoID { get; set; }
            public object EncryptionKey { get; set; }
        }

    }
}
