/*
 * Holds the SQL Server schema as T-SQL text. Init builds the single-row DatabaseInfo table and
 * AppSettings. Actions pairs each later schema version with a description and a script. Init must
 * run first, and step 300 must run before the other steps, because every later step alters
 * Connections, ConnectionHistory, ConnectionLog, UserAccount or UserSecurity, which only step 300
 * creates. The array is in ascending version order: 300, 306, 307, 397, 398, 410. None of the
 * scripts checks whether its objects already exist, so running one twice fails on the existing
 * tables or columns.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources.MSSQL
{
    /// <summary>
    /// The schema of a SQL Server data source (schema dbo): the start script and the upgrade
    /// steps, numbered by the schema versions that the SQL Server code tests (306: password
    /// format, 307: password change at next logon, 397: vault transfer, 398: licence type mode,
    /// 410: permission changes). Batches are separated by GO lines, which
    /// SQLServerConnectionDataSource.ExecuteScript runs one by one (CREATE TRIGGER must start a
    /// batch). The row versions are rowversion columns, compared with @@DBTS.
    /// </summary>
    public static class SQLServerScripts
    {
        /// <summary>
        /// DatabaseInfo holds one row, ID 1, which is inserted here with DatabaseVersion 0. That
        /// value is below every number in Actions. The row also gets two cache IDs from NEWID, and
        /// they keep their values until something updates the row. The script has no GO line, so it
        /// runs as one batch; this works because it creates only tables. Running it again fails at
        /// the first CREATE TABLE, and its INSERT would also break the primary key on ID 1.
        /// AppSettings is keyed by Name, so each name holds at most one value.
        /// </summary>
        public const string Init = @"
CREATE TABLE dbo.DatabaseInfo (
    ID INT NOT NULL PRIMARY KEY,
    DatabaseVersion INT NOT NULL DEFAULT 0,
    ConnectionCacheID UNIQUEIDENTIFIER NULL,
    IntelligentCacheID UNIQUEIDENTIFIER NULL,
    Settings NVARCHAR(MAX) NULL,
    Licenses NVARCHAR(MAX) NULL,
    DataSourceSettingModifiedUserName NVARCHAR(256) NULL,
    DataSourceSettingModifiedLoggedUserName NVARCHAR(256) NULL
);

INSERT INTO dbo.DatabaseInfo (ID, DatabaseVersion, ConnectionCacheID, IntelligentCacheID) VALUES (1, 0, NEWID(), NEWID());

CREATE TABLE dbo.AppSettings (
    Name NVARCHAR(100) NOT NULL PRIMARY KEY,
    Value NVARCHAR(MAX) NULL
);
";

        /// <summary>
        /// In step 300 the Connections trigger copies each old row from deleted. A row with no
        /// match in inserted was deleted and is stored as 'D'. An updated row is stored as 'U' only
        /// when its Data changed, and NULL counts as different from any text. An update that
        /// touches only other columns adds no history. The UserAccount and GroupInfo triggers log
        /// every update. Deleting a UserAccount row also removes its UserSecurity row through the
        /// cascading key. The filtered index lets many users lack a LoginEmail but stops two from
        /// sharing one. Later steps add NOT NULL columns with DEFAULT 0, so existing rows get 0.
        /// </summary>
        public static readonly DatabaseUpgradeAction[] Actions =
        {
            new DatabaseUpgradeAction(300, "Entries, log, attachments, users, roles and vaults", @"
CREATE TABLE dbo.Connections (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Data NVARCHAR(MAX) NULL,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    Name NVARCHAR(850) NULL,
    ConnectionType INT NULL,
    ConnectionSubType NVARCHAR(100) NULL,
    GroupName NVARCHAR(MAX) NULL,
    Description NVARCHAR(MAX) NULL,
    MetaData NVARCHAR(MAX) NULL,
    CreationDate DATETIME2 NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUsername NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL,
    UnsafePassword NVARCHAR(MAX) NULL,
    RepositoryID UNIQUEIDENTIFIER NULL,
    Version ROWVERSION
);

CREATE INDEX IX_Connections_RepositoryID ON dbo.Connections (RepositoryID);

CREATE TABLE dbo.ConnectionHistory (
    ID INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    ConnectionType INT NULL,
    ConnectionSubType NVARCHAR(100) NULL,
    GroupName NVARCHAR(MAX) NULL,
    Name NVARCHAR(850) NULL,
    Description NVARCHAR(MAX) NULL,
    MetaData NVARCHAR(MAX) NULL,
    Data NVARCHAR(MAX) NULL,
    CreationDate DATETIME2 NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUsername NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL,
    RepositoryID UNIQUEIDENTIFIER NULL,
    AttachmentHistoryID INT NULL,
    Version ROWVERSION
);

CREATE INDEX IX_ConnectionHistory_ConnectionID ON dbo.ConnectionHistory (ConnectionID);
GO
CREATE TRIGGER dbo.TR_Connections_History ON dbo.Connections AFTER UPDATE, DELETE
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ConnectionHistory (HistoryType, ConnectionID, SecurityGroup, ConnectionType, ConnectionSubType, GroupName, Name, Description, MetaData, Data, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID)
    SELECT CASE WHEN i.ID IS NULL THEN 'D' ELSE 'U' END, d.ID, d.SecurityGroup, d.ConnectionType, d.ConnectionSubType, d.GroupName, d.Name, d.Description, d.MetaData, d.Data, d.CreationDate, d.ModifiedDate, d.ModifiedUsername, d.ModifiedLoggedUserName, d.RepositoryID
    FROM deleted d
        LEFT OUTER JOIN inserted i ON i.ID = d.ID
    WHERE i.ID IS NULL OR ISNULL(i.Data, N'') <> ISNULL(d.Data, N'');
END;
GO
CREATE TABLE dbo.ConnectionLog (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Username NVARCHAR(256) NULL,
    MachineName NVARCHAR(256) NULL,
    Message NVARCHAR(MAX) NULL,
    MessageType INT NULL,
    ConnectionName NVARCHAR(512) NULL,
    ConnectionTypeName NVARCHAR(512) NULL,
    ConnectionID UNIQUEIDENTIFIER NULL,
    ConnectionUserName NVARCHAR(256) NULL,
    StartDateTime DATETIME2 NULL,
    EndDateTime DATETIME2 NULL,
    StartDateTimeUTC DATETIME2 NULL,
    EndDateTimeUTC DATETIME2 NULL,
    GroupName NVARCHAR(MAX) NULL,
    Comment NVARCHAR(MAX) NULL,
    LoggedUserName NVARCHAR(256) NULL,
    Prompt NVARCHAR(MAX) NULL,
    TicketNumber NVARCHAR(256) NULL,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    Cost DECIMAL(19, 4) NULL,
    Data NVARCHAR(MAX) NULL,
    UserInfoID UNIQUEIDENTIFIER NULL,
    SupportClose BIT NOT NULL DEFAULT 0,
    CloseMode INT NULL,
    OpenMode INT NULL,
    HostName NVARCHAR(256) NULL,
    Application NVARCHAR(100) NULL,
    Version NVARCHAR(100) NULL,
    IsEmbedded BIT NULL,
    ManualEndDateTime DATETIME2 NULL,
    ManualClosedBy NVARCHAR(256) NULL,
    ClosePrompt NVARCHAR(MAX) NULL,
    ActiveTime INT NULL,
    Status NVARCHAR(50) NULL,
    HasRecording BIT NULL,
    RepositoryID UNIQUEIDENTIFIER NULL,
    IsPrivate BIT NULL,
    CreationDate DATETIME2 NULL
);

CREATE INDEX IX_ConnectionLog_ConnectionID ON dbo.ConnectionLog (ConnectionID);

CREATE TABLE dbo.LogMessage (
    ID INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    Message NVARCHAR(MAX) NULL,
    UserName NVARCHAR(256) NULL,
    Title NVARCHAR(100) NULL,
    Category INT NULL,
    MessageType INT NULL,
    ServerName NVARCHAR(256) NULL,
    UserID NVARCHAR(36) NULL,
    ContextID NVARCHAR(256) NULL,
    RepositoryID UNIQUEIDENTIFIER NULL,
    CreationDate DATETIME2 NULL
);

CREATE TABLE dbo.SessionRecording (
    ID INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    ConnectionLogID UNIQUEIDENTIFIER NULL,
    RecordingType INT NULL,
    FileSize BIGINT NULL,
    ConnectionID UNIQUEIDENTIFIER NULL,
    ItemIndex INT NULL,
    Folder NVARCHAR(512) NULL,
    StartTime NVARCHAR(50) NULL,
    Duration INT NULL,
    HashValue VARBINARY(512) NULL,
    Flags INT NULL,
    StorageType INT NULL,
    CreationDate DATETIME2 NULL
);

CREATE TABLE dbo.Attachment (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    Description NVARCHAR(MAX) NULL,
    Username NVARCHAR(256) NULL,
    CreationDate DATETIME2 NULL,
    Data NVARCHAR(MAX) NULL,
    AttachmentData VARBINARY(MAX) NULL,
    FileSize BIGINT NULL,
    Flags INT NULL,
    IsPrivate BIT NOT NULL DEFAULT 0,
    PrivateSubType NVARCHAR(100) NULL,
    SecurityGroup UNIQUEIDENTIFIER NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUsername NVARCHAR(256) NULL,
    ModifiedLoggedUsername NVARCHAR(256) NULL
);

CREATE INDEX IX_Attachment_ConnectionID ON dbo.Attachment (ConnectionID);

CREATE TABLE dbo.Todo (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    UserInfoID UNIQUEIDENTIFIER NULL,
    Data NVARCHAR(MAX) NULL,
    CreationDate DATETIME2 NULL,
    ModifiedDate DATETIME2 NULL
);

CREATE TABLE dbo.ConnectionState (
    ConnectionID UNIQUEIDENTIFIER NOT NULL,
    State INT NOT NULL,
    Comment NVARCHAR(MAX) NULL,
    UserInfoID NVARCHAR(36) NULL,
    RepositoryID UNIQUEIDENTIFIER NULL,
    CreationDate DATETIME2 NULL,
    PRIMARY KEY (ConnectionID, State)
);

CREATE TABLE dbo.UserAccount (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    FullName NVARCHAR(256) NULL,
    IsTemplate BIT NOT NULL DEFAULT 0,
    Email NVARCHAR(256) NULL,
    IsOwner BIT NOT NULL DEFAULT 0,
    Data NVARCHAR(MAX) NULL,
    UserSettings NVARCHAR(MAX) NULL,
    SecurityKey NVARCHAR(MAX) NULL,
    ResetTwoFactor BIT NOT NULL DEFAULT 0,
    Password NVARCHAR(512) NULL,
    PasswordSalt NVARCHAR(512) NULL,
    ConnectionOverrides NVARCHAR(MAX) NULL,
    ConnectionOverridesCacheID NVARCHAR(36) NULL,
    PersonalConnections NVARCHAR(MAX) NULL,
    PersonalConnectionCacheID NVARCHAR(36) NULL,
    CreationDate DATETIME2 NULL,
    CreatedByUserName NVARCHAR(256) NULL,
    CreatedByLoggedUserName NVARCHAR(256) NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUserName NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL
);

CREATE TABLE dbo.UserSecurity (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(256) NOT NULL,
    UserType INT NOT NULL DEFAULT 0,
    IsAdministrator BIT NOT NULL DEFAULT 0,
    IsEnabled BIT NOT NULL DEFAULT 1,
    IsLockedOut BIT NOT NULL DEFAULT 0,
    FailedPasswordAttemptCount INT NOT NULL DEFAULT 0,
    Departments NVARCHAR(MAX) NULL,
    SecurityKey NVARCHAR(MAX) NULL,
    AccountSettings NVARCHAR(MAX) NULL,
    CanAdd BIT NOT NULL DEFAULT 1,
    CanDelete BIT NOT NULL DEFAULT 1,
    CanEdit BIT NOT NULL DEFAULT 1,
    CustomSecurity NVARCHAR(MAX) NULL,
    CanAddCredentials BIT NULL,
    CanAddDataEntry BIT NULL,
    CanEditCredentials BIT NULL,
    CanEditDataEntry BIT NULL,
    CanDeleteCredentials BIT NULL,
    CanDeleteDataEntry BIT NULL,
    UPN NVARCHAR(256) NULL,
    AuthenticationType INT NULL,
    LoginEmail NVARCHAR(256) NULL,
    Repositories NVARCHAR(MAX) NULL,
    HasAccessRDM BIT NOT NULL DEFAULT 1,
    HasAccessPVM BIT NOT NULL DEFAULT 1,
    HasAccessWeb BIT NOT NULL DEFAULT 1,
    HasAccessWebLogin BIT NOT NULL DEFAULT 1,
    HasAccessLauncher BIT NOT NULL DEFAULT 1,
    Assigned NVARCHAR(MAX) NULL,
    CreationDate DATETIME2 NULL,
    CreatedByUserName NVARCHAR(256) NULL,
    CreatedByLoggedUserName NVARCHAR(256) NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUserName NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL
);

ALTER TABLE dbo.UserSecurity ADD CONSTRAINT FK_UserSecurity_UserAccount FOREIGN KEY (ID) REFERENCES dbo.UserAccount (ID) ON DELETE CASCADE;

CREATE UNIQUE INDEX IX_UserSecurity_LoginEmail ON dbo.UserSecurity (LoginEmail) WHERE LoginEmail IS NOT NULL;

CREATE TABLE dbo.UserProfile (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    UserID UNIQUEIDENTIFIER NOT NULL,
    Name NVARCHAR(100) NULL,
    FirstName NVARCHAR(100) NULL,
    LastName NVARCHAR(100) NULL,
    CompanyName NVARCHAR(100) NULL,
    Phone NVARCHAR(50) NULL,
    Fax NVARCHAR(50) NULL,
    State NVARCHAR(50) NULL,
    Address NVARCHAR(100) NULL,
    CountryCode NVARCHAR(5) NULL,
    CountryName NVARCHAR(100) NULL,
    GravatarEmail NVARCHAR(100) NULL,
    SubscribeToNewsletter BIT NOT NULL DEFAULT 0,
    Workphone NVARCHAR(50) NULL,
    CellPhone NVARCHAR(50) NULL,
    JobTitle NVARCHAR(200) NULL,
    Department NVARCHAR(200) NULL,
    Serial NVARCHAR(256) NULL,
    Culture NVARCHAR(15) NULL,
    CreationDate DATETIME2 NULL
);

CREATE TABLE dbo.UserRole (
    UserID UNIQUEIDENTIFIER NOT NULL,
    RoleID UNIQUEIDENTIFIER NOT NULL,
    IsCustom BIT NOT NULL DEFAULT 0,
    IsDomain BIT NOT NULL DEFAULT 0,
    CreationDate DATETIME2 NULL,
    ModifiedDate DATETIME2 NULL,
    PRIMARY KEY (UserID, RoleID)
);

CREATE TABLE dbo.UserInfoHistory (
    ID INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    UserInfoID UNIQUEIDENTIFIER NOT NULL,
    FullName NVARCHAR(256) NULL,
    Email NVARCHAR(256) NULL,
    Data NVARCHAR(MAX) NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUsername NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL
);

CREATE TABLE dbo.GroupInfo (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(256) NOT NULL,
    Description NVARCHAR(MAX) NULL,
    Data NVARCHAR(MAX) NULL,
    CreationDate DATETIME2 NULL,
    CreatedByUserName NVARCHAR(256) NULL,
    CreatedByLoggedUserName NVARCHAR(256) NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUsername NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL
);

CREATE TABLE dbo.UserGroupInfo (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    UserInfoID UNIQUEIDENTIFIER NOT NULL,
    GroupInfoID UNIQUEIDENTIFIER NOT NULL,
    CreationDate DATETIME2 NULL
);

CREATE TABLE dbo.GroupInfoHistory (
    ID INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    HistoryType CHAR(1) NOT NULL,
    GroupInfoID UNIQUEIDENTIFIER NOT NULL,
    Name NVARCHAR(256) NULL,
    Description NVARCHAR(MAX) NULL,
    Data NVARCHAR(MAX) NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUsername NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL
);

CREATE TABLE dbo.Repository (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(256) NOT NULL,
    Description NVARCHAR(MAX) NULL,
    ImageBytes VARBINARY(MAX) NULL,
    ImageName NVARCHAR(256) NULL,
    IsAllowedOffline BIT NOT NULL DEFAULT 1,
    RepositorySettings NVARCHAR(MAX) NULL,
    CreationDate DATETIME2 NULL,
    ModifiedDate DATETIME2 NULL,
    ModifiedUserName NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL
);

INSERT INTO dbo.Repository (ID, Name, IsAllowedOffline, CreationDate) VALUES ('00000000-0000-0000-0000-000000000000', N'Default', 1, GETUTCDATE());

CREATE TABLE dbo.Subscription (
    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    UserID UNIQUEIDENTIFIER NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1,
    CreationDate DATETIME2 NULL
);

CREATE TABLE dbo.UserRoamingSettings (
    UserID UNIQUEIDENTIFIER NOT NULL,
    SettingType INT NOT NULL,
    Setting NVARCHAR(MAX) NULL,
    CacheID NVARCHAR(36) NULL,
    CreationDate DATETIME2 NULL,
    CreatedByUserName NVARCHAR(256) NULL,
    CreatedByLoggedUserName NVARCHAR(256) NULL,
    ModifiedUserName NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL,
    PRIMARY KEY (UserID, SettingType)
);

CREATE TABLE dbo.DataSourceSettingHistory (
    ID INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    ModifiedDate DATETIME2 NULL,
    ModifiedUserName NVARCHAR(256) NULL,
    ModifiedLoggedUserName NVARCHAR(256) NULL,
    Data NVARCHAR(MAX) NULL,
    EventProcessed BIT NOT NULL DEFAULT 0
);
GO
CREATE TRIGGER dbo.TR_UserAccount_History ON dbo.UserAccount AFTER UPDATE, DELETE
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.UserInfoHistory (HistoryType, UserInfoID, FullName, Email, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    SELECT CASE WHEN i.ID IS NULL THEN 'D' ELSE 'U' END, d.ID, d.FullName, d.Email, d.Data, d.ModifiedDate, d.ModifiedUserName, d.ModifiedLoggedUserName
    FROM deleted d
        LEFT OUTER JOIN inserted i ON i.ID = d.ID;
END;
GO
CREATE TRIGGER dbo.TR_GroupInfo_History ON dbo.GroupInfo AFTER UPDATE, DELETE
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.GroupInfoHistory (HistoryType, GroupInfoID, Name, Description, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    SELECT CASE WHEN i.ID IS NULL THEN 'D' ELSE 'U' END, d.ID, d.Name, d.Description, d.Data, d.ModifiedDate, d.ModifiedUsername, d.ModifiedLoggedUserName
    FROM deleted d
        LEFT OUTER JOIN inserted i ON i.ID = d.ID;
END;
"),
            new DatabaseUpgradeAction(306, "How user passwords are stored", @"
ALTER TABLE dbo.UserAccount ADD PasswordFormat INT NOT NULL DEFAULT 0;
"),
            new DatabaseUpgradeAction(307, "Password change at next logon", @"
ALTER TABLE dbo.UserAccount ADD UserMustChangePasswordAtNextLogon BIT NOT NULL DEFAULT 0;
"),
            new DatabaseUpgradeAction(397, "Vault an entry was transferred from", @"
ALTER TABLE dbo.Connections ADD OriginalRepositoryID UNIQUEIDENTIFIER NULL;
ALTER TABLE dbo.ConnectionHistory ADD OriginalRepositoryID UNIQUEIDENTIFIER NULL;
ALTER TABLE dbo.ConnectionLog ADD OriginalRepositoryID UNIQUEIDENTIFIER NULL;
"),
            new DatabaseUpgradeAction(398, "Licence type mode of users", @"
ALTER TABLE dbo.UserSecurity ADD UserLicenceTypeMode INT NOT NULL DEFAULT 0;
"),
            new DatabaseUpgradeAction(410, "Permission changes of entries", @"
ALTER TABLE dbo.Connections ADD PermissionCacheID UNIQUEIDENTIFIER NULL;
"),
        };
    }
}
