using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the current user may do with the entries of the current data source.
    /// </summary>
    public static partial class SecurityManager
    {
        /// <summary>
        /// Whether passwords may be typed into other windows as keystrokes (the password
        /// variables of the commands sent to a session): typing a password shows it, so only
        /// when the data source allows passwords to be shown.
        /// </summary>
        public static bool AllowSendKeyPassword => !RevealPasswordDisabled;

        /// <summary>
        /// The name the current user is known by: the login of the current data source when it
        /// has users of its own (as read by LoadSecurity), else the signed-in account of the
        /// system.
        /// </summary>
        public static string CurrentLoggedUserName => string.IsNullOrEmpty(loggedUserName) ? Environment.UserName : loggedUserName;

        /// <summary>
        /// Whether the current user administers the data source: on a data source with users of
        /// its own, as the user's account says (a login without an account administers it when
        /// it administers the server, or when the data source has no users yet); else the data
        /// source is the local user's, who may see and do everything in it.
        /// </summary>
        public static bool IsAdministrator => isAdministrator;

        /// <summary>
        /// Whether users may change their own password: unless the current user's custom security
        /// is managed on the server.
        /// </summary>
        public static bool IsChangePasswordAllowed => !CustomSecurity.DisableSqlUserManagement;

        /// <summary>
        /// Whether the current user may add entries; false on a read-only data source.
        /// </summary>
        public static bool AllowAdd => !IsDataSourceReadOnly;

        /// <summary>
        /// Whether entries may be moved by dragging them; false on a read-only data source.
        /// </summary>
        public static bool AllowDragAndDrop => !IsDataSourceReadOnly;

        public static bool AllowDelete => !IsDataSourceReadOnly;

        public static bool AllowEdit => !IsDataSourceReadOnly;

        /// <summary>
        /// Whether the user may work from the data source's offline copy: unless the user's custom
        /// security removes it.
        /// </summary>
        public static bool AllowOfflineMode => CustomSecurity.OfflineMode == OfflineMode.NotSet || (CustomSecurity.OfflineMode & OfflineMode.Offline) == OfflineMode.Offline;

        public static bool CanExport => IsAdministrator;

        public static bool CanImport => IsAdministrator && !IsDataSourceReadOnly;

        public static bool CanViewInformations => true;

        /// <summary>
        /// The key that the clear-text password column of a database data source is encrypted
        /// with; empty when the data source keeps no such column.
        /// </summary>
        public static string ConnectionUnsafePassword { get; set; } = string.Empty;

        /// <summary>
        /// The current user's custom security on the current data source; nothing denied and
        /// nothing limited when the data source has no users.
        /// </summary>
        public static Business.Entities.CustomSecurity CustomSecurity { get; set; } = new Business.Entities.CustomSecurity();

        /// <summary>
        /// The user's account on the system.
        /// </summary>
        public static string CurrentWindowsUserName => Environment.UserName;

        /// <summary>
        /// The ID of the current user's account on the current data source; null when it has no
        /// users.
        /// </summary>
        public static Guid? UserInfoID { get; set; }

        private static bool IsDataSourceReadOnly => DataSourceService.DataSource?.IsReadOnly == true;

        /// <summary>
        /// The groups (roles) the user belongs to in the current data source; with includeUser
        /// the user's own ID too, for what is given to the user directly.
        /// </summary>
        public static Guid[] GetUserGroupInfos(Guid userInfoID, bool includeUser)
        {
            var groups = DataSourceService.DataSource?.Security?.GetUserGroupInfos(userInfoID) ?? new Guid[0];
            return includeUser ? groups.Concat(new[] { userInfoID }).ToArray() : groups;
        }

        /// <summary>
        /// Whether an item kept for the security group (none: for everyone) is open to the groups.
        /// </summary>
        public static bool HasAccess(Guid? securityGroup, Guid[] groupIDs)
        {
            return securityGroup == null || securityGroup == Guid.Empty || Array.IndexOf(groupIDs, securityGroup.Value) >= 0;
        }

        /// <summary>
        /// Whether the right is denied for entries of the group: an administrator is never
        /// denied; anyone else is when the group is among the denied ones.
        /// </summary>
        public static bool IsDenied(Guid groupInfoID, bool isAdministrator, Guid[] deniedGroups)
        {
            if (isAdministrator || deniedGroups == null)
            {
                return false;
            }

            return Array.IndexOf(deniedGroups, groupInfoID) >= 0;
        }

        /// <summary>
        /// Whether the current data source forbids showing passwords (its "Disable reveal
        /// password").
        /// </summary>
        public static bool RevealPasswordDisabled => DataSourceService.DataSource?.DisableRevealPassword == true;

        /// <summary>
        /// The ID of the current user in the data source's security; empty when it has none.
        /// </summary>
        public static string UserInfoIDValue => UserInfoID?.ToString() ?? string.Empty;

        /// <summary>
        /// Whether the current user may see the entry's password: never when the data source
        /// forbids it, else when the user may use the entry (administrators always). Unless
        /// showMessage is false, a refusal by the data source is told to the user.
        /// </summary>
        public static bool AllowRevealPassword(Connection connection, bool showMessage = true)
        {
            if (RevealPasswordDisabled)
            {
                if (showMessage)
                {
                    UIService.ShowMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.YouDoNotHaveTheRightToViewThePassword);
                }

                return false;
            }

            return IsAdministrator || SecurityRoleManager.CanExecute(connection);
        }

        public static SecurityResult CanEdit(Connection connection)
        {
            return new SecurityResult(!DataSourceService.DataSource.IsReadOnly);
        }

        /// <summary>
        /// Whether editing is offered at all for the entry.
        /// </summary>
        public static bool EnableEdit(Connection connection)
        {
            return connection != null && DataSourceService.DataSource != null;
        }
    }
}
