using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Common;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings that a data source keeps for all its users (in its database where it has
    /// one): the security provider of the entries, the permissions, the password templates, the
    /// licences, the offline rule and the time zone.
    /// </summary>
    [Serializable]
    public class DataSourceSettings : IPermissionsProvider
    {
        /// <summary>
        /// Whether $DATA_SOURCE_DOMAIN$ gives the domain the user signed in to the data source
        /// with.
        /// </summary>
        /// <summary>
        /// Whether entries of the private vault may take their credentials from credential
        /// entries of the shared data source.
        /// </summary>
        [DefaultValue(false)]
        public bool AllowCredentialRepositoryInPrivateVault { get; set; }

        [DefaultValue(true)]
        public bool AllowDatasourceDomainVariable { get; set; } = true;

        /// <summary>
        /// Whether $DATA_SOURCE_PASSWORD$ gives the password the user signed in to the data
        /// source with.
        /// </summary>
        [DefaultValue(false)]
        public bool AllowDatasourcePasswordVariable { get; set; }

        /// <summary>
        /// Whether $DATA_SOURCE_USERNAME$ gives the user name the user signed in to the data
        /// source with.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowDatasourceUsernameVariable { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowConnectionStates { get; set; } = true;

        /// <summary>
        /// The database's own identity, made once.
        /// </summary>
        [DefaultValue("")]
        public string DBID { get; set; } = string.Empty;

        /// <summary>
        /// The variables the data source defines for all its users; they win over the user's own.
        /// </summary>
        public DataSourceVariable[] DataSourceVariables { get; set; } = new DataSourceVariable[0];

        /// <summary>
        /// Whether $PASSWORD$ and the other password variables stay unresolved in every entry of
        /// the data source.
        /// </summary>
        [DefaultValue(false)]
        public bool DisablePasswordVariable { get; set; }

        [DefaultValue(false)]
        public bool IsLockedDownByDefault { get; set; }

        /// <summary>
        /// Kept in a column of their own, encrypted; never in the settings' XML.
        /// </summary>
        [XmlIgnore]
        public DataSourceLicense[] Licenses { get; set; } = new DataSourceLicense[0];

        [DefaultValue(OfflineMode.NotSet)]
        public OfflineMode OfflineMode { get; set; } = OfflineMode.NotSet;

        public List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; } = new List<PasswordConfiguration>();

        /// <summary>
        /// How the strength of the passwords typed in the data source is measured.
        /// </summary>
        [DefaultValue(PasswordStrengthCalculator.Zxcvbn)]
        public PasswordStrengthCalculator PasswordStrengthMethod { get; set; } = PasswordStrengthCalculator.Zxcvbn;

        public List<ConnectionPermission> Permissions { get; set; } = new List<ConnectionPermission>();

        [DefaultValue(PromptForOfflinePassword.Automatic)]
        public PromptForOfflinePassword PromptForOfflinePassword { get; set; }

        /// <summary>
        /// Whether opening an entry asks for a comment, written in the connection log (and
        /// whether it may be left empty).
        /// </summary>
        [DefaultValue(false)]
        public bool PromptForOpenConnectionComment { get; set; }

        [DefaultValue(false)]
        public bool OpenConnectionCommentRequired { get; set; }

        /// <summary>
        /// Whether the overview of an entry shows the credentials it resolves (e.g. from a linked
        /// credential entry) rather than its own fields.
        /// </summary>
        public bool ResolveCredentialsInOverview { get; set; }

        public string SecurityProviderName { get; set; }

        public string SecurityProviderSettings { get; set; }

        /// <summary>
        /// The time zone the data source's dates are shown in: the one named by TimeZoneID, or
        /// the machine's own.
        /// </summary>
        [XmlIgnore]
        public TimeZoneInfo SelectedTimeZone
        {
            get
            {
                if (!string.IsNullOrEmpty(this.TimeZoneID))
                {
                    try
                    {
                        return TimeZoneInfo.FindSystemTimeZoneById(this.TimeZoneID);
                    }
                    catch (TimeZoneNotFoundException)
                    {
                    }
                }

                return TimeZoneInfo.Local;
            }
        }

        [DefaultValue("")]
        public string TimeZoneID { get; set; } = string.Empty;

        /// <summary>
        /// A copy to edit: the lists are copied, their items shared.
        /// </summary>
        public DataSourceSettings Clone()
        {
            var clone = (DataSourceSettings)this.MemberwiseClone();
            clone.DataSourceVariables = (this.DataSourceVariables ?? new DataSourceVariable[0]).ToArray();
            clone.Licenses = (this.Licenses ?? new DataSourceLicense[0]).ToArray();
            clone.PasswordConfigurationTemplates = (this.PasswordConfigurationTemplates ?? new List<PasswordConfiguration>()).ToList();
            clone.Permissions = (this.Permissions ?? new List<ConnectionPermission>()).ToList();
            return clone;
        }
    }
}
