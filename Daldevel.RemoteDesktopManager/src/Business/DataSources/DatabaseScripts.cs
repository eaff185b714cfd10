/*
 * Supplies, for each database engine, the SQL that creates a fresh database and the numbered
 * schema steps applied after it. A caller runs GetInitScript once on an empty database and then
 * the actions from GetUpgradeActions. The SQLite text is held here, and MySQL and SQL Server are
 * delegated to their own script classes. An engine outside these three gets an empty script and no
 * steps, never null, so callers need no special case.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.DataSources.MSSQL;
using Daldevel.RemoteDesktopManager.Business.DataSources.MySQL;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The database schema of each database engine: the script that starts a new database and
    /// the upgrade steps that follow it (DatabaseUpdater runs them). Identifiers are declared
    /// UNIQUEIDENTIFIER so that the SQLite driver gives them back as Guid values. The MySQL and
    /// SQL Server schemas are MySQL.MySQLScripts and MSSQL.SQLServerScripts.
    /// </summary>
    public static class DatabaseScripts
    {
        /// <summary>
        /// A shared empty array returned for an unknown engine, so callers can loop over the result
        /// without a null check.
        /// </summary>
        private static readonly DatabaseUpgradeAction[] noActions = new DatabaseUpgradeAction[0];

        private static readonly DatabaseUpgradeAction[] sqliteActions =
        {
            new DatabaseUpgradeAction(1, "Entries and their versions", @"
CREATE TABLE Connections (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Data TEXT,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    Name TEXT,
    ConnectionType INTEGER,
    ConnectionSubType TEXT,
    GroupName TEXT,
    MetaData TEXT,
    CreationDate DATETIME,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUserName TEXT,
    UnsafePassword TEXT
);

CREATE INDEX IX_Connections_ConnectionType ON Connections (ConnectionType);

CREATE TABLE ConnectionHistory (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    HistoryType TEXT NOT NULL,
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    ConnectionType INTEGER,
    ConnectionSubType TEXT,
    GroupName TEXT,
    Name TEXT,
    Description TEXT,
    MetaData TEXT,
    Data TEXT,
    CreationDate DATETIME,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUserName TEXT
);

CREATE INDEX IX_ConnectionHistory_ConnectionID ON ConnectionHistory (ConnectionID);

CREATE TRIGGER TR_Connections_Update AFTER UPDATE OF Data ON Connections
BEGIN
    INSERT INTO ConnectionHistory (HistoryType, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, MetaData, Data, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('U', OLD.ID, OLD.SecurityGroup, OLD.ConnectionType, OLD.ConnectionSubType, OLD.GroupName, OLD.Name, OLD.MetaData, OLD.Data, OLD.CreationDate, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName);
END;

CREATE TRIGGER TR_Connections_Delete AFTER DELETE ON Connections
BEGIN
    INSERT INTO ConnectionHistory (HistoryType, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, MetaData, Data, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('D', OLD.ID, OLD.SecurityGroup, OLD.ConnectionType, OLD.ConnectionSubType, OLD.GroupName, OLD.Name, OLD.MetaData, OLD.Data, OLD.CreationDate, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName);
END;
"),
            new DatabaseUpgradeAction(2, "Connection log and server log", @"
CREATE TABLE ConnectionLog (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Username TEXT,
    MachineName TEXT,
    Message TEXT,
    MessageType INTEGER,
    ConnectionName TEXT,
    ConnectionTypeName TEXT,
    ConnectionID UNIQUEIDENTIFIER NULL,
    ConnectionUserName TEXT,
    StartDateTime DATETIME,
    EndDateTime DATETIME,
    StartDateTimeUTC DATETIME,
    EndDateTimeUTC DATETIME,
    GroupName TEXT,
    Comment TEXT,
    LoggedUserName TEXT,
    Prompt TEXT,
    TicketNumber TEXT,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    Cost NUMERIC,
    Data TEXT,
    UserInfoID TEXT,
    SupportClose BIT NOT NULL DEFAULT 0,
    CloseMode INTEGER,
    OpenMode INTEGER,
    HostName TEXT,
    Application TEXT,
    Version TEXT,
    IsEmbedded BIT,
    ManualEndDateTime DATETIME,
    ManualClosedBy TEXT,
    ClosePrompt TEXT,
    ActiveTime INTEGER,
    Status TEXT
);

CREATE INDEX IX_ConnectionLog_ConnectionID ON ConnectionLog (ConnectionID);

CREATE TABLE LogMessage (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Message TEXT,
    UserName TEXT,
    Title TEXT,
    Category INTEGER,
    MessageType INTEGER,
    ServerName TEXT,
    UserID TEXT,
    ContextID TEXT,
    CreationDate DATETIME
);

CREATE TABLE SessionRecording (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ConnectionLogID UNIQUEIDENTIFIER,
    RecordingType INTEGER,
    FileSize INTEGER,
    ConnectionID UNIQUEIDENTIFIER,
    ItemIndex INTEGER,
    Folder TEXT,
    StartTime TEXT,
    Duration INTEGER,
    HashValue BLOB,
    Flags INTEGER,
    StorageType INTEGER,
    CreationDate DATETIME
);
"),
            new DatabaseUpgradeAction(3, "Attachments and to-do items", @"
CREATE TABLE Attachment (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    Description TEXT,
    Username TEXT,
    CreationDate DATETIME,
    Data TEXT,
    AttachmentData BLOB,
    FileSize INTEGER,
    Flags INTEGER,
    IsPrivate BIT NOT NULL DEFAULT 0,
    PrivateSubType TEXT,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUsername TEXT
);

CREATE INDEX IX_Attachment_ConnectionID ON Attachment (ConnectionID);

CREATE TABLE Todo (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    Data TEXT,
    CreationDate DATETIME,
    ModifiedDate DATETIME
);

CREATE INDEX IX_Todo_ConnectionID ON Todo (ConnectionID);
"),
            new DatabaseUpgradeAction(4, "User settings kept in the database", @"
CREATE TABLE UserRoamingSettings (
    UserID UNIQUEIDENTIFIER NOT NULL,
    SettingType INTEGER NOT NULL,
    Setting TEXT,
    CacheID TEXT,
    CreationDate DATETIME,
    CreatedByUserName TEXT,
    CreatedByLoggedUserName TEXT,
    ModifiedUserName TEXT,
    ModifiedLoggedUserName TEXT,
    PRIMARY KEY (UserID, SettingType)
);
"),
        };

        /// <summary>
        /// The script that starts a new database of that engine: DatabaseInfo, at version 0.
        /// </summary>
        public static string GetInitScript(ServerType serverType)
        {
            // Returns the creation script for one engine; unknown engines get an empty string.
            switch (serverType)
            {
                case ServerType.SqlLite:
                    // DatabaseInfo holds a single row with ID 1 and DatabaseVersion 0, which is
                    // below the first step number. randomblob(16) fills both cache IDs with 16
                    // random bytes, the size of a Guid. AppSettings holds name and value pairs,
                    // one row per name.
                    return @"
CREATE TABLE DatabaseInfo (
    ID INTEGER NOT NULL PRIMARY KEY,
    DatabaseVersion INTEGER NOT NULL DEFAULT 0,
    ConnectionCacheID UNIQUEIDENTIFIER,
    IntelligentCacheID UNIQUEIDENTIFIER,
    Settings TEXT,
    Licenses TEXT,
    DataSourceSettingModifiedUserName TEXT,
    DataSourceSettingModifiedLoggedUserName TEXT
);

INSERT INTO DatabaseInfo (ID, DatabaseVersion, ConnectionCacheID, IntelligentCacheID) VALUES (1, 0, randomblob(16), randomblob(16));

CREATE TABLE AppSettings (
    Name TEXT NOT NULL PRIMARY KEY,
    Value TEXT
);
";
                case ServerType.MySQL:
                    return MySQLScripts.Init;
                case ServerType.SQLServer:
                    return SQLServerScripts.Init;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The upgrade steps of that engine, in version order.
        /// </summary>
        public static IList<DatabaseUpgradeAction> GetUpgradeActions(ServerType serverType)
        {
            // The arrays themselves are returned, not copies, so a caller that writes through the
            // IList changes them for every later call.
            switch (serverType)
            {
                case ServerType.SqlLite:
                    return sqliteActions;
                case ServerType.MySQL:
                    return MySQLScripts.Actions;
                case ServerType.SQLServer:
                    return SQLServerScripts.Actions;
                default:
                    return noActions;
            }
        }
    }
}
