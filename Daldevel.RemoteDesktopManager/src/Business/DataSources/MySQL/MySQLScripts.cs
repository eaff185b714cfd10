/*
 * Holds the SQL that builds a MySQL data source: Init creates the info row, the settings table and
 * a one-row counter, and each entry of Actions adds tables and triggers under a step number and a
 * description. Init has to run first, because the step 1 triggers use versioning and only Init
 * creates it. Every insert or update of an entry or an entry history row raises that single
 * counter row and takes the new value as its Version. Other triggers copy the old row into a
 * history table with HistoryType 'U' or 'D', so history rows appear as a side effect of ordinary
 * updates and deletes.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    /// <summary>
    /// The schema of a MySQL (MariaDB) data source: the start script (DatabaseInfo at version
    /// 0, the settings, and the versioning counter) and the upgrade steps that DatabaseUpdater
    /// runs after it. Identifiers are CHAR(36), which the driver gives back as Guid values; the
    /// cache IDs are VARCHAR(36), read as text. The row version of the entries and of their
    /// history comes from the one-row versioning table, raised by the triggers.
    /// </summary>
    public static class MySQLScripts
    {
        /// <summary>
        /// DatabaseInfo gets exactly one row, with ID 1, version 0 and a fresh UUID() for each
        /// cache ID. versioning gets one row, starting at 0, and it must stay one row. The triggers
        /// run UPDATE versioning SET ID = ID + 1, which would raise every row, and they read the
        /// value back with a scalar subquery that fails once it returns more than one row.
        /// AppSettings is keyed by Name, so each setting name is stored once.
        /// </summary>
        public const string Init = @"
CREATE TABLE DatabaseInfo (
    ID INT NOT NULL PRIMARY KEY,
    DatabaseVersion INT NOT NULL DEFAULT 0,
    ConnectionCacheID VARCHAR(36) NULL,
    IntelligentCacheID VARCHAR(36) NULL,
    Settings LONGTEXT NULL,
    Licenses LONGTEXT NULL,
    DataSourceSettingModifiedUserName VARCHAR(256) NULL,
    DataSourceSettingModifiedLoggedUserName VARCHAR(256) NULL
) ENGINE=InnoDB;

INSERT INTO DatabaseInfo (ID, DatabaseVersion, ConnectionCacheID, IntelligentCacheID) VALUES (1, 0, UUID(), UUID());

CREATE TABLE AppSettings (
    Name VARCHAR(100) NOT NULL PRIMARY KEY,
    Value LONGTEXT NULL
) ENGINE=InnoDB;

CREATE TABLE versioning (
    ID BIGINT NOT NULL
) ENGINE=InnoDB;

INSERT INTO versioning (ID) VALUES (0);
";

        /// <summary>
        /// Step 1 traced with the counter at 0: inserting an entry raises it to 1 and stores
        /// Version 1. An update that changes Data raises it to 2 for the entry, then the old values
        /// go into a 'U' history row whose own insert trigger raises it to 3, so a history row
        /// carries a new counter value, not the entry's old Version. &lt;=&gt; treats two NULLs as
        /// equal: Data left NULL writes no history, but NULL to text does. Deleting an attachment
        /// sets IsDeletedByConnection to 1 when its entry is already gone. UserAccount and
        /// GroupInfo updates write history even when nothing changed.
        /// </summary>
        public static readonly DatabaseUpgradeAction[] Actions =
        {
            new DatabaseUpgradeAction(1, "Entries, their versions and their history", @"
CREATE TABLE Connections (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    Data LONGTEXT NULL,
    SecurityGroup CHAR(36) NULL,
    Name VARCHAR(850) NULL,
    ConnectionType INT NULL,
    ConnectionSubType VARCHAR(100) NULL,
    GroupName LONGTEXT NULL,
    Description LONGTEXT NULL,
    MetaData LONGTEXT NULL,
    CreationDate DATETIME(3) NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL,
    UnsafePassword LONGTEXT NULL,
    RepositoryID CHAR(36) NULL,
    PermissionCacheID CHAR(36) NULL,
    Version BIGINT NOT NULL DEFAULT 0,
    INDEX IX_Connections_ConnectionType (ConnectionType),
    INDEX IX_Connections_RepositoryID (RepositoryID)
) ENGINE=InnoDB;

CREATE TABLE ConnectionHistory (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    ConnectionID CHAR(36) NOT NULL,
    SecurityGroup CHAR(36) NULL,
    ConnectionType INT NULL,
    ConnectionSubType VARCHAR(100) NULL,
    GroupName LONGTEXT NULL,
    Name VARCHAR(850) NULL,
    Description LONGTEXT NULL,
    MetaData LONGTEXT NULL,
    Data LONGTEXT NULL,
    CreationDate DATETIME(3) NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL,
    RepositoryID CHAR(36) NULL,
    AttachmentHistoryID INT NULL,
    Version BIGINT NOT NULL DEFAULT 0,
    INDEX IX_ConnectionHistory_ConnectionID (ConnectionID)
) ENGINE=InnoDB;

CREATE TRIGGER TR_Connections_Insert BEFORE INSERT ON Connections FOR EACH ROW
BEGIN
    UPDATE versioning SET ID = ID + 1;
    SET NEW.Version = (SELECT ID FROM versioning);
END;

CREATE TRIGGER TR_Connections_Update BEFORE UPDATE ON Connections FOR EACH ROW
BEGIN
    UPDATE versioning SET ID = ID + 1;
    SET NEW.Version = (SELECT ID FROM versioning);
END;

CREATE TRIGGER TR_ConnectionHistory_Insert BEFORE INSERT ON ConnectionHistory FOR EACH ROW
BEGIN
    UPDATE versioning SET ID = ID + 1;
    SET NEW.Version = (SELECT ID FROM versioning);
END;

CREATE TRIGGER TR_Connections_History AFTER UPDATE ON Connections FOR EACH ROW
BEGIN
    IF NOT (OLD.Data <=> NEW.Data) THEN
        INSERT INTO ConnectionHistory (HistoryType, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, Description, MetaData, Data, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID)
        VALUES ('U', OLD.ID, OLD.SecurityGroup, OLD.ConnectionType, OLD.ConnectionSubType, OLD.GroupName, OLD.Name, OLD.Description, OLD.MetaData, OLD.Data, OLD.CreationDate, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName, OLD.RepositoryID);
    END IF;
END;

CREATE TRIGGER TR_Connections_Delete AFTER DELETE ON Connections FOR EACH ROW
BEGIN
    INSERT INTO ConnectionHistory (HistoryType, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, Description, MetaData, Data, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID)
    VALUES ('D', OLD.ID, OLD.SecurityGroup, OLD.ConnectionType, OLD.ConnectionSubType, OLD.GroupName, OLD.Name, OLD.Description, OLD.MetaData, OLD.Data, OLD.CreationDate, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName, OLD.RepositoryID);
END;
"),
            new DatabaseUpgradeAction(2, "Connection log, server log and session recordings", @"
CREATE TABLE ConnectionLog (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    Username VARCHAR(256) NULL,
    MachineName VARCHAR(256) NULL,
    Message LONGTEXT NULL,
    MessageType INT NULL,
    ConnectionName VARCHAR(512) NULL,
    ConnectionTypeName VARCHAR(512) NULL,
    ConnectionID CHAR(36) NULL,
    ConnectionUserName VARCHAR(256) NULL,
    StartDateTime DATETIME(3) NULL,
    EndDateTime DATETIME(3) NULL,
    StartDateTimeUTC DATETIME(3) NULL,
    EndDateTimeUTC DATETIME(3) NULL,
    GroupName LONGTEXT NULL,
    Comment LONGTEXT NULL,
    LoggedUserName VARCHAR(256) NULL,
    Prompt LONGTEXT NULL,
    TicketNumber VARCHAR(256) NULL,
    SecurityGroup CHAR(36) NULL,
    Cost DECIMAL(19, 4) NULL,
    Data LONGTEXT NULL,
    UserInfoID VARCHAR(36) NULL,
    SupportClose TINYINT(1) NOT NULL DEFAULT 0,
    CloseMode INT NULL,
    OpenMode INT NULL,
    HostName VARCHAR(256) NULL,
    Application VARCHAR(100) NULL,
    Version VARCHAR(100) NULL,
    IsEmbedded TINYINT(1) NULL,
    ManualEndDateTime DATETIME(3) NULL,
    ManualClosedBy VARCHAR(256) NULL,
    ClosePrompt LONGTEXT NULL,
    ActiveTime INT NULL,
    Status VARCHAR(50) NULL,
    HasRecording TINYINT(1) NULL,
    RepositoryID CHAR(36) NULL,
    IsPrivate TINYINT(1) NULL,
    CreationDate DATETIME(3) NULL,
    INDEX IX_ConnectionLog_ConnectionID (ConnectionID),
    INDEX IX_ConnectionLog_StartDateTime (StartDateTime)
) ENGINE=InnoDB;

CREATE TABLE LogMessage (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Message LONGTEXT NULL,
    UserName VARCHAR(256) NULL,
    Title VARCHAR(100) NULL,
    Category INT NULL,
    MessageType INT NULL,
    ServerName VARCHAR(256) NULL,
    UserID VARCHAR(36) NULL,
    ContextID VARCHAR(256) NULL,
    RepositoryID CHAR(36) NULL,
    CreationDate DATETIME(3) NULL
) ENGINE=InnoDB;

CREATE TABLE SessionRecording (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ConnectionLogID CHAR(36) NULL,
    RecordingType INT NULL,
    FileSize BIGINT NULL,
    ConnectionID CHAR(36) NULL,
    ItemIndex INT NULL,
    Folder VARCHAR(512) NULL,
    StartTime VARCHAR(50) NULL,
    Duration INT NULL,
    HashValue VARBINARY(512) NULL,
    Flags INT NULL,
    StorageType INT NULL,
    CreationDate DATETIME(3) NULL
) ENGINE=InnoDB;
"),
            new DatabaseUpgradeAction(3, "Attachments, to-do items and entry states", @"
CREATE TABLE Attachment (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    ConnectionID CHAR(36) NOT NULL,
    IsDeletedByConnection TINYINT(1) NOT NULL DEFAULT 0,
    Description LONGTEXT NULL,
    Username VARCHAR(256) NULL,
    CreationDateTime DATETIME(3) NULL,
    CreationDate DATETIME(3) NULL,
    Data LONGTEXT NULL,
    AttachmentData LONGBLOB NULL,
    FileSize BIGINT NULL,
    Flags INT NULL,
    IsPrivate TINYINT(1) NOT NULL DEFAULT 0,
    PrivateSubType VARCHAR(100) NULL,
    SecurityGroup VARCHAR(36) NULL,
    HistoryID VARCHAR(36) NULL,
    GroupName LONGTEXT NULL,
    TodoID VARCHAR(36) NULL,
    EncryptionKey LONGTEXT NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUsername VARCHAR(256) NULL,
    INDEX IX_Attachment_ConnectionID (ConnectionID)
) ENGINE=InnoDB;

CREATE TABLE AttachmentHistory (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    AttachmentID VARCHAR(36) NOT NULL,
    ConnectionID CHAR(36) NOT NULL,
    IsDeletedByConnection TINYINT(1) NOT NULL DEFAULT 0,
    Description LONGTEXT NULL,
    Username VARCHAR(256) NULL,
    CreationDate DATETIME(3) NULL,
    Data LONGTEXT NULL,
    AttachmentData LONGBLOB NULL,
    FileSize BIGINT NULL,
    Flags INT NULL,
    IsPrivate TINYINT(1) NULL,
    PrivateSubType VARCHAR(100) NULL,
    SecurityGroup VARCHAR(36) NULL,
    HistoryID VARCHAR(36) NULL,
    GroupName LONGTEXT NULL,
    TodoID VARCHAR(36) NULL,
    EncryptionKey LONGTEXT NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUsername VARCHAR(256) NULL,
    INDEX IX_AttachmentHistory_ConnectionID (ConnectionID)
) ENGINE=InnoDB;

CREATE TRIGGER TR_Attachment_Delete AFTER DELETE ON Attachment FOR EACH ROW
BEGIN
    INSERT INTO AttachmentHistory (HistoryType, AttachmentID, ConnectionID, IsDeletedByConnection, Description, Username, CreationDate, Data, AttachmentData, FileSize, Flags, IsPrivate, PrivateSubType, SecurityGroup, HistoryID, GroupName, TodoID, EncryptionKey, ModifiedDate, ModifiedUsername, ModifiedLoggedUsername)
    VALUES ('D', OLD.ID, OLD.ConnectionID, NOT EXISTS (SELECT 1 FROM Connections WHERE ID = OLD.ConnectionID), OLD.Description, OLD.Username, OLD.CreationDate, OLD.Data, OLD.AttachmentData, OLD.FileSize, OLD.Flags, OLD.IsPrivate, OLD.PrivateSubType, OLD.SecurityGroup, OLD.HistoryID, OLD.GroupName, OLD.TodoID, OLD.EncryptionKey, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUsername);
END;

CREATE TABLE Todo (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    ConnectionID CHAR(36) NOT NULL,
    UserInfoID CHAR(36) NULL,
    Data LONGTEXT NULL,
    CreationDate DATETIME(3) NULL,
    ModifiedDate DATETIME(3) NULL,
    INDEX IX_Todo_ConnectionID (ConnectionID)
) ENGINE=InnoDB;

CREATE TABLE ConnectionState (
    ConnectionID CHAR(36) NOT NULL,
    State INT NOT NULL,
    Comment LONGTEXT NULL,
    UserInfoID VARCHAR(36) NULL,
    RepositoryID CHAR(36) NULL,
    CreationDate DATETIME(3) NULL,
    PRIMARY KEY (ConnectionID, State)
) ENGINE=InnoDB;
"),
            new DatabaseUpgradeAction(4, "Users, roles, security groups and vaults", @"
CREATE TABLE UserAccount (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    FullName VARCHAR(256) NULL,
    IsTemplate TINYINT(1) NOT NULL DEFAULT 0,
    Email VARCHAR(256) NULL,
    IsOwner TINYINT(1) NOT NULL DEFAULT 0,
    Data LONGTEXT NULL,
    UserSettings LONGTEXT NULL,
    SecurityKey LONGTEXT NULL,
    ResetTwoFactor TINYINT(1) NOT NULL DEFAULT 0,
    Password VARCHAR(512) NULL,
    PasswordSalt VARCHAR(512) NULL,
    PasswordFormat INT NOT NULL DEFAULT 0,
    UserMustChangePasswordAtNextLogon TINYINT(1) NOT NULL DEFAULT 0,
    ConnectionOverrides LONGTEXT NULL,
    ConnectionOverridesCacheID VARCHAR(36) NULL,
    PersonalConnections LONGTEXT NULL,
    PersonalConnectionCacheID VARCHAR(36) NULL,
    CreationDate DATETIME(3) NULL,
    CreatedByUserName VARCHAR(256) NULL,
    CreatedByLoggedUserName VARCHAR(256) NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUserName VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL
) ENGINE=InnoDB;

CREATE TABLE UserSecurity (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    Name VARCHAR(256) NOT NULL,
    UserType INT NOT NULL DEFAULT 0,
    IsAdministrator TINYINT(1) NOT NULL DEFAULT 0,
    IsEnabled TINYINT(1) NOT NULL DEFAULT 1,
    IsLockedOut TINYINT(1) NOT NULL DEFAULT 0,
    FailedPasswordAttemptCount INT NOT NULL DEFAULT 0,
    Departments LONGTEXT NULL,
    SecurityKey LONGTEXT NULL,
    AccountSettings LONGTEXT NULL,
    CanAdd TINYINT(1) NOT NULL DEFAULT 1,
    CanDelete TINYINT(1) NOT NULL DEFAULT 1,
    CanEdit TINYINT(1) NOT NULL DEFAULT 1,
    CustomSecurity LONGTEXT NULL,
    CanAddCredentials TINYINT(1) NULL,
    CanAddDataEntry TINYINT(1) NULL,
    CanEditCredentials TINYINT(1) NULL,
    CanEditDataEntry TINYINT(1) NULL,
    CanDeleteCredentials TINYINT(1) NULL,
    CanDeleteDataEntry TINYINT(1) NULL,
    UPN VARCHAR(256) NULL,
    AuthenticationType INT NULL,
    LoginEmail VARCHAR(256) NULL,
    Repositories LONGTEXT NULL,
    HasAccessRDM TINYINT(1) NOT NULL DEFAULT 1,
    HasAccessPVM TINYINT(1) NOT NULL DEFAULT 1,
    HasAccessWeb TINYINT(1) NOT NULL DEFAULT 1,
    HasAccessWebLogin TINYINT(1) NOT NULL DEFAULT 1,
    HasAccessLauncher TINYINT(1) NOT NULL DEFAULT 1,
    UserLicenceTypeMode INT NOT NULL DEFAULT 0,
    Assigned LONGTEXT NULL,
    CreationDate DATETIME(3) NULL,
    CreatedByUserName VARCHAR(256) NULL,
    CreatedByLoggedUserName VARCHAR(256) NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUserName VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL,
    INDEX IX_UserSecurity_Name (Name),
    CONSTRAINT FK_UserSecurity_UserAccount FOREIGN KEY (ID) REFERENCES UserAccount (ID) ON DELETE CASCADE
) ENGINE=InnoDB;

CREATE TABLE UserProfile (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    UserID CHAR(36) NOT NULL,
    Name VARCHAR(100) NULL,
    FirstName VARCHAR(100) NULL,
    LastName VARCHAR(100) NULL,
    CompanyName VARCHAR(100) NULL,
    Phone VARCHAR(50) NULL,
    Fax VARCHAR(50) NULL,
    State VARCHAR(50) NULL,
    Address VARCHAR(100) NULL,
    CountryCode VARCHAR(5) NULL,
    CountryName VARCHAR(100) NULL,
    GravatarEmail VARCHAR(100) NULL,
    SubscribeToNewsletter TINYINT(1) NOT NULL DEFAULT 0,
    Workphone VARCHAR(50) NULL,
    CellPhone VARCHAR(50) NULL,
    JobTitle VARCHAR(200) NULL,
    Department VARCHAR(200) NULL,
    Serial VARCHAR(256) NULL,
    Culture VARCHAR(15) NULL,
    CreationDate DATETIME(3) NULL,
    INDEX IX_UserProfile_UserID (UserID)
) ENGINE=InnoDB;

CREATE TABLE UserRole (
    UserID CHAR(36) NOT NULL,
    RoleID CHAR(36) NOT NULL,
    IsCustom TINYINT(1) NOT NULL DEFAULT 0,
    IsDomain TINYINT(1) NOT NULL DEFAULT 0,
    CreationDate DATETIME(3) NULL,
    ModifiedDate DATETIME(3) NULL,
    PRIMARY KEY (UserID, RoleID)
) ENGINE=InnoDB;

CREATE TABLE UserInfoHistory (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    UserInfoID CHAR(36) NOT NULL,
    FullName VARCHAR(256) NULL,
    Email VARCHAR(256) NULL,
    Data LONGTEXT NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL,
    INDEX IX_UserInfoHistory_UserInfoID (UserInfoID)
) ENGINE=InnoDB;

CREATE TRIGGER TR_UserAccount_Update AFTER UPDATE ON UserAccount FOR EACH ROW
BEGIN
    INSERT INTO UserInfoHistory (HistoryType, UserInfoID, FullName, Email, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('U', OLD.ID, OLD.FullName, OLD.Email, OLD.Data, OLD.ModifiedDate, OLD.ModifiedUserName, OLD.ModifiedLoggedUserName);
END;

CREATE TRIGGER TR_UserAccount_Delete AFTER DELETE ON UserAccount FOR EACH ROW
BEGIN
    INSERT INTO UserInfoHistory (HistoryType, UserInfoID, FullName, Email, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('D', OLD.ID, OLD.FullName, OLD.Email, OLD.Data, OLD.ModifiedDate, OLD.ModifiedUserName, OLD.ModifiedLoggedUserName);
END;

CREATE TABLE GroupInfo (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    Name VARCHAR(256) NOT NULL,
    Description LONGTEXT NULL,
    Data LONGTEXT NULL,
    CreationDate DATETIME(3) NULL,
    CreatedByUserName VARCHAR(256) NULL,
    CreatedByLoggedUserName VARCHAR(256) NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL
) ENGINE=InnoDB;

CREATE TABLE UserGroupInfo (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    UserInfoID CHAR(36) NOT NULL,
    GroupInfoID CHAR(36) NOT NULL,
    CreationDate DATETIME(3) NULL,
    INDEX IX_UserGroupInfo_UserInfoID (UserInfoID)
) ENGINE=InnoDB;

CREATE TABLE GroupInfoHistory (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    GroupInfoID CHAR(36) NOT NULL,
    Name VARCHAR(256) NULL,
    Description LONGTEXT NULL,
    Data LONGTEXT NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUsername VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL
) ENGINE=InnoDB;

CREATE TRIGGER TR_GroupInfo_Update AFTER UPDATE ON GroupInfo FOR EACH ROW
BEGIN
    INSERT INTO GroupInfoHistory (HistoryType, GroupInfoID, Name, Description, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('U', OLD.ID, OLD.Name, OLD.Description, OLD.Data, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName);
END;

CREATE TRIGGER TR_GroupInfo_Delete AFTER DELETE ON GroupInfo FOR EACH ROW
BEGIN
    INSERT INTO GroupInfoHistory (HistoryType, GroupInfoID, Name, Description, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('D', OLD.ID, OLD.Name, OLD.Description, OLD.Data, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName);
END;

CREATE TABLE Repository (
    ID CHAR(36) NOT NULL PRIMARY KEY,
    Name VARCHAR(256) NOT NULL,
    Description LONGTEXT NULL,
    ImageBytes LONGBLOB NULL,
    ImageName VARCHAR(256) NULL,
    IsAllowedOffline TINYINT(1) NOT NULL DEFAULT 1,
    RepositorySettings LONGTEXT NULL,
    CreationDate DATETIME(3) NULL,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUserName VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL
) ENGINE=InnoDB;

INSERT INTO Repository (ID, Name, IsAllowedOffline, CreationDate) VALUES ('00000000-0000-0000-0000-000000000000', 'Default', 1, UTC_TIMESTAMP(3));

CREATE TABLE UserRoamingSettings (
    UserID CHAR(36) NOT NULL,
    SettingType INT NOT NULL,
    Setting LONGTEXT NULL,
    CacheID VARCHAR(36) NULL,
    CreationDate DATETIME(3) NULL,
    CreatedByUserName VARCHAR(256) NULL,
    CreatedByLoggedUserName VARCHAR(256) NULL,
    ModifiedUserName VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL,
    PRIMARY KEY (UserID, SettingType)
) ENGINE=InnoDB;

CREATE TABLE DataSourceSettingHistory (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ModifiedDate DATETIME(3) NULL,
    ModifiedUserName VARCHAR(256) NULL,
    ModifiedLoggedUserName VARCHAR(256) NULL,
    Data LONGTEXT NULL,
    EventProcessed TINYINT(1) NOT NULL DEFAULT 0
) ENGINE=InnoDB;
"),
        };
    }
}
