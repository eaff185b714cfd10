using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The account part of a user (or role) of a database data source.
    /// </summary>
    [Serializable]
    public class UserAccountEntity
    {
        public string ConnectionOverrides { get; set; }

        public string Email { get; set; }

        public string FullName { get; set; }

        public Guid ID { get; set; }

        /// <summary>
        /// Whether the user may change the password (not for users who sign in with the Windows
        /// account); worked out when the user is read, not stored.
        /// </summary>
        public bool IsChangePasswordAllowed { get; set; } = true;

        public bool IsOwner { get; set; }

        public bool IsTemplate { get; set; }

        public bool UserMustChangePasswordAtNextLogon { get; set; }

        public static UserAccountEntity ToEntity(DataRow row)
        {
            return new UserAccountEntity
            {
                ID = row.GetGuidField("ID"),
                FullName = row.GetStringField("FullName"),
                IsTemplate = row.GetBoolField("IsTemplate"),
                Email = row.GetStringField("Email"),
                IsOwner = row.GetBoolField("IsOwner"),
                ConnectionOverrides = row.GetStringField("ConnectionOverrides"),
                UserMustChangePasswordAtNextLogon = row.GetBoolField("UserMustChangePasswordAtNextLogon")
            };
        }
    }
}
