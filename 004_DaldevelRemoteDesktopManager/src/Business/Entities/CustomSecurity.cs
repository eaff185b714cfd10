using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a user or role may do beyond the plain rights: the groups where adding, editing or
    /// deleting is denied, the roles given, what may be kept offline, and the user's settings.
    /// </summary>
    [Serializable]
    public class CustomSecurity
    {
        public Guid[] CustomRoles { get; set; } = new Guid[0];

        public Guid[] DenyAdd { get; set; } = new Guid[0];

        public Guid[] DenyDelete { get; set; } = new Guid[0];

        public Guid[] DenyEdit { get; set; } = new Guid[0];

        public OfflineMode OfflineMode { get; set; } = OfflineMode.NotSet;

        /// <summary>
        /// The user's settings as they are stored (XML).
        /// </summary>
        public string UserSettingsValue { get; set; }
    }
}
