/*
 * Builds an HTML fragment that describes the current data source, the logged-in user's rights and
 * the running system. GetHtml works out the user, the combined offline mode and the department
 * filter, then calls the Add* methods in a fixed order. Each method appends its own table to one
 * shared StringBuilder through the DataSourceInformationManager helpers, and all tables sit inside
 * a single wrapping div. Nothing is stored between calls: every value is read at render time from
 * Parent and from static services such as SecurityManager, PolicyManager and DataSourceService.
 * Derived types change labels, values or visible tabs by overriding the virtual members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Base renderer for a data source's information page. Derived types override the virtual
    /// properties to supply server, database and version text or to hide tabs, and override the
    /// Add* methods to change whole sections.
    /// </summary>
    public class InformationSubDataSource : SubDataSource
    {
        private static void AddRemoteDesktopVersionRow(StringBuilder sb)
        {
           
        }
        
        /// <summary>
        /// Optional get data source database
        /// </summary>
        protected virtual string Database
        {
            // Defaults to empty, so the database row shows an empty value unless a derived type
            // supplies a name.
            get { return string.Empty; }
        }

        /// <summary>
        /// Optional get data source database label
        /// </summary>
        protected virtual string DatabaseLabel
        {
            get { return UIResources.lblDatabase; }
        }

        /// <summary>
        /// Optional get data source server name
        /// </summary>
        protected virtual string Server
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Optional get data source server label
        /// </summary>
        protected virtual string ServerLabel
        {
            get { return UIResources.lblServer; }
        }

        /// <summary>
        /// Optional get option of showing general tab
        /// </summary>
        protected virtual bool ShowGeneral
        {
            get { return true; }
        }

        /// <summary>
        /// Optional get option of showing sessions tab
        /// </summary>
        protected virtual bool ShowSessions
        {
            get { return true; }
        }

        /// <summary>
        /// Optional get option of showing custom roles tab
        /// </summary>
        protected virtual bool SupportCustomRoles
        {
            get { return true; }
        }

        /// <summary>
        /// Get data source version
        /// </summary>
        protected virtual string Version
        {
            // Formatted with the invariant culture so the number reads the same on every locale.
            // AddDetails prefixes it with "v1.", so a DatabaseVersion of 42 is shown as "v1.42".
            get { return Parent.DatabaseVersion.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// This function generate a html page to dispolay information for Datasource
        /// </summary>
        public virtual string GetHtml()
        {
            // The result is never null. When offline, the security backend is not queried and a
            // freshly created UserEntity is used. A null from GetUser falls back to the same
            // created entity, so the tab methods can dereference the user without checks.
            UserEntity userEntity = (OfflineManager.IsOffline ? null : Parent.Security.GetUser()) ??  UserEntity.Create();

            // The bitwise AND keeps only the bits that policy, the parent data source, the data
            // source settings and the user's custom security all share. The shown mode is
            // therefore never broader than the most restrictive of the four sources.
            OfflineMode offlineMode = PolicyManager.Policy.OfflineMode & Parent.OfflineMode & DataSourceService.DataSourceSettings.OfflineMode & SecurityManager.CustomSecurity.OfflineMode;
            string offlineFilePath = OfflineManager.OfflineFileName(Parent);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("    <div class=\"MyDataSourceInformation\">");
            
            string department = null;
            // The department value stays null when there are no department filters. AddDetails
            // then skips the root-filter row.
            if (DataSourceService.DataSource.Filters.HasDepartments)
            {
                var dep = DataSourceService.DataSource.Filters.Departments.ToList();
                // Departments given on the command line are marked with a trailing "*" so they can
                // be told apart from configured ones.
                dep.AddRange(DataSourceService.DataSource.Filters.DepartmentCommandLine.Select(s => s + "*"));
                // The names are sorted with the default string comparer and joined with ";". For
                // example, Sales and IT plus command-line HR become "HR*;IT;Sales". Aggregate
                // without a seed throws on an empty sequence, so the list must hold at least one
                // name whenever HasDepartments is true.
                department = dep.OrderBy(s => s).Aggregate((current, next) => current + ";" + next);
            }
            
            // The call order here sets the order of the sections in the page. Each method appends
            // to the same builder and may append nothing.
            AddDetails(sb, offlineMode, offlineFilePath, department);
            AddGeneralTab(userEntity, sb);
            AddSessionsTab(sb);
            AddDataEntriesTab(sb);
            AddCredentialsTab(sb);
            AddGroupsTab(sb, userEntity);
            AddRolesTab(sb, userEntity);
            AddSystemInformationTab(sb, userEntity);
            sb.AppendLine("    </div>");
            
            return sb.ToString();
        }

        /// <summary>
        /// Optional method to add credentials tab to datasource information page
        /// </summary>
        protected virtual void AddCredentialsTab(StringBuilder sb)
        {
            
        }

        /// <summary>
        /// Optional method to add data entries tab to datasource information page
        /// </summary>
        protected virtual void AddDataEntriesTab(StringBuilder sb)
        {
            
        }
        
        /// <summary>
        /// Optional method to add details to datasource information page
        /// </summary>
        protected virtual void AddDetails(StringBuilder sb, OfflineMode offlineMode, string offlineFilePath, string department)
        {
            var dataSource = ConnectionService.DataSource;
            var security = dataSource.Security;
            
            DataSourceInformationManager.AddHeader(sb, UIResources.mnuMyDataSourceInfo);
            DataSourceInformationManager.BeginTable(sb);
            DataSourceInformationManager.AddRow(sb, ServerLabel,  Server);
            DataSourceInformationManager.AddRow(sb, UIResources.gbDataSourceType,  LocalizationService.GetEnumText(dataSource.DataSourceType));
            // The version text is passed as an extra argument next to the database name, not as
            // part of the database value.
            DataSourceInformationManager.AddRow(sb, DatabaseLabel,  Database, "v1." + Version);
            // When the connection is secured, the protocol is suffixed with the localized
            // "secured" text, e.g. "Protocol - Secured"; otherwise only the protocol is shown.
            DataSourceInformationManager.AddRow(sb, UIResources.lblConnectionProtocol, security.IsConnectionSecured ? $"{security.ConnectionProtocol} - {UIResources.lblSecured}" : security.ConnectionProtocol);

            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsDBOwner,  security.IsDatabaseAdministrator);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsSysDBA,  security.IsSystemAdministrator);
            // Both identifiers are upper-cased with the invariant culture so they display
            // consistently.
            DataSourceInformationManager.AddRow(sb, UIResources.lblDataSourceID,  dataSource.ID.ToString().ToUpperInvariant());
            DataSourceInformationManager.AddRow(sb, UIResources.lblDatabaseID,  dataSource.DBID.ToUpperInvariant());
            // Shows the combined offline mode computed in GetHtml, together with the size of this
            // data source's offline file.
            DataSourceInformationManager.AddRow(sb, UIResources.lblOfflineMode, LocalizationService.GetEnumText(offlineMode), FormatManager.FormatFileSize(OfflineManager.OfflineFileSize(Parent)));

            // Four non-breaking spaces indent the rows below so they read as the sources that feed
            // the combined offline mode above.
            const string indent = "&nbsp;&nbsp;&nbsp;&nbsp;";
            DataSourceInformationManager.AddRow(sb, indent + UIResources.lblGroupPolicySettings, indent + LocalizationService.GetEnumText(PolicyManager.Policy.OfflineMode));
            DataSourceInformationManager.AddRow(sb, indent + UIResources.lblDataSourceSettings, indent + LocalizationService.GetEnumText(ConnectionService.DataSourceSettings.OfflineMode));
            DataSourceInformationManager.AddRow(sb, indent + UIResources.lblUserSettings, indent + LocalizationService.GetEnumText(SecurityManager.CustomSecurity.OfflineMode));
         
            // When the parent's own mode is NoPasswordManaged or Off, the configuration row shows
            // the session caching type instead of the offline mode.
            if (Parent.OfflineMode == OfflineMode.NoPasswordManaged || Parent.OfflineMode == OfflineMode.Off)
            {
                DataSourceInformationManager.AddRow(sb, indent + UIResources.lblDataSourceConfig, indent + LocalizationService.GetEnumText(Parent.SessionCachingType));
            }
            else
            {
                DataSourceInformationManager.AddRow(sb, indent + UIResources.lblDataSourceConfig, indent + LocalizationService.GetEnumText(Parent.OfflineMode));
            }

            // The property pattern is true when Repository is null or IsAllowedOffline is true. So
            // a missing repository is shown as allowing offline, and only an explicit false shows
            // disabled.
            string value = Kernel.ConnectionService.DataSource.Repository is not { IsAllowedOffline: false } ? UIResources.lblAllowOffline : BusinessResources.OfflineMode_Disabled;
            
            DataSourceInformationManager.AddRow(sb, indent + UIResources.lblVault, indent + value);

            // Added only when GetHtml found department filters; a null or empty value leaves the
            // row out.
            if (!string.IsNullOrEmpty(department))
            {
                DataSourceInformationManager.AddRow(sb, UIResources.lblRootFilter, department, null, UIResources.lblDepartmentValue_Hint);
            }
            
            DataSourceInformationManager.AddRow(sb, UIResources.lblVault, RepositoryManager.RepositoryName);
            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Optional method to add general tab to datasource information page
        /// </summary>
        protected virtual void AddGeneralTab(UserEntity user, StringBuilder sb)
        {
            // Derived types can turn this off through ShowGeneral, and the page then has no
            // general table.
            if (!ShowGeneral)
            {
                return;
            }
            
            DataSourceInformationManager.BeginTable(sb, UIResources.gbGeneral);
            DataSourceInformationManager.AddRow(sb, UIResources.lblUserName, SecurityManager.CurrentLoggedUserName);
            // The user is non-null when called from GetHtml. In offline mode it is the created
            // placeholder entity, so the full name comes from that entity.
            DataSourceInformationManager.AddRow(sb, UIResources.lblDescription, user.UserAccount.FullName);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsAdministrator,  SecurityManager.IsAdministrator);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowOfflineMode,  SecurityManager.AllowOfflineMode);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowDragAndDrop,  SecurityManager.AllowDragAndDrop);
            DataSourceInformationManager.AddRow(sb, UIResources.lblBackupConfigured,  DataSourceService.DataSource.BackupConfirmed);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCachingMode,  LocalizationService.GetEnumText(DataSourceService.DataSource.SessionCachingType));
            // Only reports whether a backup master key exists, as a boolean; the key itself is
            // never written to the page.
            DataSourceInformationManager.AddRow(sb, UIResources.lblHasMasterKey,  !string.IsNullOrEmpty(DataSourceService.DataSource.BackupMasterkey));
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsAutoRefresh,  DataSourceService.DataSource.IsAutoRefreshSupported);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsTwoFactorConfiguration,  DataSourceService.DataSource.HasTwoFactorConfigured);
            
            // The private vault connection type is meaningful only for that data source type, so
            // the row is added just for it.
            if (DataSourceService.DataSource.DataSourceType == DataSourceType.PrivateVault)
            {
                DataSourceInformationManager.AddRow(sb, UIResources.gbPrivateVault, LocalizationService.GetEnumText(DataSourceService.DataSource.PrivateVaultConnectionType));
            }
            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Optional method to add groups tab to datasource information page
        /// </summary>
        protected virtual void AddGroupsTab(StringBuilder sb, UserEntity user)
        {
            // Produces no output when the data source has no security groups or when the user has
            // none.
            if (Parent.Security.IsSecurityGroupSupported == false)
            {
                return;
            }

            var groups = GroupInfoManager.GetGroupInfos(user.UserSecurity.ID, true);

            if (ArrayUtils.IsNullOrEmpty(groups))
            {
                return;
            }

            DataSourceInformationManager.BeginTable(sb, UIResources.lblSecurityGroups);
            DataSourceInformationManager.AddHeaderRow(sb, new[] { UIResources.gbSecurityGroup, UIResources.gbRights }, "label");

            foreach (var groupInfo in groups)
            {
                // The rights text always starts with View, then adds Add, Edit and Delete in that
                // fixed order. For example, a group allowing add and delete shows "View, Add,
                // Delete".
                var value = UIResources.gbView;

                if (SecurityGroupManager.CanAdd(groupInfo.ID))
                {
                    value = $"{value}, {UIResources.gbAdd}";
                }

                if (SecurityGroupManager.CanEdit(groupInfo.ID))
                {
                    value = $"{value}, {UIResources.gbEdit}";
                }

                if (SecurityGroupManager.CanDelete(groupInfo.ID))
                {
                    value = $"{value}, {UIResources.gbDelete}";
                }

                DataSourceInformationManager.AddRow(sb, new[] { groupInfo.Name, value }, "value", "value");
            }

            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Optional method to add roles tab to datasource information page
        /// </summary>
        protected virtual void AddRolesTab(StringBuilder sb, UserEntity user)
        {
            // Returns early with no output when there is no user, when roles are unsupported, or
            // when the user has no role names.
            if (user == null)
            {
                return;
            }

            if (Parent.Security.IsRoleSupported == false)
            {
                return;
            }

            // Administrators are shown every role. Other users are shown only the roles in their
            // custom security.
            var roleNames = user.UserSecurity.IsAdministrator
                ? RoleManager.GetAllRoleNames()
                : RoleManager.GetRoleNames(SecurityManager.CustomSecurity.CustomRoles);

            if (ArrayUtils.IsNullOrEmpty(roleNames))
            {
                return;
            }

            // Names are stripped of their domain and upper-cased so IsInRole can compare them with
            // role entity names normalized the same way.
            roleNames = roleNames.Select(item => DomainManager.TrimDomain(item).ToUpperInvariant()).ToArray();
            roleNames = ArrayUtils.SortStringArray(roleNames);
            
            var groups = GroupInfoManager.GetAllGroupInfos();
            var roles = Parent.Security.GetRoles();

            // One list is reused for every row and cleared before each row is built.
            List<String> columns = new List<string>();

            DataSourceInformationManager.BeginTable(sb, UIResources.lblRoles);
            DataSourceInformationManager.AddHeaderRow(sb, new[] { UIResources.lblRoleName, UIResources.gbRights }, "label");

            // Roles are listed by name. Those not among the user's normalized role names are
            // skipped.
            foreach (RoleEntity roleEntity in roles.OrderBy(r => r.UserSecurity.Name).ToArray())
            {
                string roleName = roleEntity.UserSecurity.Name;
                if (!IsInRole(roleNames, roleName))
                {
                    continue;
                }

                columns.Clear();
                columns.Add(roleName);

                string value;

                // An administrator role shows only the Administrator label instead of the
                // View/Add/Edit/Delete list.
                if (roleEntity.UserSecurity.IsAdministrator)
                {
                    value = UIResources.gbAdministrator;
                }
                else
                {
                    value = UIResources.gbView;

                    if (roleEntity.UserSecurity.CanAdd)
                    {
                        value = $"{value}, {UIResources.gbAdd}";
                    }

                    if (roleEntity.UserSecurity.CanEdit)
                    {
                        value = $"{value}, {UIResources.gbEdit}";
                    }

                    if (roleEntity.UserSecurity.CanDelete)
                    {
                        value = $"{value}, {UIResources.gbDelete}";
                    }
                }


                columns.Add(value);
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }

                DataSourceInformationManager.AddRow(sb, columns, "value", "value");

                // After each role row comes one indented row per security group. Rights appear in
                // that row only when the group is assigned to this role.
                Guid[] roleGroups = Parent.Security.GetUserGroupInfos(roleEntity.UserSecurity.ID);

                groups = groups.OrderBy(g => g.Name).ToArray();

                var last = groups.LastOrDefault();

                // Every group row except the last carries the extra "first" class. The last group
                // is matched by reference against LastOrDefault.
                string valueClass = "value indent first";

                foreach (var groupInfo in groups)
                {
                    if (groupInfo == last)
                    {
                        valueClass = "value indent";
                    }

                    columns.Clear();

                    // A null group entry is skipped after the list is cleared, so it adds no row.
                    if (groupInfo == null) continue;

                    columns.Add(groupInfo.Name);
                    bool found = FindRoleGroupInfo(roleGroups, groupInfo.ID);
                    // Reset for each group. Groups not assigned to the role, or without a custom
                    // security object, render with an empty rights cell.
                    value = string.Empty;

                    if (found)
                    {
                        var customSecurity = roleEntity.UserSecurity.GetCustomSecurityObject();

                        if (customSecurity != null)
                        {
                            var isAdmin = roleEntity.UserSecurity.IsAdministrator;

                            value = UIResources.gbView;

                            // A right is appended only when SecurityManager reports it is not
                            // denied for this group, given the role's admin flag and its deny
                            // setting.
                            if (SecurityManager.IsDenied(groupInfo.ID, isAdmin, customSecurity.DenyAdd) == false)
                            {
                                value = $"{value}, {UIResources.gbAdd}";
                            }

                            if (SecurityManager.IsDenied(groupInfo.ID, isAdmin, customSecurity.DenyEdit) == false)
                            {
                                value = $"{value}, {UIResources.gbEdit}";
                            }

                            if (SecurityManager.IsDenied(groupInfo.ID, isAdmin, customSecurity.DenyDelete) == false)
                            {
                                value = $"{value}, {UIResources.gbDelete}";
                            }
                        }
                    }

                    columns.Add(value);
                    DataSourceInformationManager.AddRow(sb, columns, valueClass, "value");
                }
            }

            DataSourceInformationManager.EndTable(sb);

            // When custom roles are not supported, a second table lists each normalized role name
            // in a one-column row under the Active Directory groups heading.
            if (!SupportCustomRoles)
            {
                DataSourceInformationManager.BeginTable(sb, UIResources.lblActiveDirectoryGroups);
                roleNames.ForEach(r =>
                {
                    DataSourceInformationManager.AddRow(sb, new[] { r }, "value", "value");
                });
                DataSourceInformationManager.EndTable(sb);
            }
        }

        /// <summary>
        /// Optional method to add sessions tab to datasource information page
        /// </summary>
        protected virtual void AddSessionsTab(StringBuilder sb)
        {
            // ShowSessions lets derived types hide the whole sessions table.
            if (!ShowSessions)
            {
                return;
            }
            
            DataSourceInformationManager.BeginTable(sb, UIResources.lblSessions);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanAddSessions,  SecurityManager.AllowAdd);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanEditSessions,  SecurityManager.AllowEdit);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanDeleteSessions,  SecurityManager.AllowDelete);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCanViewInformation,  SecurityManager.CanViewInformations);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblImportSessions,  SecurityManager.CanImport);
            DataSourceInformationManager.AddRow(sb, UIResources.lblExportSessions,  SecurityManager.CanExport);
            DataSourceInformationManager.AddRow(sb, 3);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowAddEntryInRootFolder,  RootConnectionManager.CanAddInRoot);
            DataSourceInformationManager.EndTable(sb);
        }

        /// <summary>
        /// Optional method to add system information tab to datasource information page
        /// </summary>
        protected virtual void AddSystemInformationTab(StringBuilder sb, UserEntity userEntity)
        {
            string version = SystemService.AssemblyVersion;
            // A null architecture is treated as empty, so the version gets no trailing space or
            // suffix. Otherwise both values are joined with one space.
            var archBit =  SystemService.RunningArchitectureBit ?? "";

            if (!string.IsNullOrEmpty(archBit))
            {
                version = $"{version} {archBit}";
            }            
            
            DataSourceInformationManager.BeginTable(sb, UIResources.lblSystemInformation);
            DataSourceInformationManager.AddRow(sb, UIResources.lblVersion, version);
            AddRemoteDesktopVersionRow(sb);
            DataSourceInformationManager.AddRow(sb, UIResources.lblDotNetFrameworkVersion,  SystemService.DotNetRunTime);
            DataSourceInformationManager.AddRow(sb, UIResources.lblCurrentUser,  SecurityManager.CurrentWindowsUserName);
            DataSourceInformationManager.EndTable(sb);
        }
        
        /// <summary>
        /// Returns false for a null list. Otherwise the value is normalized the same way as the
        /// names at the role-name step, by trimming the domain and upper-casing with the invariant
        /// culture, then compared exactly with each entry.
        /// </summary>
        private static bool IsInRole(IEnumerable<string> array, string value)
        {
            if (array == null)
            {
                return false;
            }
            
            value = DomainManager.TrimDomain(value).ToUpperInvariant();
            
            return array.Any(i => i == value);
        }

        /// <summary>
        /// True when the role's group identifiers contain the given group id.
        /// </summary>
        private bool FindRoleGroupInfo(IEnumerable<Guid> roleGroupInfos, Guid id)
        {
            return roleGroupInfos.Any(g => g == id);
        }
    }
}
