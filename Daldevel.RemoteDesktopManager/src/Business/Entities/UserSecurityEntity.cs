using System;
using System.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The security part of a user (UserType 0) or role (UserType 1) of a database data source.
    /// CustomSecurity and the user settings are stored protected with the user's ID.
    /// </summary>
    [Serializable]
    public class UserSecurityEntity
    {
        public string Assigned { get; set; }

        /// <summary>
        /// The stored authentication type (a ServerUserType); null when the row has none.
        /// </summary>
        public int? AuthenticationType { get; set; }

        public bool CanAdd { get; set; } = true;

        public bool CanDelete { get; set; } = true;

        public bool CanEdit { get; set; } = true;

        /// <summary>
        /// The custom security as XML.
        /// </summary>
        public string CustomSecurity { get; set; }

        /// <summary>
        /// Whether the server login goes with the user when it is deleted; Default asks.
        /// </summary>
        public DefaultBoolean DeleteSQLLogin { get; set; } = DefaultBoolean.Default;

        public bool HasAccessLauncher { get; set; } = true;

        public bool HasAccessPVM { get; set; } = true;

        public bool HasAccessRDM { get; set; } = true;

        public bool HasAccessWeb { get; set; } = true;

        public bool HasAccessWebLogin { get; set; } = true;

        public Guid ID { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsLockedOut { get; set; }

        /// <summary>
        /// Whether ServerUserType was guessed rather than read.
        /// </summary>
        public bool IsServerUserTypeAssumed { get; set; }

        public string LoginEmail { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The vaults the user may open, as stored.
        /// </summary>
        public string Repositories { get; set; }

        public ServerUserType ServerUserType { get; set; }

        public string UPN { get; set; }

        public int UserLicenceType { get; set; }

        /// <summary>
        /// The user's settings as XML.
        /// </summary>
        public string UserSettings { get; set; }

        /// <summary>
        /// 0 for a user, 1 for a role.
        /// </summary>
        public int UserType { get; set; }

        /// <summary>
        /// The stored (protected) form of a user's information; null for empty text.
        /// </summary>
        public static string ProtectUserInformation(Guid userID, string value)
        {
            return string.IsNullOrEmpty(value) ? null : EncryptionManager.EncryptBasic(value, userID.ToString());
        }

        public static UserSecurityEntity ToEntity(DataRow row)
        {
            var id = row.GetGuidField("ID");
            return new UserSecurityEntity
            {
                ID = id,
                Name = row.GetStringField("Name"),
                UserType = row.GetIntField("UserType"),
                IsAdministrator = row.GetBoolField("IsAdministrator"),
                IsEnabled = row.GetBoolField("IsEnabled", true),
                IsLockedOut = row.GetBoolField("IsLockedOut"),
                CanAdd = row.GetBoolField("CanAdd", true),
                CanDelete = row.GetBoolField("CanDelete", true),
                CanEdit = row.GetBoolField("CanEdit", true),
                CustomSecurity = UnprotectUserInformation(id, row.GetStringField("CustomSecurity")),
                UserSettings = UnprotectUserInformation(id, row.GetStringField("UserSettings")),
                UPN = row.GetStringField("UPN"),
                ServerUserType = (ServerUserType)row.GetIntField("AuthenticationType"),
                AuthenticationType = row.GetField("AuthenticationType") == null ? (int?)null : row.GetIntField("AuthenticationType"),
                LoginEmail = row.GetStringField("LoginEmail"),
                Repositories = row.GetStringField("Repositories"),
                HasAccessRDM = row.GetBoolField("HasAccessRDM", true),
                HasAccessPVM = row.GetBoolField("HasAccessPVM", true),
                HasAccessWeb = row.GetBoolField("HasAccessWeb", true),
                HasAccessWebLogin = row.GetBoolField("HasAccessWebLogin", true),
                HasAccessLauncher = row.GetBoolField("HasAccessLauncher", true),
                UserLicenceType = row.GetIntField("UserLicenceTypeMode"),
                Assigned = row.GetStringField("Assigned")
            };
        }

        /// <summary>
        /// The readable form of stored information; text that is not protected is returned as it
        /// is.
        /// </summary>
        public static string UnprotectUserInformation(Guid userID, string value)
        {
            if (string.IsNullOrEmpty(value) || value.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                return value;
            }

            return EncryptionManager.DecryptBasic(value, userID.ToString());
        }

        /// <summary>
        /// The custom security read from its XML; an empty one (nothing denied, no role) when
        /// the user has none stored, as the database data sources read its flags directly.
        /// </summary>
        public CustomSecurity GetCustomSecurityObject()
        {
            return string.IsNullOrEmpty(this.CustomSecurity) ? new CustomSecurity() : SerializationManager.LoadObjectFromString<CustomSecurity>(this.CustomSecurity, false) ?? new CustomSecurity();
        }

        public string GetProtectCustomSecurity()
        {
            return ProtectUserInformation(this.ID, this.CustomSecurity);
        }

        public string GetProtectUserSettings()
        {
            return ProtectUserInformation(this.ID, this.UserSettings);
        }
    }
}
