/*
 * Keeps a process-wide registry of $NAME$-style text variables and replaces them in strings and in
 * whole entries. Each variable is a definition whose delegate computes a value from an entry, a
 * mode, a URI flag and an ad hoc flag. The static constructor fills the registry once.
 * ApplyVariables and ResolveDynamicPortVariable serialize an entry to XML text, run it through
 * ReplaceVariables and load a new entry from the result. ReplaceVariables walks the registry
 * through ProcessVariables and the private Replace overloads; a computed value that itself holds $
 * is expanded again through FormatAddhoc until a nesting counter, passed along every call, stops
 * it. FormatGlobal serves text that has no entry, using only definitions flagged for global use,
 * and %NAME% references are expanded through the process environment.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Business;
    using Business.Entities;
    using Business.Options;
    using Daldevel.Utils;

    /// <summary>
    /// Variable Manager
    /// </summary>
    public static class VariableManager
    {
        /// <summary>
        /// Global group name
        /// </summary>
        public const string GlobalGroupName = "Global";
        /// <summary>
        /// Environment variable descriptions filled by RegisterEnvironmentVariables and then only
        /// read, through EnvironmentVariables, which hands out a new array on every call.
        /// </summary>
        private static readonly List<EnvironmentVariableDefinition> environmentVariables = new List<EnvironmentVariableDefinition>();
        /// <summary>
        /// Registry of every definition in registration order. ProcessVariables,
        /// ProcessParentVariables and FormatGlobal walk it in that order, so registration order is
        /// replacement order. Variables exposes it as a new array on each read.
        /// </summary>
        private static readonly List<VariableDefinition> variables = new List<VariableDefinition>();

        /// <summary>
        /// Runs once, before the first use of the class: environment descriptions are registered
        /// first, then every built-in variable. The trailing booleans of AddVariable are visible,
        /// supportAdhoc and, when given, supportGlobal.
        /// </summary>
        static VariableManager()
        {
            RegisterEnvironmentVariables();

            // The lambda's second parameter is the mode, even where it is named parent: in Parent
            // mode NAME yields the parent's NameExpanded, and in every other mode the raw Name.
            AddVariable("NAME", "General", "Returns the session name", new[] { VariableMode.Uri }, (connection, mode, uri, isAddhoc) => mode != VariableMode.Parent ? connection.Name : connection.NameExpanded, true, true);
            // Definitions with the third flag set are also replaced by FormatGlobal, which calls
            // the action with a null entry. Every such action here reads only application, screen,
            // network, clock or environment state and never the connection.
            AddVariable("APPLICATION_PATH", GlobalGroupName, "Returns the application directory", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => Kernel.FileService.ApplicationDirectory, true, true, true);
            AddVariable("REPOSITORY_ID", "General", "Returns the repository ID", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => RepositoryManager.RepositoryID, true, false);
            AddVariable("REPOSITORY_NAME", "General", "Returns the repository name", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => RepositoryManager.RepositoryName, true, false);
            // Work-area and full-screen sizes come from the same destination screen, WorkingArea
            // versus Bounds. They are written as invariant-culture integers such as "1920".
            AddVariable("WORKAREA_WIDTH", GlobalGroupName, "Returns the screen work area width", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetWorkAreaWidth(), true, true, true);
            AddVariable("WORKAREA_HEIGHT", GlobalGroupName, "Returns the screen work area height", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetWorkAreaHeight(), true, true, true);
            AddVariable("FULLSCREEN_WIDTH", GlobalGroupName, "Returns the screen full screen width", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetFullScreenWidth(), true, true, true);
            AddVariable("FULLSCREEN_HEIGHT", GlobalGroupName, "Returns the screen full screen height", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetFullScreenHeight(), true, true, true);
            AddVariable("LOCAL_IP", GlobalGroupName, "Returns the local IP v4 address", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetLocalIP(), true, true, true);
            // Replace invokes an action only when its token occurs in the text, so the public
            // address lookup runs only for text that contains this variable.
            AddVariable("PUBLIC_IP", GlobalGroupName, "Returns the public IP exposed on the Internet", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => GetPublicIP(), true, true, true);
            AddVariable("APPLICATION_USER", GlobalGroupName, "Returns the current data source user", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => SecurityManager.CurrentLoggedUserName, true, true, true);
            AddVariable("DATE", GlobalGroupName, "Returns the current date (short date)", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToShortDateString(), true, true, true);
            // Only '/' and '-' are removed from the culture's short date. Other separators such as
            // '.' or spaces survive, so the result depends on the current culture.
            AddVariable("DATE_TEXT", GlobalGroupName, "Returns the text of the current date using your computer Short Date Format. Ex. January 30th 2013 -> 01302013", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToShortDateString().Replace("/", string.Empty).Replace("-", string.Empty), true, true, true);
            // The pattern is fixed and does not depend on culture: 30 January 2013 gives
            // "20130130".
            AddVariable("DATE_TEXT_ISO", GlobalGroupName, "Returns the current date in a basic ISO 8601 format. Ex. January 30th 2013 -> 20130130", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToString("yyyyMMdd"), true, true, true);
            
            AddVariable("TIME", GlobalGroupName, "Returns the current time (short time)", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToShortTimeString(), true, true, true);
            // "HHmmss" uses a 24-hour clock, so 20:15:30 gives "201530". TIME_TEXT_ISO below uses
            // the same pattern.
            AddVariable("TIME_TEXT", GlobalGroupName, "Returns the current time in a text format to use in a file name. Ex. 8h15 30 -> 081530 (kept for backwards compatibility as the format follows the ISO format as the TIME_TEXT_ISO)", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToString("HHmmss"), true, true, true);
            AddVariable("TIME_TEXT_ISO", GlobalGroupName, "Returns the text of the current time in the basic ISO 8601 format. Ex. 8h15 30 -> 081530", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => DateTime.Now.ToString("HHmmss"), true, true, true);

            AddVariable("MY_MACHINE_NAME", GlobalGroupName, "Returns the current machine name", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => Environment.MachineName, true, true, true);
            // The session user name is returned when the data source has no settings support or
            // its settings allow this variable; otherwise the result is empty. DATA_SOURCE_DOMAIN
            // and DATA_SOURCE_PASSWORD follow the same rule with their own setting.
            AddVariable("DATA_SOURCE_USERNAME", GlobalGroupName, "Returns the current data source username", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => !Kernel.DataSourceService.DataSource.IsDataSourceSettingsSupported || Kernel.DataSourceService.DataSourceSettings.AllowDatasourceUsernameVariable ? Kernel.DataSourceService.CurrentSessionState.UserName : string.Empty, true, true);
            AddVariable("DATA_SOURCE_NAME", GlobalGroupName, "Returns the current data source name", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => Kernel.DataSourceService.DataSource.Name, true, true);

            // This variable and the three profile variables after it share one sequence of guards.
            // No data source or no security object gives an empty string. Any exception from
            // GetUser is swallowed, and a null user also gives an empty string. Only after these
            // checks is the account or profile field read.
            AddVariable("DATA_SOURCE_USERPROFILE_EMAIL", GlobalGroupName, "Returns the current data source user's email", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (Kernel.DataSourceService.DataSource == null)
                {
                    return string.Empty;
                }

                if (Kernel.DataSourceService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity current = null;

                try
                {
                    current = Kernel.DataSourceService.DataSource.Security.GetUser();

                }
                catch
                {
                }


                if (current == null)
                {
                    return string.Empty;
                }

                // Email comes from UserAccount; the first name, last name and phone variables
                // below read UserProfile instead.
                return current.UserAccount.Email;
            }, true, true);

            AddVariable("DATA_SOURCE_USERPROFILE_FIRSTNAME", GlobalGroupName, "Returns the current data source user's first name", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (Kernel.DataSourceService.DataSource == null)
                {
                    return string.Empty;
                }

                if (Kernel.DataSourceService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity current = null;

                try
                {
                    current = Kernel.DataSourceService.DataSource.Security.GetUser();

                }
                catch
                {
                }


                if (current == null)
                {
                    return string.Empty;
                }

                return current.UserProfile.FirstName;
            }, true, true);

            AddVariable("DATA_SOURCE_USERPROFILE_LASTNAME", GlobalGroupName, "Returns the current data source user's last name", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (Kernel.DataSourceService.DataSource == null)
                {
                    return string.Empty;
                }

                if (Kernel.DataSourceService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity current = null;

                try
                {
                    current = Kernel.DataSourceService.DataSource.Security.GetUser();

                }
                catch
                {
                }


                if (current == null)
                {
                    return string.Empty;
                }

                return current.UserProfile.LastName;
            }, true, true);

            AddVariable("DATA_SOURCE_USERPROFILE_PHONE", GlobalGroupName, "Returns the current data source user's phone number", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) =>
            {
                if (Kernel.DataSourceService.DataSource == null)
                {
                    return string.Empty;
                }

                if (Kernel.DataSourceService.DataSource.Security == null)
                {
                    return string.Empty;
                }

                UserEntity current = null;

                try
                {
                    current = Kernel.DataSourceService.DataSource.Security.GetUser();

                }
                catch
                {
                }


                if (current == null)
                {
                    return string.Empty;
                }

                return current.UserProfile.Phone;
            }, true, true);

            AddVariable("DATA_SOURCE_DOMAIN", GlobalGroupName, "Returns the current data source domain", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => !Kernel.DataSourceService.DataSource.IsDataSourceSettingsSupported || Kernel.DataSourceService.DataSourceSettings.AllowDatasourceDomainVariable ? Kernel.DataSourceService.CurrentSessionState.Domain : string.Empty, true, true);
            // The password is held as a secure string and is turned into plain text with
            // FromSecureString only when the settings rule allows it.
            AddVariable("DATA_SOURCE_PASSWORD", GlobalGroupName, "Returns the current data source password", new[] { VariableMode.Global }, (connection, parent, uri, isAddhoc) => !Kernel.DataSourceService.DataSource.IsDataSourceSettingsSupported || Kernel.DataSourceService.DataSourceSettings.AllowDatasourcePasswordVariable ? Kernel.DataSourceService.CurrentSessionState.Password.FromSecureString() : string.Empty, true, true);

            // In the computer-like modes (Computer, Credential and Port, see IsComputer) the value
            // comes from the context entry's GroupDetails.Host. In the other modes it comes from
            // the entry's own Host.
            AddVariable("HOST", "General", "Returns the host name if it's available (server name, ip address...)", new[] { VariableMode.Default, VariableMode.Parent, VariableMode.Computer, VariableMode.Port, VariableMode.Credential }, (connection, mode, uri, isAddhoc) =>
            {
                if (IsComputer(mode))
                {
                    return connection.GroupDetails.Host;
                }

                // A null or empty host is returned as it is.
                if (string.IsNullOrEmpty(connection.Host))
                {
                    return connection.Host;
                }

                var host = connection.Host;
                // A host may embed $NAME$, which Replace fills from NameExpanded. For example,
                // "$NAME$.corp.local" on an entry named web01 gives "web01.corp.local".
                if (host.Contains("$NAME$"))
                {
                    host = Replace(host, "$NAME$", () => connection.NameExpanded);
                }

                return host;
            }, true, true);
            // Takes the host from the same source as HOST and then cuts it at the first dot with
            // GetHostWithoutDomain, so "web01.corp.local" becomes "web01".
            AddVariable("HOST_WITHOUT_DOMAIN", "General", "Returns the host name without the domain if it's available.", new[] { VariableMode.Default, VariableMode.Parent, VariableMode.Computer, VariableMode.Port, VariableMode.Credential }, (connection, mode, uri, isAddhoc) =>
            {
                if (IsComputer(mode))
                {
                    return GetHostWithoutDomain(connection.GroupDetails.Host);
                }
                else
                {
                    if (string.IsNullOrEmpty(connection.Host))
                    {
                        return connection.Host;
                    }

                    var host = connection.Host;
                    if (host.Contains("$NAME$"))
                    {
                        host = Replace(host, "$NAME$", () => connection.NameExpanded);
                    }
                    return GetHostWithoutDomain(host);
                }
            }, true, true);
            // In a computer-like mode a non-empty GroupDetails.IP wins. Otherwise
            // MetaInformation.IP is used when set, and HostIP when it is not.
            AddVariable("IP", "General", "Returns the IP address of the host.", new[] { VariableMode.Default, VariableMode.Parent, VariableMode.Computer, VariableMode.Port, VariableMode.Credential }, (connection, parent, uri, isAddhoc) => IsComputer(parent) && !String.IsNullOrEmpty(connection.GroupDetails.IP) ? connection.GroupDetails.IP : (String.IsNullOrEmpty(connection.MetaInformation.IP) ? connection.HostIP : connection.MetaInformation.IP), true, true);
            AddVariable("MAC", "General", "Returns the MAC address defined", new[] { VariableMode.Default, VariableMode.Parent, VariableMode.Computer, VariableMode.Port, VariableMode.Credential }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.MAC, true, true);
            AddVariable("CUSTOM_FIELD1", "Information", "Returns the custom field 1 value", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField1Value, true, true);
            // With the Linked contact mode, the value is read from the entry found by
            // ContactLinkID, and an unknown ID gives an empty string. Otherwise the entry's own
            // contact user name is used. CONTACT_DOMAIN follows the same pattern.
            AddVariable("CONTACT_USERNAME", "Information", "Returns the contact's username", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) =>
            {
                if (connection.MetaInformation.ContactMode == ContactMode.Linked)
                {
                    var globalContact = Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (globalContact == null)
                    {
                        return string.Empty;
                    }

                    return globalContact.MetaInformation.ContactUsername;
                }
                
                return connection.MetaInformation.ContactUsername;
            }, true, true);
            AddVariable("VPN_USERNAME", "General", "Returns the VPN's username", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.VPN.UserName, true, true);
            // The action yields its own token instead of the password in three cases: the entry
            // disallows password variables, the data source disables them, or the ad hoc flag
            // reaches the action.
            AddVariable("VPN_PASSWORD", "General", "Returns the VPN's password", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => (!connection.AllowPasswordVariable || Kernel.ConnectionService.DataSourceSettings.DisablePasswordVariable) || isAddhoc ? "$VPN_PASSWORD$" : connection.VPN.Password, true, true);
            AddVariable("VPN_DOMAIN", "General", "Returns the VPN's domain", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.VPN.Domain, true, true);
            AddVariable("VPN_HOST", "General", "Returns the VPN's host", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.VPN.Name, true, true);
            AddVariable("CONTACT_DOMAIN", "Information", "Returns the contact's domain", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) =>
            {
                if (connection.MetaInformation.ContactMode == ContactMode.Linked)
                {
                    var globalContact = Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID);
                    if (globalContact == null)
                    {
                        return string.Empty;
                    }

                    return globalContact.MetaInformation.ContactDomain;
                }

                return connection.MetaInformation.ContactDomain;
            }, true, true);
            // Uses the same gate as VPN_PASSWORD. Past the gate, a Linked contact takes
            // ContactPassword from the entry found by ContactLinkID, or an empty string if none is
            // found; otherwise the entry's own contact password is used.
            AddVariable("CONTACT_PASSWORD", "Information", "Returns the contact's password", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => (!connection.AllowPasswordVariable || Kernel.ConnectionService.DataSourceSettings.DisablePasswordVariable) || isAddhoc ? "$CONTACT_PASSWORD$" : (connection.MetaInformation.ContactMode == ContactMode.Linked ? Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID) == null ? String.Empty : Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID).MetaInformation.ContactPassword : connection.MetaInformation.ContactPassword), true, true);
            AddVariable("VIRTUAL_MACHINE_ID", "Information", "Returns the virtual machine's name", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.VirtualMachineName, true, false);
            // Registered through the short AddVariable overload, so it is visible, not available
            // ad hoc and not global.
            AddVariable("VIRTUAL_MACHINE_TYPE", "Information", "Returns the virtual machine's type", new[] { VariableMode.Default }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.VirtualMachineType);
            AddVariable("SERIAL", "Information", "Returns the serial number in the invoice tab", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.SerialNumber, true, false);
            AddVariable("SERVICE_TAG", "Information", "Returns the service tag field located information tab", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.ServiceTag, true, false);
            // KEYWORDS and TAGS both return MetaInformation.Keywords.
            AddVariable("KEYWORDS", "Information", "Returns the tags (legacy)", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.Keywords, true, true);
            AddVariable("TAGS", "Information", "Returns the tags ", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.Keywords, true, true);
            AddVariable("MACRO_PASSWORD", "General", "Returns the typing macro password", new[] { VariableMode.Default, VariableMode.Parent }, (connection, parent, uri, isAddhoc) => connection.Events.AfterConnectionTypingMacroPassword, true, false);
            AddVariable("TOOL_PASSWORD", "Tool", "Returns the tool password", new[] { VariableMode.Default, VariableMode.Parent }, (connection, parent, uri, isAddhoc) =>
            {
                // TOOL_PASSWORD returns its own token when the entry or the data source disallows
                // password variables; unlike the VPN and contact passwords it ignores the ad hoc
                // flag.
                if (!connection.AllowPasswordVariable || Kernel.ConnectionService.DataSourceSettings.DisablePasswordVariable)
                {
                    return "$TOOL_PASSWORD$";
                }

                // PrepareToolVariables may hand back a different Connection, so the prepared value
                // is read from its return value and not from the lambda's original argument.
                connection = PrepareToolVariables(connection);

                return connection.Tools.PreparedPassword;
            }, true, false);
            AddVariable("TOOL_DOMAIN", "Tool", "Returns the tool domain", new[] { VariableMode.Default, VariableMode.Parent }, (connection, parent, uri, isAddhoc) =>
            {
                connection = PrepareToolVariables(connection);

                return connection.Tools.PreparedDomain;
            }, true, false);
            AddVariable("TOOL_USERNAME", "Tool", "Returns the tool user name", new[] { VariableMode.Default, VariableMode.Parent }, (connection, parent, uri, isAddhoc) =>
            {
                connection = PrepareToolVariables(connection);

                return connection.Tools.PreparedUserName;
            }, true, false);
            AddVariable("CUSTOM_FIELD2", "Information", "Returns the custom field 2 value", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField2Value, true, true);
            AddVariable("CUSTOM_FIELD3", "Information", "Returns the custom field 3 value", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField3Value, true, true);
            AddVariable("CUSTOM_FIELD4", "Information", "Returns the custom field 4 value", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField4Value, true, true);
            AddVariable("CUSTOM_FIELD5", "Information", "Returns the custom field 5 value", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.CustomField5Value, true, true);
            // When ContactLinkID is set and resolves to an entry, that linked entry's email is
            // used. An empty or unresolved link falls back to the entry's own email.
            // INFORMATION_COMPANY applies the same rule.
            AddVariable("INFORMATION_EMAIL", "Information", "Returns the information email", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => String.IsNullOrEmpty(connection.MetaInformation.ContactLinkID) == false && Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID) != null ? Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID).MetaInformation.Email : connection.MetaInformation.Email, true, false);
            AddVariable("INFORMATION_COMPANY", "Information", "Returns the information Company", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => String.IsNullOrEmpty(connection.MetaInformation.ContactLinkID) == false && Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID) != null ? Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID).MetaInformation.Company : connection.MetaInformation.Company, true, true);
            AddVariable("INFORMATION_IP", "Information", "Returns the information IP", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.IP, true, true);
            AddVariable("DOMAIN", "General", "Returns the domain found in the configured credentials", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => Kernel.ConnectionTypeService.GetHostDomain(connection, !isAddhoc), true, true);
            AddVariable("INFORMATION_MACHINE_NAME", "Information", "Returns the information machine name", new[] { VariableMode.Uri }, (connection, parent, uri, isAddhoc) => connection.MetaInformation.MachineName, true, true);
            // A positive HostPort is written in invariant culture, so 3389 gives "3389". Zero or a
            // negative port gives an empty string.
            AddVariable("PORT", "General", "Returns the host port if it's available (server name, ip addess...)", new[] { VariableMode.Default, VariableMode.Parent }, (connection, parent, uri, isAddhoc) =>
            {
                var number = connection.HostPort;
                return number > 0 ? number.ToString(CultureInfo.InvariantCulture) : String.Empty;
            }, true, true);
            AddVariable("HOST_WITH_PORT", "General", "Returns the host including the port if it's available", new[] { VariableMode.Default, VariableMode.Parent }, (connection, parent, uri, isAddhoc) => connection.HostWithPort, true, true);
            AddVariable("CURRENT_CLIPBOARD", "General", "Returns the current clipboard content", new[] { VariableMode.Uri }, (connection, mode, uri, isAddhoc) => Kernel.ClipboardService.GetText(), true, true);
            AddVariable("APPLICATION_NAME", "General", "Returns the application name", new[] { VariableMode.Uri }, (connection, mode, uri, isAddhoc) => Kernel.ApplicationService.ApplicationName, true, true);

            AddVariable("REMOTE_MANAGEMENT_SERVER", "General", "Returns the Remote Management Server url (if configured)", new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) => connection.MetaInformation.ServerRemoteManagementUrl, true, false);
            AddVariable("REMOTE_MANAGEMENT_SERVER_HOST", "General", "Returns the host part of the Remote Management Server url (if configured)", new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) =>
            {
                Uri server;
                return Uri.TryCreate(connection.MetaInformation.ServerRemoteManagementUrl, UriKind.Absolute, out server) ? server.Host : string.Empty;
            }, true, false);

            AddVariable("ONE_TIME_PASSWORD", "General", "Returns a timed one time password", new[] { VariableMode.Default }, (connection, mode, uri, isAddhoc) =>
            {
                // These defaults apply when no source supplies settings: a 30-second step, six
                // digits and SHA-1. A key that is still empty at the end means no code is
                // produced.
                var key = string.Empty;
                var timeStep = 30;
                var size = OTPCodeSize.Six;
                var hash = OTPHashAlgorithm.Sha1;

                // A credential entry of the OTP secret-key type supplies its own key and settings.
                // An empty key there returns an empty string at once.
                if (connection.ConnectionType == ConnectionType.Credential && connection.Credentials.CredentialType == CredentialResolverConnectionType.OTPSecretKey)
                {
                    if (string.IsNullOrEmpty(connection.Credentials.OTPKey))
                    {
                        return string.Empty;
                    }

                    key = connection.Credentials.OTPKey;
                    timeStep = connection.Credentials.OTPTimeStep;
                    hash = connection.Credentials.OTPHashAlgorithm;
                    size = connection.Credentials.OTPCodeSize;
                }

                // Web data entries and web browser entries check a referenced OTP credential
                // first. If its ID is set but no entry is found, the result is empty. An inline
                // key is consulted only when no credential ID is set.
                if ((connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.HasType(DataEntryConnectionType.Web)) || connection.ConnectionType == ConnectionType.WebBrowser)
                {
                    var myWebConnection = connection.AsWebConnection();

                    if (!string.IsNullOrEmpty(myWebConnection.OTPCredentialId))
                    {
                        var globalContact = Kernel.ConnectionService.FindConnection(myWebConnection.OTPCredentialId);
                        if (globalContact == null)
                        {
                            return string.Empty;
                        }

                        key = globalContact.Credentials.OTPKey;
                        timeStep = globalContact.Credentials.OTPTimeStep;
                        hash = globalContact.Credentials.OTPHashAlgorithm;
                        size = globalContact.Credentials.OTPCodeSize;
                    }
                    else if (!string.IsNullOrEmpty(myWebConnection.OTPKey))
                    {
                        key = myWebConnection.OTPKey;
                        timeStep = myWebConnection.OTPTimeStep;
                        hash = myWebConnection.OTPHashAlgorithm;
                        size = myWebConnection.OTPCodeSize;
                    }
                }

                if (string.IsNullOrEmpty(key))
                {
                    return string.Empty;
                }

                // OtpHelper.Generate receives the chosen key, step, hash and code size, and only
                // its Code is returned.
                return OtpHelper.Generate(key, timeStep, hash, size).Code;
            }, true, true);
        }

        /// <summary>
        /// Environment variables
        /// </summary>
        public static EnvironmentVariableDefinition[] EnvironmentVariables => environmentVariables.ToArray();

        /// <summary>
        /// Host parent variable
        /// </summary>
        public static string HostParentVariable => "$PARENT_HOST$";

        /// <summary>
        /// Host variable
        /// </summary>
        public static string HostVariable => "$HOST$";

        /// <summary>
        /// Host without domain variable
        /// </summary>
        public static string HostWithoutDomainVariable => "$HOST_WITHOUT_DOMAIN$";

        /// <summary>
        /// Password parent variable
        /// </summary>
        public static string PasswordParentVariable => "$PARENT_PASSWORD$";

        /// <summary>
        /// REMOTE_MANAGEMENT_SERVER_HOST variable
        /// </summary>
        public static string RemoteManagementServerHostVariable => "$REMOTE_MANAGEMENT_SERVER_HOST$";

        /// <summary>
        /// User name parent variable
        /// </summary>
        public static string UserNameParentVariable => "$PARENT_USERNAME$";

        /// <summary>
        /// User name variable
        /// </summary>
        public static string UserNameVariable => "$USERNAME$";

        /// <summary>
        /// Variables
        /// </summary>
        public static VariableDefinition[] Variables => variables.ToArray();


        /// <summary>
        /// Add custom variable
        /// </summary>
        public static VariableDefinition AddCustomVariable(string name, string groupName, string description, VariableMode[] supportedMode, ProcessVariableAction action, bool visible, bool supportAdhoc, bool checkForDuplicateName)
        {
            // Names are compared exactly and case-sensitively against all registered definitions,
            // built-in ones included. A duplicate returns null and nothing is added.
            if (checkForDuplicateName && variables.Any(definition => definition.Name == name))
            {
                return null;
            }

            // Custom definitions are never flagged global, so FormatGlobal skips them.
            var variableDef = new VariableDefinition(name, groupName, description, supportedMode, action, visible, supportAdhoc, false);
            variables.Add(variableDef);
            return variableDef;
        }

        /// <summary>
        /// Add variable
        /// </summary>
        public static VariableDefinition AddVariable(string name, string groupName, string description, VariableMode[] supportedMode, ProcessVariableAction action)
        {
            // Short form: the definition is visible, not available ad hoc and not global.
            return AddVariable(name, groupName, description, supportedMode, action, true, false);
        }

        /// <summary>
        /// Add variable
        /// </summary>
        public static VariableDefinition AddVariable(string name, string groupName, string description, VariableMode[] supportedMode, ProcessVariableAction action, bool visible, bool supportAdhoc, bool supportGlobal = false)
        {
            // New definitions are appended, so they are replaced after every definition registered
            // before them.
            var variableDef = new VariableDefinition(name, groupName, description, supportedMode, action, visible, supportAdhoc, supportGlobal);
            variables.Add(variableDef);
            return variableDef;
        }

        /// <summary>
        /// Apply variables
        /// </summary>
        public static Connection ApplyVariables(bool isUri, bool isAddhoc, Connection connection, int nesting = 0)
        {
            if (connection == null)
            {
                return null;
            }

            // The whole entry is serialized so that every serialized field is replaced in one
            // pass. AddOn.Properties is handled on its own because it is assigned back after
            // deserialization.
            var xmlFile = SerializationManager.SaveObjectToString(connection);
            var properties = connection.AddOn.Properties;

            // When neither the serialized text nor the properties contain $ or %, the same
            // instance is returned. Otherwise the caller gets a new deserialized object, so
            // callers must not rely on object identity.
            if (!xmlFile.Contains("$") && !xmlFile.Contains("%") && !properties.Contains("$") && !properties.Contains("%"))
            {
                return connection; //no changes
            }

            // Captured before the string round trip and restored onto the new object, so whatever
            // ConnectionSubData holds from the original carries over.
            var subData = new ConnectionSubData(connection);

            // Both passes start at nesting + 1 and resolve passwords. The depth cap in
            // ReplaceVariables still lets values that contain further tokens be expanded two
            // levels deep.
            var newProperties = ReplaceVariables(properties, isUri, isAddhoc, connection, nesting + 1, true);

            xmlFile = ReplaceVariables(xmlFile, isUri, isAddhoc, connection, nesting + 1, true);

            // A failed load yields null rather than the original entry.
            var tmp = SerializationManager.LoadObjectFromString<Connection>(xmlFile);

            if (tmp == null)
            {
                return null;
            }

            // Properties are set after Restore, so the returned entry carries the replaced
            // properties.
            subData.Restore(tmp);
            tmp.AddOn.Properties = newProperties;

            return tmp;
        }

        /// <summary>
        /// Container variables
        /// </summary>
        public static bool ContainsVariable(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Any $ or % counts, even a lone one as in "50%", so true only means a replacement
            // pass may change something.
            return text.Contains("$") || text.Contains("%");
        }

        /// <summary>
        /// Dump variables
        /// </summary>
        public static void DumpVariables()
        {
            // Writes Variables.csv to the temp folder. For each VariableMode except Uri and IPv6
            // it lists the names and descriptions from GetVariablesForMode, then adds the
            // environment variable examples.
            var csv = new Csv();

            csv.AddRow("GroupName", "Name", "Description");

            foreach (VariableMode variableMode in Enum.GetValues(typeof(VariableMode)))
            {
                switch (variableMode)
                {
                    case VariableMode.Uri:
                        //do not show uri variables in the Variables.csv file
                        continue;
                    case VariableMode.IPv6:
                        //this is no variable, but a representation of the IPv6. do not show in the Variables.csv file
                        continue;
                }

                foreach (var variable in GetVariablesForMode(variableMode))
                {
                    // The mode name fills the GroupName column.
                    csv.AddRow(variableMode.ToString(), variable.Key, variable.Value);
                }
            }

            foreach (var environmentVariableDefinition in EnvironmentVariables)
            {
                csv.AddRow("EnvironmentVariable", environmentVariableDefinition.Name, environmentVariableDefinition.Example);
            }


            csv.WriteToFile(Path.Combine(Path.GetTempPath(), "Variables.csv"));
        }

        /// <summary>
        /// Edit custom variable
        /// </summary>
        public static OptionVariable EditCustomVariableOption(OptionVariable variable)
        {
            return EditCustomVariableOption(variable, null);
        }

        /// <summary>
        /// Edit custom variable
        /// </summary>
        public static OptionVariable EditCustomVariableOption(OptionVariable variable, OptionVariable[] referenceOptionVariables)
        {
            return null;
        }

        /// <summary>
        /// Expand Environment Variables
        /// </summary>
        public static string ExpandEnvironmentVariables(string value)
        {
            try
            {
                // Names that are not set are left untouched in the text. An exception, such as the
                // one for null input, is logged at debug level and the input is returned
                // unchanged.
                return Environment.ExpandEnvironmentVariables(value);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return value;
            }
        }

        /// <summary>
        /// Expand variables
        /// </summary>
        public static string ExpandVariables(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Environment references are expanded before FormatGlobal runs, so $-tokens that
            // appear inside an environment variable's value are replaced as well.
            return FormatGlobal(ExpandEnvironmentVariables(value));
        }

        /// <summary>
        /// Format add hoc
        /// </summary>
        public static string FormatAddhoc(string str, bool isUri, Connection connection, int nesting = 0)
        {
            // Calls the full ReplaceVariables with the ad hoc flag set. That skips definitions
            // without ad hoc support, the $PASSWORD$ and $PARENT_PASSWORD$ steps, and environment
            // expansion. Replace also comes through here to expand values that contain $.
            return ReplaceVariables(str, isUri, true, connection, nesting);
        }

        /// <summary>
        /// Format global
        /// </summary>
        public static string FormatGlobal(string value)
        {
            // Only $ is checked. Text holding nothing but %-references is returned as is, since
            // environment expansion is not part of this method.
            if (string.IsNullOrEmpty(value) || !value.Contains("$"))
            {
                return value;
            }

            value = ReplaceDeprecatedVariables(value);

            // Data source variables come first, then option variables, then global definitions, so
            // a token inserted by an earlier step can still be matched by a later one.
            foreach (var datasourceVariable in Kernel.DataSourceService.DataSourceSettings.DataSourceVariables)
            {
                if (string.IsNullOrEmpty(datasourceVariable.Name)
                || string.IsNullOrEmpty(datasourceVariable.Value))
                {
                    continue;
                }

                var variable = datasourceVariable; //to prevent access to modified closure
                value = Replace(value, datasourceVariable.Name, () => variable.Value);
            }

            foreach (var optionVariable in Kernel.OptionService.Options.VariablesArray)
            {
                // An entry is skipped when its SafeValue is empty, but Value is what gets
                // inserted.
                if (string.IsNullOrEmpty(optionVariable.Name)
                    || string.IsNullOrEmpty(optionVariable.SafeValue))
                {
                    continue;
                }

                var variable = optionVariable; //to prevent access to modified closure

                value = Replace(value, optionVariable.Name, () => variable.Value);
            }

            foreach (var variable in variables)
            {
                if (variable.SupportGlobal)
                {
                    // Global definitions are called with a null entry, Default mode, no URI flag
                    // and no ad hoc flag, at nesting 0. A result containing $ goes to FormatAddhoc
                    // with that null entry, which returns it unchanged.
                    value = Replace(value, variable.GetVariableName(VariableMode.Default), variable.Action, null, VariableMode.Default, false, false, 0);
                }
            }

            return value;
        }

        /// <summary>
        /// Format URI
        /// </summary>
        public static string FormatUri(string str, Connection connection)
        {
            // Runs in URI mode, not ad hoc, with passwords resolved, so $GROUP$ and $ROOT_GROUP$
            // get forward slashes.
            return ReplaceVariables(str, true, false, connection, 0, true);
        }

        /// <summary>
        /// Default variables
        /// </summary>
        public static Dictionary<string, string> GetDefaultVariables()
        {
            // A description table only. These tokens are replaced by fixed steps in
            // ReplaceVariables, and $DYNAMIC_PORT$ only when resolveDynamicPort is set, not by
            // registered definitions. GetVariablesForMode lists them under Default.
            return new Dictionary<string, string>
            {
                {"$QUICK_CONNECT$", "This variable is replaced by the quick connect value"},
                {"$USERNAME$", "Return the user name found in the configured credentials"},
                {"$PASSWORD$", "This variable is replaced by the password. It's only available when enabled in the security options"},
                {"$SESSION_ID$", "Return the current session id (guid)"},
                {"$DATA_SOURCE_ID$", "Return the data source id for the current session"},
                {"$MACHINE_DOMAIN$", "Return the machine domain configured in the information"},
                {"$DYNAMIC_PORT$", "Return the dynamic port used when the entry uses an SSH VPN with a dynamic port set up"}
            };
        }

        /// <summary>
        /// Get host without domain
        /// </summary>
        public static string GetHostWithoutDomain(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return string.Empty;
            }

            var parts = host.Split(new[] { "." }, StringSplitOptions.None);
            if (!parts.Any())
            {
                return host;
            }

            var name = parts[0];
            if (string.IsNullOrEmpty(name))
            {
                return host;
            }

            return name;

        }

        /// <summary>
        /// Linked credentials variables
        /// </summary>
        public static Dictionary<string, string> GetLinkedOwnerVariables()
        {
            // Descriptions for the tokens that ResolveLinkedOwnerVariables replaces.
            // GetVariablesForMode does not add them.
            return new Dictionary<string, string>
            {
                {"$LINKED_OWNER_NAME$",  "Return the name of the connection using this entry"},
                {"$LINKED_OWNER_GROUP$", "Return the group of the connection using this entry"},
                {"$LINKED_OWNER_HOST$",  "Return the host of the connection using this entry"},
                {"$LINKED_OWNER_ROOT_GROUP$",  "Return the root group of the connection using this entry"},
            };
        }

        /// <summary>
        /// Parent variables
        /// </summary>
        public static Dictionary<string, string> GetParentVariables()
        {
            // GetVariablesForMode lists these under Parent mode. The tokens themselves are
            // replaced by ReplaceVariables and ReplaceParentVariables.
            return new Dictionary<string, string>
            {
                {"$PARENT_USERNAME$", "Return the user name from the parent configured credentials"},
                {"$PARENT_PASSWORD$", "Return the password from the parent configured credentials. It's only available when enabled in the parent advanced options"},
                {"$PARENT_SESSION_ID$", "Return the parent session id (guid)"}
            };
        }

        /// <summary>
        /// Get variables
        /// </summary>
        public static Dictionary<string, string> GetVariablesForMode(VariableMode variableMode)
        {
            // Keys are formatted names, and Dictionary.Add throws ArgumentException on a repeated
            // key. Two definitions that format to the same name for a mode, or one that matches a
            // fixed default or parent entry, make this method throw.
            var values = new Dictionary<string, string>();

            foreach (VariableDefinition variableDefinition in Variables)
            {
                if (variableDefinition.IsSupportedMode(variableMode))
                {
                    values.Add(variableDefinition.GetFormatedName(variableMode), variableDefinition.Description);
                }
            }

            //Add common variable
            if (variableMode == VariableMode.Default)
            {
                foreach (var defaultVariable in GetDefaultVariables())
                {
                    values.Add(defaultVariable.Key, defaultVariable.Value);
                }
            }

            if (variableMode == VariableMode.Parent)
            {
                foreach (var parentVariable in GetParentVariables())
                {
                    values.Add(parentVariable.Key, parentVariable.Value);
                }
            }

            return values;
        }

        /// <summary>
        /// Container import variables
        /// </summary>
        public static bool HasImportVariables(string value)
        {
            // Only $HOST$ counts as an import variable. Null is read as empty and gives false.
            return StringUtils.NullToEmpty(value).Contains(HostVariable);
        }

        /// <summary>
        /// Container variables
        /// </summary>
        public static bool HasVariables(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return value.Contains("$") || value.Contains("%");
        }

        /// <summary>
        /// Replace import variables
        /// </summary>
        public static string ReplaceImportVariables(string value, string computer)
        {         
            // Replaces every $HOST$ with the given computer name, passed through XmlEncode. The
            // value must not be null, because Replace calls Contains on it.
            return Replace(value, HostVariable, () => computer);
        }

        /// <summary>
        /// Replace parent variables
        /// </summary>
        public static string ReplaceParentVariables(string value, Connection connection, bool isAddhoc)
        {
            // A null entry or empty text is returned unchanged. The parent is looked up only if a
            // $PARENT_ token is present.
            if (connection == null || string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Contains("$PARENT_"))
            {
                // With no parent found, ProcessParentVariables returns the text unchanged and the
                // blocks below are skipped, so the $PARENT_ tokens stay in place.
                var parent = Kernel.ConnectionService.FindParent(connection);

                // Registered definitions in Parent mode go first, starting at nesting 0; the fixed
                // parent tokens follow.
                value = ProcessParentVariables(value, connection, parent, isAddhoc, 0);

                // As in ReplaceVariables, this parent password replacement is skipped when
                // isAddhoc is set.
                if (parent != null && parent.AllowPasswordVariable && !Kernel.ConnectionService.DataSourceSettings.DisablePasswordVariable && !isAddhoc)
                {
                    value = Replace(value, PasswordParentVariable, () => Kernel.ConnectionService.ExtractPassword(parent, true));
                }

                if (parent != null)
                {
                    if (value.Contains(UserNameParentVariable))
                    {
                        // Ad hoc calls take the parent's stored HostUserName directly; other calls
                        // get the user name from ExtractUserName.
                        if (isAddhoc)
                        {
                            value = Replace(value, UserNameParentVariable, () => parent.HostUserName);
                        }
                        else
                        {
                            value = Replace(value, UserNameParentVariable, () => Kernel.ConnectionService.ExtractUserName(parent, true));
                        }
                    }

                    // Unlike ReplaceVariables, this method also fills $PARENT_HOST$ and
                    // $PARENT_DOMAIN$ from the parent's Host and HostDomain.
                    value = Replace(value, HostParentVariable, () => parent.Host);
                    value = Replace(value, "$PARENT_DOMAIN$", () => parent.HostDomain);
                    value = Replace(value, "$PARENT_SESSION_ID$", () => parent.ID.ToString());
                }
            }

            return value;
        }

        /// <summary>
        /// Container variables
        /// </summary>
        public static string ReplaceVariables(string value, Connection connection, int nesting = 0, bool resolvePassword = true)
        {
            if (connection == null)
            {
                return value;
            }

            // Runs without URI mode and not ad hoc.
            return ReplaceVariables(value, false, false, connection, nesting, resolvePassword);
        }

        /// <summary>
        /// Container variables in a text kept in the data source's format (an entry or section
        /// saved as XML by SerializationManager): with escapeDataSource each variable is replaced
        /// inside the text of the document's elements and attributes, so that a value holding
        /// &lt; or &amp; keeps the document well formed. Text that is not XML is replaced as it is.
        /// </summary>
        public static string ReplaceVariables(string value, Connection connection, bool escapeDataSource)
        {
            // Without the escape request, an entry, non-empty text or a $, the text goes through
            // the plain overload.
            if (!escapeDataSource || connection == null || string.IsNullOrEmpty(value) || !value.Contains("$"))
            {
                return ReplaceVariables(value, connection);
            }

            System.Xml.Linq.XDocument document;
            try
            {
                // Whitespace is preserved, so text nodes and layout come back as parsed.
                document = System.Xml.Linq.XDocument.Parse(value, System.Xml.Linq.LoadOptions.PreserveWhitespace);
            }
            catch (System.Xml.XmlException)
            {
                // Text that does not parse as XML is replaced as a plain string.
                return ReplaceVariables(value, connection);
            }

            // Only text nodes and attributes that contain $ are visited. Each goes through the
            // plain overload, which may also expand %-references in that node; %-references in
            // nodes without a $ stay as they are.
            foreach (var text in document.DescendantNodes().OfType<System.Xml.Linq.XText>().Where(t => t.Value.Contains("$")))
            {
                text.Value = ReplaceVariables(text.Value, connection);
            }

            // The attributes of every element are visited, the root element included.
            foreach (var attribute in System.Xml.Linq.Extensions.Attributes(document.Descendants()).Where(a => a.Value.Contains("$")))
            {
                attribute.Value = ReplaceVariables(attribute.Value, connection);
            }

            // XDocument.ToString leaves out the XML declaration, so it is put back in front here,
            // followed by a newline. DisableFormatting keeps the whitespace preserved at parse
            // time.
            return (document.Declaration != null ? document.Declaration + Environment.NewLine : string.Empty) + document.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Container variables
        /// </summary>
        public static string ReplaceVariables(string value, bool isUri, bool isAddhoc, Connection connection, int nesting = 0, bool resolvePassword = true, bool resolveDynamicPort = false)
        {
            // Caps the recursion through ProcessVariables, Replace and FormatAddhoc, each of which
            // raises nesting. Starting from 0, this method does its work at 0 and again at 3, and
            // at 6 returns the text unchanged. Tokens introduced by a second-level value are
            // therefore left in place.
            if (nesting > 5)
            {
                // Prevent infinite loop when recursively replacing variables 
                return value;
            }

            if (connection == null || string.IsNullOrEmpty(value))
            {
                return value;
            }

            // All $-token work is done only when a $ is present. %-expansion below has its own
            // check.
            if (value.Contains("$"))
            {
                // The parent is looked up once and shared by ProcessVariables and the fixed parent
                // steps.
                var parent = Kernel.ConnectionService.FindParent(connection);
                // Registered, data source and option variables go first. Tokens their values
                // introduce, such as $PASSWORD$ or $USERNAME$, are still caught by the fixed steps
                // below.
                value = ProcessVariables(value, isUri, isAddhoc, connection, parent, nesting + 1);

                // $PASSWORD$ is replaced only when all of these hold: the entry allows password
                // variables, the data source does not disable them, the call is not ad hoc and
                // resolvePassword is true. Otherwise the token stays.
                if (connection.AllowPasswordVariable && !Kernel.ConnectionService.DataSourceSettings.DisablePasswordVariable && !isAddhoc && resolvePassword)
                {
                    value = Replace(value, "$PASSWORD$", () => Kernel.ConnectionService.ExtractPassword(connection, true));
                }

                // Among this class's calls, only ResolveDynamicPortVariable sets
                // resolveDynamicPort.
                if (resolveDynamicPort)
                {
                    value = Replace(value, "$DYNAMIC_PORT$", () => connection.HostPort.ToString());
                }

                if (parent != null && parent.AllowPasswordVariable && !Kernel.ConnectionService.DataSourceSettings.DisablePasswordVariable && !isAddhoc)
                {
                    value = Replace(value, PasswordParentVariable, () => Kernel.ConnectionService.ExtractPassword(parent, true));
                }


                if (parent != null)
                {
                    if (value.Contains(UserNameParentVariable))
                    {
                        // Ad hoc calls take the parent's stored HostUserName; other calls go
                        // through ExtractUserName.
                        if (isAddhoc)
                        {
                            value = Replace(value, UserNameParentVariable, () => parent.HostUserName);
                        }
                        else
                        {
                            value = Replace(value, UserNameParentVariable, () => Kernel.ConnectionService.ExtractUserName(parent, true));
                        }
                    }

                    value = Replace(value, "$PARENT_SESSION_ID$", () => parent.ID.ToString());
                }

                value = Replace(value, "$QUICK_CONNECT$", () => connection.QuickConnectValue);
                // $USERNAME$ gets HostUserName as stored, without an extraction step.
                if (value.Contains(UserNameVariable))
                {
                    value = Replace(value, UserNameVariable, () => connection.HostUserName);
                }

                value = Replace(value, "$MACHINE_DOMAIN$", () => connection.MetaInformation.Domain);
                value = Replace(value, "$SESSION_ID$", () => connection.ID.ToString());
                value = Replace(value, "$DATA_SOURCE_ID$", () => Kernel.ConnectionService.DataSource.ID.ToString());
                // URI mode turns backslashes into forward slashes, so group "Servers\Prod" gives
                // "Servers/Prod" for $GROUP$. $ROOT_GROUP$ is the part before the first backslash,
                // "Servers", in both modes.
                if (isUri)
                {
                    value = Replace(value, "$GROUP$", () => StringUtils.NullToEmpty(connection.Group).Replace("\\", "/"));
                    value = Replace(value, "$ROOT_GROUP$", () => StringUtils.NullToEmpty(connection.Group).Split('\\')[0].Replace("\\", "/"));
                }
                else
                {
                    value = Replace(value, "$GROUP$", () => StringUtils.NullToEmpty(connection.Group));
                    value = Replace(value, "$ROOT_GROUP$", () => StringUtils.NullToEmpty(connection.Group).Split('\\')[0]);
                }

                value = Replace(value, "$ID$", () => connection.ID.ToString());
            }

            // Environment expansion is skipped for ad hoc calls and jump commands. It runs even
            // when the text holds no $.
            if (value.Contains("%") && !isAddhoc && !connection.JumpCommand.IsJump)
            {
                value = ExpandEnvironmentVariables(value);
            }

            return value;
        }

        /// <summary>
        /// Resolve dynamic port variable
        /// </summary>
        public static Connection ResolveDynamicPortVariable(Connection connection)
        {
            // There is no shortcut for unchanged text: the entry always goes through a save and a
            // load. Passwords are left unresolved and $DYNAMIC_PORT$ is filled from HostPort.
            var subData = new ConnectionSubData(connection);

            connection = SerializationManager.LoadObjectFromString<Connection>(ReplaceVariables(SerializationManager.SaveObjectToString(connection), false, false, connection, 0, false, true));

            // A failed load returns null.
            if (connection == null)
            {
                return null;
            }

            subData.Restore(connection);

            return connection;
        }

        /// <summary>
        /// Resolve owner variable
        /// </summary>
        public static string ResolveLinkedOwnerVariables(string value, Connection owner)
        {
            // Empty text, a missing owner or no $LINKED_OWNER_ token returns the text unchanged.
            // Each owner value inserted below is passed through XmlEncode by Replace.
            if (string.IsNullOrEmpty(value) || owner == null || !value.Contains("$LINKED_OWNER_"))
            {
                return value;
            }

            value = Replace(value, "$LINKED_OWNER_NAME$", () => owner.NameExpanded);
            value = Replace(value, "$LINKED_OWNER_GROUP$", () => owner.Group);
            value = Replace(value, "$LINKED_OWNER_HOST$", () => owner.Host);
            // The root group is the part before the first backslash, so "Servers\Prod" gives
            // "Servers". An empty group gives an empty string.
            value = Replace(value, "$LINKED_OWNER_ROOT_GROUP$", () => string.IsNullOrEmpty(owner.Group) ? string.Empty : owner.Group.Split('\\')[0]);

            return value;
        }

        private static bool IsComputer(VariableMode variableMode)
        {
            // In these three modes HOST, HOST_WITHOUT_DOMAIN and IP are read from GroupDetails
            // rather than from the entry's own host fields.
            return variableMode == VariableMode.Computer || variableMode == VariableMode.Credential || variableMode == VariableMode.Port;
        }

        private static Connection PrepareToolVariables(Connection connection)
        {
            // A non-empty PreparedUserName counts as already prepared. The prepared domain and
            // password are not checked.
            if (!string.IsNullOrEmpty(connection.Tools.PreparedUserName))
            {
                return connection;
            }

            if (connection.Tools.CredentialSource == ToolCredentialSource.UseCredential)
            {
                // Works on the result of Copy, given a fresh ToolsConnection and run through
                // ConnectionService.Prepare. The prepared host domain, password and user name are
                // then copied into the Prepared fields. The returned entry carries these values,
                // not the argument.
                connection = connection.Copy();
                connection.Tools = new ToolsConnection();
                connection = Kernel.ConnectionService.Prepare(connection, true, false, false, false, true);
                connection.Tools.PreparedDomain = connection.HostDomain;
                connection.Tools.PreparedPassword = connection.HostPassword;
                connection.Tools.PreparedUserName = connection.HostUserName;
                return connection;
            }
            else
            {
                // Other credential sources are handed to SessionToolManager.PrepareCredentials,
                // and the same entry is returned.
                SessionToolManager.PrepareCredentials(connection);
            }

            return connection;
        }

        /// <summary>
        /// Process parent variables
        /// </summary>
        private static string ProcessParentVariables(string value, Connection connection, Connection parent, bool isAddhoc, int nesting)
        {
            // Without a connection, text or parent, the text is returned unchanged.
            if (connection == null || value == null || parent == null)
            {
                return value;
            }

            foreach (var variable in variables)
            {
                if (variable.IsSupportedMode(VariableMode.Parent))
                {
                    // The URI flag is false here and nesting starts at nesting + 1, which is 1
                    // when called from ReplaceParentVariables. An ad hoc action here therefore
                    // receives isAddhoc true, and its result is not XML-encoded (see Replace).
                    value = Replace(value, variable.GetVariableName(VariableMode.Parent), variable.Action, parent, VariableMode.Parent, false, isAddhoc, nesting + 1);
                }
            }

            return value;
        }

        /// <summary>
        /// Process variables
        /// </summary>
        private static string ProcessVariables(string value, bool isUri, bool isAddhoc, Connection connection, Connection parent, int nesting)
        {
            if (connection == null || value == null)
            {
                return value;
            }

            // Deprecated names are renamed first, so the later steps see the current token.
            value = ReplaceDeprecatedVariables(value);

            // Data source variables come first, then option variables, then the registry, so a
            // value inserted early can still be matched by a later step.
            foreach (var datasourceVariable in Kernel.DataSourceService.DataSourceSettings.DataSourceVariables)
            {
                if (string.IsNullOrEmpty(datasourceVariable.Name)
                    || string.IsNullOrEmpty(datasourceVariable.Value))
                {
                    continue;
                }

                var variable = datasourceVariable; //to prevent access to modified closure
                value = Replace(value, datasourceVariable.Name, () => variable.Value);
            }

            foreach (var optionVariable in Kernel.OptionService.Options.VariablesArray)
            {
                if (string.IsNullOrEmpty(optionVariable.Name)
                    || string.IsNullOrEmpty(optionVariable.SafeValue))
                {
                    continue;
                }

                var variable = optionVariable; //to prevent access to modified closure
                value = Replace(value, optionVariable.Name, () => variable.Value);
            }

            foreach (var variable in variables)
            {
                // In ad hoc mode, definitions without ad hoc support are skipped in every form:
                // parent, group type and default.
                if (isAddhoc && !variable.SupportAddhoc)
                    continue;

                // For each definition the parent form is replaced first, evaluated on the parent
                // entry in Parent mode.
                if (parent != null && variable.IsSupportedMode(VariableMode.Parent))
                {
                    value = Replace(value, variable.GetVariableName(VariableMode.Parent), variable.Action, parent, VariableMode.Parent, isUri, isAddhoc, nesting + 1);
                }

                // Group connection type descriptors add prefixed forms. A descriptor is used only
                // if it has a variable prefix, the text contains "$" + prefix + "_", and it
                // supports the definition. Its token is evaluated on the entry that
                // FindVariableContext returns, in the descriptor's own VariableMode; a null
                // context leaves the token in place.
                foreach (var groupConnectionTypeDescriptor in GroupConnectionTypeManager.Descriptors)
                {
                    if (string.IsNullOrEmpty(groupConnectionTypeDescriptor.VariablePrefix))
                    {
                        continue;
                    }

                    if (!value.Contains("$" + groupConnectionTypeDescriptor.VariablePrefix + "_"))
                    {
                        continue;
                    }

                    if (!groupConnectionTypeDescriptor.IsVariableSupported(variable))
                    {
                        continue;
                    }

                    var contextConnection = groupConnectionTypeDescriptor.FindVariableContext(connection);

                    if (contextConnection != null)
                    {
                        value = Replace(value, groupConnectionTypeDescriptor.GetVariableName(variable.Name), variable.Action, contextConnection, groupConnectionTypeDescriptor.VariableMode, isUri, isAddhoc, nesting + 1);
                    }
                }

                // The default form is evaluated on the entry itself in Default mode, and only for
                // definitions with SupportDefault.
                if (variable.SupportDefault)
                {
                    value = Replace(value, variable.GetVariableName(VariableMode.Default), variable.Action, connection, VariableMode.Default, isUri, isAddhoc, nesting + 1);
                }
            }

            return value;
        }

        /// <summary>
        /// Register environment variables
        /// </summary>
        private static void RegisterEnvironmentVariables()
        {
            // Descriptive examples only, listed by DumpVariables. Actual expansion reads the
            // process environment, not this table.
            environmentVariables.Add(new EnvironmentVariableDefinition("%ALLUSERSPROFILE%", @"C:\ProgramData"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMDATA%", @"C:\ProgramData"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%APPDATA%", @"C:\Users\{username}\AppData\Roaming"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMPUTERNAME%", "{computername}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMMONPROGRAMFILES%", @"C:\Program Files\Common Files"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMMONPROGRAMFILES(x86)%", @"C:\Program Files (x86)\Common Files"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%COMSPEC%", @"C:\Windows\System32\cmd.exe"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%HOMEDRIVE%", @"C:"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%HOMEPATH%", @"\Users\{username}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%LOCALAPPDATA%", @"C:\Users\{username}\AppData\Local"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%LOGONSERVER%", @"\\{domain_logon_server}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PATH%", @"C:\Windows\system32;C:\Windows;C:\Windows\System32\Wbem;{plus program paths}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PATHEXT%", ".com;.exe;.bat;.cmd;.vbs;.vbe;.js;.jse;.wsf;.wsh;.msc"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMFILES%", @"%SystemDrive%\Program Files"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMFILES(X86)%", @"%SystemDrive%\Program Files (x86) (only in 64-bit version)"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROMPT%", @"Code for current command prompt format. Code is usually $P$G {Drive}:\$Recycle.Bin    C:\Recycle.Bin"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%SystemDrive%", @"C:"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%SystemRoot%", @"%SystemDrive%\Windows"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%TMP%", @"%SystemDrive%\Users\{username}\AppData\Local\Temp"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%TEMP%", @"%SystemDrive%\Users\{username}\AppData\Local\Temp"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%USERDOMAIN%", "{userdomain}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%USERNAME%", "{username}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%USERPROFILE%", @"%SystemDrive%\Users\{username}"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%WINDIR%", @"C:\Windows"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PUBLIC%", @"%SystemDrive%\Users\Public"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PROGRAMDATA%", @"%SystemDrive%\ProgramData"));
            environmentVariables.Add(new EnvironmentVariableDefinition("%PSModulePath%", @"%SystemRoot%\system32\WindowsPowerShell\v1.0\Modules\"));
        }

        /// <summary>
        /// Replace
        /// </summary>
        private static string Replace(string text, string variable, ProcessVariableActionValue action)
        {
            // The action runs only when the token occurs, so costly lookups happen only when
            // needed. Its result goes through XmlEncode and replaces every occurrence. text must
            // not be null.
            if (string.IsNullOrEmpty(variable) || !text.Contains(variable))
            {
                return text;
            }

            var str = action();
            return text.Replace(variable, str.XmlEncode());
        }

        /// <summary>
        /// Replace
        /// </summary>
        private static string Replace(string text, string variable, ProcessVariableAction action, Connection connection, VariableMode variableMode, bool isUri, bool isAddhoc, int nesting)
        {
            if (string.IsNullOrEmpty(variable) || !text.Contains(variable))
            {
                return text;
            }

            string str;

            // The action receives the ad hoc flag only at nesting 0 or 1, and that result is
            // inserted without XmlEncode. Deeper or non-ad-hoc calls pass false to the action and
            // encode its result.
            if (isAddhoc && (nesting <= 1))
            {
                str = action(connection, variableMode, isUri, true);
            }
            else
            {
                str = action(connection, variableMode, isUri, false).XmlEncode();
            }

            // A result containing $ is expanded again through FormatAddhoc at nesting + 1, where
            // the ReplaceVariables depth cap applies. With a null entry, as from FormatGlobal,
            // that call returns the result unchanged.
            if (!string.IsNullOrEmpty(str) && str.Contains("$"))
            {
                str = FormatAddhoc(str, isUri, connection, nesting + 1);
            }

            // string.Replace is ordinal and case-sensitive, and every occurrence receives the same
            // computed value.
            return text.Replace(variable, str);
        }

        private static string ReplaceDeprecatedVariables(string value)
        {
            //deprecated renamed variables
            return value.Replace("$DATASOURCE_ID$", "$DATA_SOURCE_ID$");
        }

        /// <summary>
        /// Process variable event delegate
        /// </summary>
        public delegate string ProcessVariableAction(Connection connection, VariableMode variableMode, bool isUri, bool isAddhoc);

        /// <summary>
        /// Process variable event value delegate
        /// </summary>
        public delegate string ProcessVariableActionValue();

        /// <summary>
        /// Unix environment variables
        /// </summary>
        public static UnixEnvironmentVariableDefinition[] UnixEnvironmentVariables
        {
            get
            {
                // Rebuilt on every read from the current process environment. Each name is wrapped
                // in percent signs, so PATH becomes "%PATH%".
                var envVariables = new List<UnixEnvironmentVariableDefinition>();

                try
                {
                    foreach (DictionaryEntry ev in Environment.GetEnvironmentVariables())
                    {
                        envVariables.Add(new UnixEnvironmentVariableDefinition("%" + ((string)ev.Key) + "%", (string)ev.Value));

                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged, and whatever was collected so far is returned.
                    LogManager.LogError(ex);
                }


                return envVariables.ToArray();
            }
        }

        private static string GetFullScreenHeight()
        {
            // Full-screen values use Bounds of the destination screen; the work-area pair below
            // uses WorkingArea of the same screen.
            return Kernel.ScreenHelperService.GetMainDestinationScreen().Bounds.Height.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetFullScreenWidth()
        {
            return Kernel.ScreenHelperService.GetMainDestinationScreen().Bounds.Width.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetLocalIP()
        {
            // LOCAL_IP reads this value from PingService each time the token is replaced.
            return Kernel.PingService.LocalIP;

        }

        private static string GetMachineName()
        {
            return Environment.MachineName;
        }

        private static string GetPublicIP()
        {
            return NetworkUtils.GetPublicIPAddress();

        }

        private static string GetWorkAreaHeight()
        {
            return Kernel.ScreenHelperService.GetMainDestinationScreen().WorkingArea.Height.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetWorkAreaWidth()
        {
            return Kernel.ScreenHelperService.GetMainDestinationScreen().WorkingArea.Width.ToString(CultureInfo.InvariantCulture);
        }

    }
}
