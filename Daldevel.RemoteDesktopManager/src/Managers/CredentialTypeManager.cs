/*
 * Keeps a static registry of credential type descriptors and turns the credential references
 * stored on connections into concrete user name, domain, password and private key values. The
 * static constructor fills the registry once, and descriptor lookups go through Find, which
 * matches on type and a case-insensitive subtype. GetCredentialResolved is the core path: it may
 * show a picker, then maps the credential ID either to a built-in resolver or to a stored entry,
 * expands variables and overrides, and copies the resolver's output into a CredentialInfo.
 * PrepareCredentials calls it and writes the result into the fields chosen by the destination,
 * clearing reference fields for most destinations. GetProcessedCredentials and
 * GetInheritedCredentialConnection walk the same override and parent-group chain without running
 * any resolver.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RemoteDesktopManager.AddOn;
using System;
using Daldevel.RemoteDesktopManager.Data;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All state is the descriptors list below; because every member is static, the registry is
    /// shared by every caller in the process and is filled exactly once.
    /// </summary>
    public static class CredentialTypeManager
    {
        /// <summary>
        /// Descriptors in load order. Find returns the first match, so this order decides which
        /// descriptor wins if two ever share a type and subtype.
        /// </summary>
        private static readonly List<CredentialResolverConnectionTypeDescriptor> descriptors;

        /// <summary>
        /// Runs once before the first use of any member, so the registry is full before Find or
        /// Descriptors is read. The list must be created before Load, because Load only appends to
        /// it.
        /// </summary>
        static CredentialTypeManager()
        {
            descriptors = new List<CredentialResolverConnectionTypeDescriptor>();
            Load();
        }

        public static CredentialResolverConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                // ToArray hands out a new array, so callers cannot add or remove registry entries;
                // the descriptor objects in it are the same instances Find returns.
                return descriptors.ToArray();
            }
        }

        /// <summary>
        /// Points currentConnection at credential, or leaves it with no credential at all when
        /// credential is null. Nothing happens when currentConnection is null.
        /// </summary>
        public static void ApplyCredentialEntry(Connection credential, Connection currentConnection)
        {
            if (currentConnection == null)
                return;

            // Clearing comes first so that a null credential leaves no stale values, and the ID
            // reset removes any earlier reference before one of the two branches below fills in
            // something new.
            currentConnection.ClearCredential();
            currentConnection.CredentialConnectionID = string.Empty;

            if (credential != null)
            {
                // The entry with this fixed ID is not stored as a reference: its host user name,
                // domain and password are copied into the connection and CredentialConnectionID
                // stays empty.
                if (credential.ID == Guid.Parse("2904ECF2-D3B5-4912-95DC-93F091CA032D"))
                {
                    currentConnection.HostUserName = credential.HostUserName;
                    currentConnection.HostDomain = credential.HostDomain;
                    currentConnection.HostPassword = credential.HostPassword;
                }
                else
                {
                    // Any other entry is stored only as its ID string; no values are copied, so
                    // they come from resolving that ID later.
                    currentConnection.CredentialConnectionID = credential.ID.ToString();
                }
            }
        }

        /// <summary>
        /// Delegates to the descriptor of the credential's type. Returns null when credential is
        /// null, is not a credential-type connection, or has no registered descriptor.
        /// </summary>
        public static CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credential, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var descriptor = Find(credential);

            if (descriptor == null)
                return null;

            return descriptor.BrowseDynamicValue(connection, credential, credentialDynamicValue, credentialDynamicDescription);
        }

        public static CredentialResolverConnectionTypeDescriptor Find(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != ConnectionType.Credential)
                return null;

            // Matches on the credential type and subtype stored in the connection's Credentials.
            return Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
        }

        /// <summary>
        /// Linear scan over the registry; returns the first descriptor whose type is equal and
        /// whose subtype matches, or null when none does.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            foreach (var descriptor in descriptors)
            {
                // Null and empty subtypes both become empty before comparing, and both sides are
                // uppercased. Example: a descriptor with SubType null matches a call with
                // connectionSubType "", and "abc" matches "ABC".
                if ((descriptor.ConnectionType == connectionType) && (descriptor.SubType ?? string.Empty).ToUpper() == (connectionSubType ?? string.Empty).ToUpper())
                    return descriptor;
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null or non-credential connection; otherwise the credentials' own
        /// conversion supplies the value.
        /// </summary>
        public static DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != ConnectionType.Credential)
                return null;

            return connection.Credentials.ToConnectionString();
        }

        /// <summary>
        /// Resolves credentialConnectionID for connection into a CredentialInfo. Returns null for a
        /// null connection or empty ID, an unknown stored entry, a missing execute right, or a
        /// refused private vault combination. It may show a question or a picker, and throws
        /// UserCancelConnectionException when the user declines or picks nothing.
        /// PrepareCredentials and PrepareCredentialsDomainOnly consume the result.
        /// </summary>
        public static CredentialInfo GetCredentialResolved(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination, CredentialResolveMode credentialResolveMode = CredentialResolveMode.WithLogging)
        {
            if (connection == null)
                return null;

            if (string.IsNullOrEmpty(credentialConnectionID))
                return null;

            // Set only when the user picks an entry from the list; its ID then replaces
            // credentialConnectionID before the switch below.
            Connection credentialLookup = null;
            // This fixed ID marks a private vault search. PrepareCredentials looks up the search
            // string and stores the matching personal entry ID before calling here.
            bool isPrivateVaultSearch = credentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
            bool promptForPrivateVaultEntry;

            // A private vault prompt is needed when one of the two private vault IDs is used and
            // no personal entry ID is set; VPN reads its own PersonalConnectionID, every other
            // destination reads the connection's. The comparison is against Guid.Empty's text, so
            // an empty string does not count as unset here.
            if (destination == CredentialRepositoryDestination.VPN)
                promptForPrivateVaultEntry = (credentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81" || isPrivateVaultSearch) && connection.VPN.PersonalConnectionID == Guid.Empty.ToString();
            else
                promptForPrivateVaultEntry = (credentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81" || isPrivateVaultSearch) && connection.PersonalConnectionID == Guid.Empty.ToString();

            // The picker path is taken either for the Guid.Empty text with a real destination, or
            // when the private vault prompt above is needed.
            if ((credentialConnectionID == Guid.Empty.ToString() && destination != CredentialRepositoryDestination.None) || promptForPrivateVaultEntry)
            {
                // Narrows the picker to one group. It stays empty for private vault searches and
                // for destinations without a case below, such as SendKey or PuttyProxy.
                string group = string.Empty;

                if (!isPrivateVaultSearch)
                {
                    // ConnectionInformation and Proxy share the connection's own group setting;
                    // the other destinations read the group from their own sub-settings.
                    switch (destination)
                    {
                        case CredentialRepositoryDestination.ConnectionInformation:
                        case CredentialRepositoryDestination.Proxy:
                            group = connection.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.VPN:
                            group = connection.VPN.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.GatewayServer:
                            group = connection.RDP.GatewayCredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.DataEntry:
                            group = connection.DataEntry.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.Tools:
                            group = connection.Tools.CredentialConnectionGroup;
                            break;
                    }
                }
                else
                {

                    // A private vault search gets here only when no personal entry matched. With a
                    // non-empty search string and the option on, the user is asked whether to
                    // choose another credential; with the option off or no search string, the
                    // picker below may still appear without asking.
                    if (string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString) == false && OptionService.Options.PromptForCredentialsOnEmptyPrivateVaultSearchResult)
                    {
                        var result = UIService.ShowYesNoQuestionMessage(String.Format(MsgResources.UnableToFindThePrivateVaultCredentialXDoYouWantToSelectAnotherCredential, connection.CredentialPrivateVaultSearchString));

                        if (result != DialogResult.Yes)
                        {
                            // Any answer but Yes ends the whole connection attempt by exception
                            // rather than by returning null.
                            throw new UserCancelConnectionException();
                        }
                    }
                }

                // The picker is shown only when resolve mode is not None and either the data
                // source allows repository entries in the private vault, or the connection is
                // outside the private vault (itself and, for a child, its parent), or the ID is
                // the personal private vault ID.
                if (credentialResolveMode != CredentialResolveMode.None && (DataSourceService.DataSourceSettings.AllowCredentialRepositoryInPrivateVault == true || ((connection.IsPrivate == false && (!connection.IsChild || connection.Parent.IsPrivate == false)) || credentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81")))
                {
                    // Throws UserCancelConnectionException when nothing is picked, so this
                    // assignment only ever stores a non-null entry.
                    credentialLookup = SelectCredentialsFromList(connection.NameExpanded, group, promptForPrivateVaultEntry, isPrivateVaultSearch);
                }
                else
                {
                    // Clears the stored reference on the connection, but the local
                    // credentialConnectionID keeps its value and still drives the switch below.
                    connection.CredentialConnectionID = string.Empty;
                }
            }

            if (credentialLookup != null)
            {
                // The picked entry's ID replaces the ID that triggered the prompt, so the switch
                // below resolves the picked entry.
                credentialConnectionID = credentialLookup.ID.ToString();
            }

            if (string.IsNullOrEmpty(credentialConnectionID))
                return null;

            // Values set inside the switch are provisional: whenever a resolver is produced, the
            // block after the switch overwrites user name, domain, email and UPN with the
            // resolver's values.
            CredentialInfo result2 = new CredentialInfo();
            CredentialResolver resolver;

            // Fixed IDs select built-in resolvers that work from the connection's own Credentials;
            // this comparison uppercases the ID, so lower-case text matches too. Any other ID is
            // treated as the ID of a stored entry.
            switch (credentialConnectionID.ToUpper())
            {
                // Serializes the connection's credentials to text, replaces variables in that text
                // against the connection, and loads it back, so connection.Credentials holds the
                // variable-expanded values before ResolveCredentials runs with the connection as
                // both credential and owner.
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    string variableDataPersonalCredentialsWithVariables = SerializationManager.SaveObjectToString(connection.Credentials);
                    variableDataPersonalCredentialsWithVariables = VariableManager.ReplaceVariables(variableDataPersonalCredentialsWithVariables, connection, escapeDataSource: true);
                    connection.Credentials = SerializationManager.LoadObjectFromString<CredentialsConnection>(variableDataPersonalCredentialsWithVariables, transformData: false);
                    result2.UserName = connection.Credentials.UserName;
                    result2.Domain = connection.Credentials.Domain;
                    // Email and UPN come from the connection's meta information, while user name
                    // and domain come from the reloaded credentials.
                    result2.AssociatedEmail = connection.MetaInformation.AssociatedEmail;
                    result2.UPN = connection.MetaInformation.UPN;
                    resolver = ResolveCredentials(connection, connection, destination);
                    break;
                // This and the following fixed cases build a specific resolver over
                // connection.Credentials and execute it with the connection as credential and
                // owner. Execute's return value is not checked, so the resolver's properties are
                // copied after the switch regardless.
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    resolver = new CredentialMyPersonalCredentialResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    resolver = new CredentialPersonalCredentialResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    resolver = new CredentialNoneResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    resolver = new CredentialInheritedResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                    resolver = new CredentialParentResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                // Uses the same resolver type as the personal case above; what differs is the
                // setup PrepareCredentials does for this ID, filling a personal entry ID from the
                // search string.
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    resolver = new CredentialPersonalCredentialResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    resolver = new CredentialPAMCredentialResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                default:
                    // Any other ID is looked up as a stored entry in the main connection store.
                    var foundConnection2 = ConnectionService.FindConnection(credentialConnectionID);
                    if (foundConnection2 == null)
                    {
                        // A picked entry that is not in the store and is named Custom supplies its
                        // values directly, password included, with no resolver; any other unknown
                        // ID ends with null.
                        if (credentialLookup != null && credentialLookup.Name == "Custom")
                        {
                            resolver = null;
                            result2.UserName = credentialLookup.Credentials.UserName;
                            result2.Domain = credentialLookup.Credentials.Domain;
                            result2.Password = credentialLookup.Credentials.Password;
                            result2.AssociatedEmail = credentialLookup.MetaInformation.AssociatedEmail;
                            result2.UPN = credentialLookup.MetaInformation.UPN;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {

                        // Without execute rights on the entry, nothing is resolved and the caller
                        // gets null.
                        if (SecurityRoleManager.CanExecute(foundConnection2) == false)
                        {
                            return null;
                        }

                        // When the connection sits in the private vault (directly or through its
                        // parent) and the data source disallows repository entries there, the
                        // entry is refused if it is not private or is a child whose parent is not
                        // private.
                        if ((connection.IsPrivate || (connection.IsChild && connection.Parent.IsPrivate)) && DataSourceService.DataSourceSettings.AllowCredentialRepositoryInPrivateVault == false && (!foundConnection2.IsPrivate || (foundConnection2.IsChild && !foundConnection2.Parent.IsPrivate)))
                        {
                            return null;
                        }

                        // Use of the entry is recorded for this connection and destination before
                        // any value is read, so it is recorded even if the resolver later yields
                        // nothing.
                        DataEntryConnectionTypeService.TouchCredentialUsed(foundConnection2, connection, destination);

                        // Data entries read user name and domain from their DataEntry fields and
                        // resolve through a dedicated resolver.
                        if (foundConnection2.ConnectionType == ConnectionType.DataEntry)
                        {
                            result2.UserName = foundConnection2.DataEntry.UserName;
                            result2.Domain = foundConnection2.DataEntry.Domain;
                            result2.AssociatedEmail = foundConnection2.MetaInformation.AssociatedEmail;
                            result2.UPN = foundConnection2.MetaInformation.UPN;

                            // The entry's Credentials go to the resolver, and Execute gets a null
                            // first argument, so the requesting connection is not passed.
                            resolver = new DataEntryCredentialResolver(foundConnection2.Credentials);
                            resolver.Execute(null, foundConnection2, destination);
                        }
                        else
                        {
                            // Serializes the entry, replaces variables against the requesting
                            // connection, and loads it back; from here foundConnection2 refers to
                            // that loaded object, and the override lookup and resolving below use
                            // it.
                            foundConnection2 = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(foundConnection2), connection, escapeDataSource: true), transformData: false);

                            // A credential override on the entry takes precedence over the entry's
                            // own credentials.
                            BaseConnectionOverride credentialOverride = ConnectionOverrideService.GetConnectionOverride(foundConnection2, OverrideMode.Credential);

                            if (credentialOverride != null)
                            {
                                // An override that carries a full credentials connection is
                                // resolved through it, with the requesting connection as owner.
                                if (credentialOverride.CredentialsConnection != null)
                                {
                                    result2.UserName = credentialOverride.CredentialsConnection.Credentials.UserName;
                                    result2.Domain = credentialOverride.CredentialsConnection.Credentials.Domain;
                                    result2.AssociatedEmail = credentialOverride.CredentialsConnection.MetaInformation.AssociatedEmail;
                                    result2.UPN = credentialOverride.CredentialsConnection.MetaInformation.UPN;
                                    resolver = ResolveCredentials(credentialOverride.CredentialsConnection, connection, destination, credentialResolveMode);
                                }
                                else
                                {
                                    // Otherwise a credential connection is assembled from the
                                    // override's reference fields and credentials, and empty user
                                    // name, domain or password are filled from the override's
                                    // top-level values. Example: Credentials.UserName empty and
                                    // override UserName "admin" gives "admin" before Prepare runs.
                                    var overrideCredential = ConnectionService.CreateConnectionInstance(ConnectionType.Credential, createInstance: false);
                                    overrideCredential.CredentialConnectionID = credentialOverride.CredentialConnectionID;
                                    overrideCredential.CredentialConnectionGroup = credentialOverride.CredentialConnectionGroup;
                                    overrideCredential.CredentialDynamicDescription = credentialOverride.CredentialDynamicDescription;
                                    overrideCredential.CredentialDynamicValue = credentialOverride.CredentialDynamicValue;
                                    overrideCredential.PersonalConnectionID = credentialOverride.PersonalCredentialConnectionID;
                                    overrideCredential.Credentials = credentialOverride.Credentials.Clone();

                                    if (string.IsNullOrEmpty(overrideCredential.Credentials.UserName))
                                    {
                                        overrideCredential.Credentials.UserName = credentialOverride.UserName;
                                    }

                                    if (string.IsNullOrEmpty(overrideCredential.Credentials.Domain))
                                    {
                                        overrideCredential.Credentials.Domain = credentialOverride.Domain;
                                    }

                                    if (string.IsNullOrEmpty(overrideCredential.Credentials.Password))
                                    {
                                        overrideCredential.Credentials.Password = credentialOverride.Password;
                                    }

                                    // connectionInfoProcessed is true only when the override
                                    // references another entry. Exceptions are thrown rather than
                                    // swallowed, and logging mode is fixed here regardless of
                                    // credentialResolveMode.
                                    overrideCredential = ConnectionService.Prepare(overrideCredential, allowOverride: true, forOverride: false, forTunnelOnTunnel: false, processVariable: true, throwExceptions: true, connectionInfoProcessed: !String.IsNullOrEmpty(overrideCredential.CredentialConnectionID), CredentialResolveMode.WithLogging);

                                    result2.UserName = overrideCredential.Credentials.UserName;
                                    result2.Domain = overrideCredential.Credentials.Domain;
                                    // Email and UPN come from the entry, not from the override.
                                    result2.AssociatedEmail = foundConnection2.MetaInformation.AssociatedEmail;
                                    result2.UPN = foundConnection2.MetaInformation.UPN;
                                    resolver = ResolveCredentials(overrideCredential, connection, destination, credentialResolveMode);
                                }
                            }
                            else
                            {
                                // No override: the entry's own credentials are resolved with the
                                // requesting connection as owner.
                                result2.UserName = foundConnection2.Credentials.UserName;
                                result2.Domain = foundConnection2.Credentials.Domain;
                                result2.AssociatedEmail = foundConnection2.MetaInformation.AssociatedEmail;
                                result2.UPN = foundConnection2.MetaInformation.UPN;
                                resolver = ResolveCredentials(foundConnection2, connection, destination, credentialResolveMode);
                            }
                        }
                    }
                    break;
            }

            // resolver is null for the Custom case and when ResolveCredentials returned null (no
            // descriptor, or Execute reported failure); then only the values set in the switch
            // remain and the permission flags keep whatever CredentialInfo starts with.
            if (resolver != null)
            {
                result2.UserName = resolver.UserName;
                result2.Domain = resolver.Domain;
                result2.Password = resolver.Password;
                result2.Description = resolver.Description;
                result2.AssociatedEmail = resolver.AssociatedEmail;
                result2.UPN = resolver.UPN;

                // Private key fields are copied only when the resolver supplies one.
                // PrivateKeyType is stored as its integer value; PrepareCredentials casts it back
                // to the enum.
                if (resolver.DataPrivateKey != null)
                {
                    result2.PrivateKeyConnectionID = resolver.DataPrivateKey.PrivateKeyConnectionID;
                    result2.PrivateKeyFileName = resolver.DataPrivateKey.PrivateKeyFileName;
                    result2.PrivateKeyData = resolver.DataPrivateKey.PrivateKeyData;
                    result2.PrivateKeyOverridePassword = resolver.DataPrivateKey.PrivateKeyOverridePassword;
                    result2.PrivateKeyOverrideUsername = resolver.DataPrivateKey.PrivateKeyOverrideUsername;
                    result2.PrivateKeyPassPhrase = resolver.DataPrivateKey.PrivateKeyPassPhrase;
                    result2.PrivateKeyPromptForPassPhrase = resolver.DataPrivateKey.PrivateKeyPromptForPassPhrase;
                    result2.PrivateKeyType = (int)resolver.DataPrivateKey.PrivateKeyType;
                }

                // PrepareCredentials reads these flags: CanUsePassword false aborts the
                // connection, and CanUseInsecure false is pushed onto the connection.
                result2.CanUseInsecure = resolver.CanUseInsecure;
                result2.CanViewPassword = resolver.CanViewPassword;
                result2.CanUsePassword = resolver.CanUsePassword;
            }

            return result2;
        }

        /// <summary>
        /// The entry's own action wins unless it is Default, which falls back to the global option;
        /// a null connection yields AsIs.
        /// </summary>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            if (connection == null)
                return OpenConnectionMode.AsIs;

            CredentialEntryAction entryAction = connection.Credentials.DefaultAction;

            if (entryAction == CredentialEntryAction.Default)
                entryAction = OptionService.Options.DefaultCredentialEntryAction;

            return GetOpenConnectionMode(entryAction);
        }

        /// <summary>
        /// Finds the stored entry a connection's credentials come from, without resolving anything.
        /// Order: an override on the connection, then its direct reference (the DataEntry field for
        /// data entries), then, only for the inherited ID, the inherited groups from last to first.
        /// </summary>
        public static Connection GetInheritedCredentialConnection(Connection childConnection)
        {
            if (childConnection == null)
                return null;

            // An override returns its referenced entry even when that lookup yields null; the
            // connection's own reference is not consulted then.
            BaseConnectionOverride overrideCredentials = ConnectionOverrideService.GetConnectionOverride(childConnection, OverrideMode.Credential);

            if (overrideCredentials != null)
                return ConnectionService.FindConnection(overrideCredentials.CredentialConnectionID);

            string testId = childConnection.CredentialConnectionID;

            if (childConnection.ConnectionType == ConnectionType.DataEntry)
                testId = childConnection.DataEntry.CredentialConnectionID;

            // Any ID other than the inherited one, empty included, is looked up directly and the
            // result returned as is.
            if (testId != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
                return ConnectionService.FindConnection(testId);

            Connection[] inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(childConnection);

            // Walks the array backward; the first group with an override or a non-inherited ID
            // ends the search, and an empty ID there returns null. Example: groups [A, B] with B
            // inheriting and no override, A referencing entry X, returns X. Null elements are
            // skipped.
            for (int i = inheritedGroups.Length - 1; i > -1; i--)
            {
                Connection connection = inheritedGroups[i];

                if (connection != null)
                {
                    overrideCredentials = ConnectionOverrideService.GetConnectionOverride(connection, OverrideMode.Credential);

                    if (overrideCredentials != null)
                        return ConnectionService.FindConnection(overrideCredentials.CredentialConnectionID);

                    if (connection.CredentialConnectionID != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
                    {
                        return string.IsNullOrEmpty(connection.CredentialConnectionID) ? null : ConnectionService.FindConnection(connection.CredentialConnectionID);
                    }
                }
            }

            // Reached when there are no groups or every group inherits.
            return null;
        }

        public static DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != ConnectionType.Credential)
                return null;

            return connection.Credentials.ToPrivateKey();
        }

        /// <summary>
        /// Computes host user name, domain and password without running resolvers, walking
        /// override, direct reference and inherited groups in the same order as
        /// GetInheritedCredentialConnection. A source whose descriptor category is Dynamic
        /// contributes no values but still ends the walk, so the result can be non-null with empty
        /// fields. Returns null for a null connection or an unsupported credential type.
        /// </summary>
        public static CredentialInfo GetProcessedCredentials(Connection childConnection, DataEntryConnectionType dataEntryConnectionType = DataEntryConnectionType.None)
        {
            if (childConnection == null)
                return null;

            // Checks the child's own credential type before any lookup, even though the values may
            // end up coming from another entry.
            if (IsSupported(childConnection.Credentials) == false)
                return null;

            CredentialInfo result = new CredentialInfo();
            BaseConnectionOverride overrideCredentials = ConnectionOverrideService.GetConnectionOverride(childConnection, OverrideMode.Credential);
            Connection credential;

            // Override on the child: a referenced entry that is found supplies values unless
            // dynamic; when it isn't found, the override's own values are used.
            if (overrideCredentials != null)
            {
                credential = ConnectionService.FindConnection(overrideCredentials.CredentialConnectionID);

                if (credential != null)
                {
                    // Uses the found entry's descriptor category; for a dynamic entry the method
                    // still returns here, so no later source is tried.
                    if (Find(credential.Credentials.CredentialType, credential.Credentials.ConnectionSubType).Category != CredentialCategory.Dynamic)
                    {
                        result.UserName = ConnectionTypeService.GetHostUserName(credential);
                        result.Domain = ConnectionTypeService.GetHostDomain(credential);
                        result.Password = ConnectionTypeService.GetHostPassword(credential);
                    }
                }
                else
                {
                    // The referenced entry is missing, so the override's own stored values are
                    // returned.
                    result.UserName = overrideCredentials.UserName;
                    result.Domain = overrideCredentials.Domain;
                    result.Password = overrideCredentials.Password;
                }

                return result;
            }

            // Data entries read the send-key reference when asked for that type and the regular
            // reference otherwise. A credential-type connection uses an empty ID, so it never
            // takes the inherited branch.
            string testId = childConnection.CredentialConnectionID;

            if (childConnection.ConnectionType == ConnectionType.DataEntry)
            {
                if (dataEntryConnectionType == DataEntryConnectionType.ApplicationSendKey)
                    testId = childConnection.DataEntry.SendKeyCredentialConnectionID;
                else
                    testId = childConnection.DataEntry.CredentialConnectionID;
            }
            else if (childConnection.ConnectionType == ConnectionType.Credential)
                testId = string.Empty;

            // Non-inherited ID: a found entry supplies values; when nothing is found the child's
            // own host values are used, again skipped when dynamic.
            if (testId != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
            {
                credential = ConnectionService.FindConnection(testId);

                if (credential != null)
                {
                    if (Find(credential.Credentials.CredentialType, credential.Credentials.ConnectionSubType).Category != CredentialCategory.Dynamic)
                    {
                        result.UserName = ConnectionTypeService.GetHostUserName(credential);
                        result.Domain = ConnectionTypeService.GetHostDomain(credential);
                        result.Password = ConnectionTypeService.GetHostPassword(credential);
                    }
                }
                else
                {
                    if (Find(childConnection.Credentials.CredentialType, childConnection.Credentials.ConnectionSubType).Category != CredentialCategory.Dynamic)
                    {
                        result.UserName = ConnectionTypeService.GetHostUserName(childConnection);
                        result.Domain = ConnectionTypeService.GetHostDomain(childConnection);
                        result.Password = ConnectionTypeService.GetHostPassword(childConnection);
                    }
                }

                return result;
            }

            // Inherited ID: groups are scanned from last to first, and the first override, empty
            // reference or found entry ends the scan.
            var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(childConnection);

            for (int i = inheritedGroups.Length - 1; i > -1; i--)
            {
                Connection connection = inheritedGroups[i];

                if (connection != null)
                {
                    // A group override ends the scan the same way an override on the child does.
                    overrideCredentials = ConnectionOverrideService.GetConnectionOverride(connection, OverrideMode.Credential);

                    if (overrideCredentials != null)
                    {
                        credential = ConnectionService.FindConnection(overrideCredentials.CredentialConnectionID);

                        if (credential != null)
                        {
                            if (Find(credential.Credentials.CredentialType, credential.Credentials.ConnectionSubType).Category != CredentialCategory.Dynamic)
                            {
                                result.UserName = ConnectionTypeService.GetHostUserName(credential);
                                result.Domain = ConnectionTypeService.GetHostDomain(credential);
                                result.Password = ConnectionTypeService.GetHostPassword(credential);
                            }
                        }
                        else
                        {
                            result.UserName = overrideCredentials.UserName;
                            result.Domain = overrideCredentials.Domain;
                            result.Password = overrideCredentials.Password;
                        }

                        return result;
                    }

                    // Groups set to inherit are passed over, so the scan moves on to the next
                    // group.
                    if (connection.CredentialConnectionID != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
                    {
                        // A group with no reference supplies its own host values.
                        if (string.IsNullOrEmpty(connection.CredentialConnectionID))
                        {
                            result.UserName = ConnectionTypeService.GetHostUserName(connection);
                            result.Domain = ConnectionTypeService.GetHostDomain(connection);
                            result.Password = ConnectionTypeService.GetHostPassword(connection);
                            return result;
                        }

                        credential = ConnectionService.FindConnection(connection.CredentialConnectionID);

                        // A reference that finds nothing does not stop the scan; the next group is
                        // tried.
                        if (credential != null)
                        {
                            if (Find(credential.Credentials.CredentialType, credential.Credentials.ConnectionSubType).Category != CredentialCategory.Dynamic)
                            {
                                result.UserName = ConnectionTypeService.GetHostUserName(credential);
                                result.Domain = ConnectionTypeService.GetHostDomain(credential);
                                result.Password = ConnectionTypeService.GetHostPassword(credential);
                            }

                            return result;
                        }
                    }
                }
            }

            // No group settled it: fall back to the child's own host values, skipped when its type
            // is dynamic.
            if (Find(childConnection.Credentials.CredentialType, childConnection.Credentials.ConnectionSubType).Category != CredentialCategory.Dynamic)
            {
                result.UserName = ConnectionTypeService.GetHostUserName(childConnection);
                result.Domain = ConnectionTypeService.GetHostDomain(childConnection);
                result.Password = ConnectionTypeService.GetHostPassword(childConnection);
            }

            return result;
        }

        /// <summary>
        /// Creates a resolver through the descriptor's factory, passing the result of Clone()
        /// rather than the caller's object. Returns null for null input or a type with no
        /// descriptor.
        /// </summary>
        public static CredentialResolver GetResolver(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
                return null;

            CredentialResolverConnectionTypeDescriptor descriptor = Find(credentialConnection.CredentialType, credentialConnection.ConnectionSubType);

            if (descriptor == null)
                return null;

            credentialConnection = credentialConnection.Clone();
            return descriptor.CreateResolver(credentialConnection);
        }

        /// <summary>
        /// Builds a string key from type and subtype. Example: type None gives "CredNone" whatever
        /// the subtype; any other type with subtype "X" gives the type name followed directly by
        /// "X"; an empty subtype gives the type name alone.
        /// </summary>
        public static string GetTypeID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            if (connectionType == CredentialResolverConnectionType.None)
                return "Cred" + connectionType.ToString();

            if (String.IsNullOrEmpty(connectionSubType))
                return connectionType.ToString();

            return connectionType.ToString() + connectionSubType;
        }

        /// <summary>
        /// Resolves credentials and writes them as plain values into the part of connection chosen
        /// by destination. Returns false when nothing resolved. Throws
        /// UserCancelConnectionException when password use is denied or a prompt inside resolution
        /// is declined. connection is read here for the private vault search ID and after
        /// resolving, so callers pass a non-null connection.
        /// </summary>
        public static bool PrepareCredentials(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination, string privateVaultSearchString = null, CredentialResolveMode credentialResolveMode = CredentialResolveMode.WithLogging)
        {
            // For the private vault search ID, the search string (the argument, or the
            // connection's own) is variable-expanded and looked up by name, and the found ID is
            // stored on the VPN, gateway, data entry or connection field according to destination.
            if (credentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC")
            {
                var toResolve = privateVaultSearchString ?? connection.CredentialPrivateVaultSearchString;

                toResolve = VariableManager.ReplaceVariables(toResolve, connection, escapeDataSource: true);

                if (destination == CredentialRepositoryDestination.VPN)
                    connection.VPN.PersonalConnectionID = PrivateConnectionService.FindConnectionIDByName(toResolve);
                else if (destination == CredentialRepositoryDestination.GatewayServer)
                    connection.RDP.GatewayPersonalConnectionID = PrivateConnectionService.FindConnectionIDByName(toResolve);
                else if (destination == CredentialRepositoryDestination.DataEntry)
                    connection.DataEntry.PersonalConnectionID = PrivateConnectionService.FindConnectionIDByName(toResolve);
                else
                    connection.PersonalConnectionID = PrivateConnectionService.FindConnectionIDByName(toResolve);

            }

            // A null result means nothing could be resolved; the connection then keeps its values,
            // apart from a personal entry ID set above.
            CredentialInfo credentialInfo = GetCredentialResolved(connection, credentialConnectionID, destination, credentialResolveMode);

            if (credentialInfo == null)
                return false;

            // The resolver denied password use: the user is told, and the attempt is aborted by
            // exception rather than by returning false.
            if (!credentialInfo.CanUsePassword)
            {
                UIService.ShowMessage(MsgResources.UnableToResolveCredentialYouDoNotHaveTheRequiredRights);
                throw new UserCancelConnectionException();
            }

            // With this user name format, the format is replaced by the one on the entry behind
            // the credential ID, found by a lookup chosen per ID. The first two IDs look up
            // nothing, and an entry that isn't found leaves the format unchanged.
            if (connection.UserNameFormat == ConnectionUserNameFormat.Format2307)
            {
                Connection credentialConnectionInfo = null;

                switch (credentialConnectionID)
                {
                    case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                        break;
                    case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                        credentialConnectionInfo = PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                        break;
                    case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                        credentialConnectionInfo = TemplateService.CreateMyPersonalCredentials(false);
                        break;
                    case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                        credentialConnectionInfo = GetInheritedCredentialConnection(connection);
                        break;
                    case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                        credentialConnectionInfo = PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                        break;
                    default:
                        credentialConnectionInfo = ConnectionService.FindConnection(credentialConnectionID);
                        break;
                }

                if (credentialConnectionInfo != null)
                    connection.UserNameFormat = credentialConnectionInfo.UserNameFormat;
            }

            // Only for the inherited ID is the resolved private key applied to the connection, and
            // only when it differs from a new DataPrivateKey, so an empty result does not
            // overwrite the connection's key.
            if (credentialConnectionID == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
            {
                DataPrivateKey privateKey = new DataPrivateKey();
                privateKey.PrivateKeyConnectionID = credentialInfo.PrivateKeyConnectionID;
                privateKey.PrivateKeyFileName = credentialInfo.PrivateKeyFileName;
                privateKey.PrivateKeyData = credentialInfo.PrivateKeyData;
                privateKey.PrivateKeyOverridePassword = credentialInfo.PrivateKeyOverridePassword;
                privateKey.PrivateKeyOverrideUsername = credentialInfo.PrivateKeyOverrideUsername;
                privateKey.PrivateKeyPassPhrase = credentialInfo.PrivateKeyPassPhrase;
                privateKey.PrivateKeyPromptForPassPhrase = credentialInfo.PrivateKeyPromptForPassPhrase;
                privateKey.PrivateKeyType = (PrivateKeyType)credentialInfo.PrivateKeyType;

                if (!DataPrivateKey.IsEqual(privateKey, new DataPrivateKey()))
                    ConnectionTypeService.Find(connection).SetPrivateKey(connection, privateKey);
            }

            // This can only lower the flag; a true result leaves the connection's setting
            // unchanged.
            if (credentialInfo.CanUseInsecure == false)
            {
                connection.Credentials.CanUseInsecure = false;
            }

            // Destinations without a case, such as Proxy or None, get nothing written yet still
            // return true.
            switch (destination)
            {
                // References are cleared so the connection now holds plain values. Email and UPN
                // are copied only here and for DataEntry.
                case CredentialRepositoryDestination.ConnectionInformation:
                    connection.CredentialConnectionID = string.Empty;
                    connection.PersonalConnectionID = string.Empty;
                    connection.CredentialDynamicValue = string.Empty;
                    connection.HostUserName = credentialInfo.UserName;
                    connection.HostDomain = credentialInfo.Domain;
                    connection.HostPassword = credentialInfo.Password;

                    connection.MetaInformation.AssociatedEmail = credentialInfo.AssociatedEmail;
                    connection.MetaInformation.UPN = credentialInfo.UPN;
                    break;
                case CredentialRepositoryDestination.VPN:
                    // VPN values go through the VPN type descriptor; without one, neither
                    // references nor values change.
                    var vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);

                    if (vpnTypeDescriptor != null)
                    {
                        connection.VPN.VPNCredentialConnectionID = string.Empty;
                        connection.VPN.PersonalConnectionID = string.Empty;
                        connection.VPN.CredentialDynamicValue = string.Empty;

                        vpnTypeDescriptor.SetUserName(connection, credentialInfo.UserName);
                        vpnTypeDescriptor.SetDomain(connection, credentialInfo.Domain);
                        vpnTypeDescriptor.SetPassword(connection, credentialInfo.Password);
                    }
                    break;
                // The gateway search string is cleared along with the references, so the gateway
                // keeps only the plain values.
                case CredentialRepositoryDestination.GatewayServer:
                    connection.RDP.GatewayCredentialConnectionID = string.Empty;
                    connection.RDP.GatewayPrivateVaultSearchString = string.Empty;
                    connection.RDP.GatewayPersonalConnectionID = string.Empty;
                    connection.RDP.GatewayCredentialDynamicValue = string.Empty;
                    connection.RDP.GatewayUserName = credentialInfo.UserName;
                    connection.RDP.GatewayDomain = credentialInfo.Domain;
                    connection.RDP.GatewayPassword = credentialInfo.Password;
                    break;
                case CredentialRepositoryDestination.Tools:
                    connection.Tools.CredentialConnectionID = string.Empty;
                    connection.Tools.PersonalConnectionID = string.Empty;
                    connection.Tools.CredentialDynamicValue = string.Empty;
                    connection.Tools.UserName = credentialInfo.UserName;
                    connection.Tools.Domain = credentialInfo.Domain;
                    connection.Tools.Password = credentialInfo.Password;
                    break;
                case CredentialRepositoryDestination.DataEntry:
                    // A data entry can have several types; each matching type gets its own fields,
                    // and only Web clears the reference.
                    if (connection.DataEntry.HasType(DataEntryConnectionType.None))
                    {
                        connection.DataEntry.UserName = credentialInfo.UserName;
                        connection.DataEntry.Domain = credentialInfo.Domain;
                        connection.DataEntry.Password = credentialInfo.Password;
                    }

                    if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                    {
                        connection.DataEntry.CredentialConnectionID = string.Empty;
                        connection.DataEntry.WebUserName = credentialInfo.UserName;
                        connection.DataEntry.WebDomain = credentialInfo.Domain;
                        connection.DataEntry.WebPassword = credentialInfo.Password;
                    }

                    connection.MetaInformation.AssociatedEmail = credentialInfo.AssociatedEmail;
                    connection.MetaInformation.UPN = credentialInfo.UPN;
                    break;
                // Requires the ApplicationSendKey type; no domain field is written, and no
                // reference is cleared.
                case CredentialRepositoryDestination.SendKey:
                    if (connection.DataEntry.HasType(DataEntryConnectionType.ApplicationSendKey))
                    {
                        connection.DataEntry.ApplicationSendKeyUsername = credentialInfo.UserName;
                        connection.DataEntry.ApplicationSendKeyPassword = credentialInfo.Password;
                    }
                    break;
                // Proxy fields are set without clearing any reference.
                case CredentialRepositoryDestination.PuttyProxy:
                    {
                        connection.Putty.ProxyUserName = credentialInfo.UserName;
                        connection.Putty.ProxyDomain = credentialInfo.Domain;
                        connection.Putty.ProxyPassword = credentialInfo.Password;
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Copies only the domain, and only when the ID names a stored credential-type entry whose
        /// credential type is None. Destination None is passed to GetCredentialResolved, so its
        /// Guid.Empty prompt condition does not apply; the real destination only picks the field
        /// written.
        /// </summary>
        public static void PrepareCredentialsDomainOnly(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination)
        {
            if (!IsDefaultCredentialEntry(credentialConnectionID))
                return;

            CredentialInfo credentialInfo = GetCredentialResolved(connection, credentialConnectionID, CredentialRepositoryDestination.None, CredentialResolveMode.WithLogging);

            if (credentialInfo == null)
                return;

            // Tools, SendKey and other destinations without a case are left unchanged.
            switch (destination)
            {
                case CredentialRepositoryDestination.ConnectionInformation:
                    connection.HostDomain = credentialInfo.Domain;
                    break;
                case CredentialRepositoryDestination.VPN:
                    var vpnTypeDescriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);

                    if (vpnTypeDescriptor != null)
                    {
                        vpnTypeDescriptor.SetDomain(connection, credentialInfo.Domain);
                    }
                    break;
                case CredentialRepositoryDestination.GatewayServer:
                    connection.RDP.GatewayDomain = credentialInfo.Domain;
                    break;
                case CredentialRepositoryDestination.DataEntry:
                    connection.DataEntry.Domain = credentialInfo.Domain;
                    break;
            }
        }

        /// <summary>
        /// Builds the resolver twice: the first injects dynamic values, then the credentials are
        /// serialized, linked-owner variables resolved against owner, loaded back with the original
        /// Cid, and a second resolver built from that result runs Execute. Returns null when no
        /// descriptor matches or Execute reports failure.
        /// </summary>
        public static CredentialResolver ResolveCredentials(Connection connectionCredential, Connection owner, CredentialRepositoryDestination destination, CredentialResolveMode credentialResolveMode = CredentialResolveMode.WithLogging)
        {
            if (connectionCredential == null)
                return null;

            CredentialsConnection credentialsConnection = connectionCredential.Credentials;

            CredentialResolver resolver = GetResolver(credentialsConnection);

            if (resolver == null)
                return null;

            resolver.CredentialResolveMode = credentialResolveMode;
            // The credentials object passed here is the one serialized next, so anything injection
            // writes into it is carried into the text.
            resolver.InjectDynamicValue(credentialsConnection, owner, destination);

            // Cid is saved and reassigned after loading, so the loaded credentials carry the
            // original Cid whatever the text holds.
            var cid = credentialsConnection.Cid;
            credentialsConnection = SerializationManager.LoadObjectFromString<CredentialsConnection>(VariableManager.ResolveLinkedOwnerVariables(
                                        SerializationManager.SaveObjectToString(credentialsConnection), owner), transformData: false);
            credentialsConnection.Cid = cid;
            // The first resolver is discarded; the second one needs its resolve mode set again.
            resolver = GetResolver(credentialsConnection);
            resolver.CredentialResolveMode = credentialResolveMode;

            if (!resolver.Execute(connectionCredential, owner, destination))
                return null;

            // A credential that forbids password variables turns that off on the owner; a true
            // value never re-enables it.
            if (connectionCredential.AllowPasswordVariable == false
                && owner != null)
            {
                owner.AllowPasswordVariable = false; // We do allow propagation of this setting
            }

            return resolver;
        }

        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
                return;

            if (connection.ConnectionType != ConnectionType.Credential)
                return;

            connection.Credentials.SetConnectionString(connectionString);
        }

        public static void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            if (connection == null)
                return;

            if (connection.ConnectionType != ConnectionType.Credential)
                return;

            connection.Credentials.SetPrivateKey(privateKey);
        }

        /// <summary>
        /// Looks the ID up in the private vault or the main store according to the flag, then asks
        /// the entry's descriptor. False when no entry or no descriptor is found.
        /// </summary>
        public static bool SupportCredentialDynamicValue(string credentialConnectionId, bool isPrivateVault = false)
        {
            Connection credential = isPrivateVault ? PrivateConnectionService.FindConnection(credentialConnectionId) : ConnectionService.FindConnection(credentialConnectionId);

            if (credential == null)
                return false;

            CredentialResolverConnectionTypeDescriptor descriptor = Find(credential);

            if (descriptor == null)
                return false;

            return descriptor.SupportCredentialDynamicValue(credential);
        }

        /// <summary>
        /// Maps an entry action to an open mode; any action without a case, Default included, maps
        /// to Direct.
        /// </summary>
        private static OpenConnectionMode GetOpenConnectionMode(CredentialEntryAction action)
        {
            switch (action)
            {
                case CredentialEntryAction.TryDirectConnection:
                    return OpenConnectionMode.Direct;
                case CredentialEntryAction.ConfirmBeforeDirectConnection:
                    return OpenConnectionMode.DirectPrompt;
                case CredentialEntryAction.PopupSessionCredentialInformation:
                    return OpenConnectionMode.AsIs;
                case CredentialEntryAction.ImpersonateDangerous:
                    return OpenConnectionMode.ImpersonationPreferDirect;
                case CredentialEntryAction.ImpersonateSecure:
                    return OpenConnectionMode.Impersonation;
                default:
                    return OpenConnectionMode.Direct;
            }
        }

        /// <summary>
        /// True only for a stored credential-type entry whose credential type is None.
        /// </summary>
        private static bool IsDefaultCredentialEntry(string credentialConnectionId)
        {
            Connection connection = ConnectionService.FindConnection(credentialConnectionId);

            if (connection == null)
                return false;

            if (connection.ConnectionType != ConnectionType.Credential)
                return false;

            return connection.Credentials.CredentialType == CredentialResolverConnectionType.None;
        }

        /// <summary>
        /// The base descriptors are always registered; the larger set is added only when
        /// ApplicationService.IsRemoteDesktopManager is true, otherwise Find returns null for those
        /// types.
        /// </summary>
        private static void Load()
        {
            LoadDefaultDescriptors();

            if (ApplicationService.IsRemoteDesktopManager)
            {
                LoadRemoteDesktopManagerDescriptors();
            }
        }

        /// <summary>
        /// Private vault search lists data entries from the private vault's credential sources, all
        /// of them when group is empty. Other private vault prompts list credential entries and
        /// generic data entries in the group; otherwise the same filter runs over the main store.
        /// Throws UserCancelConnectionException when nothing is picked.
        /// </summary>
        private static Connection SelectCredentialsFromList(string connectionName, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            Connection[] connections;

            if (promptFromPrivateVault)
            {
                if (isPrivateVaultSearch)
                {
                    connections = PrivateConnectionService.CredentialsAndCredentialDataEntries.Where(c =>
                                                                                                (c.Groups.Contains(group) || String.IsNullOrEmpty(group)) &&
                                                                                                (c.ConnectionType == ConnectionType.DataEntry)).ToArray();
                }
                else
                {
                    connections = PrivateConnectionService.FindConnectionsInGroup(group).Where(c => c.ConnectionType == ConnectionType.Credential
                                                                                              || (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.HasType(DataEntryConnectionType.Generic))).ToArray();
                }
            }
            else
            {
                connections = ConnectionService.FindConnectionsInGroup(group).Where(c => c.ConnectionType == ConnectionType.Credential
                                                                                              || (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.HasType(DataEntryConnectionType.Generic))).ToArray();
            }

            var selectedConnection = ShowCredentialList(connections, connectionName, group, isPrivateVaultSearch, promptFromPrivateVault);

            if (selectedConnection == null)
            {
                throw new UserCancelConnectionException();
            }

            return selectedConnection;
        }

        /// <summary>
        /// A missing descriptor means unsupported; otherwise SupportService decides. connection is
        /// dereferenced, so it must not be null.
        /// </summary>
        public static bool IsSupported(CredentialsConnection connection)
        {
            var descriptor = CredentialTypeManager.Find(connection.CredentialType, connection.ConnectionSubType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        public static bool IsSupported(CredentialResolverConnectionType type, string subType)
        {
            var descriptor = CredentialTypeManager.Find(type, subType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        /// <summary>
        /// Added first, so Find scans these before any optional descriptor.
        /// </summary>
        private static void LoadDefaultDescriptors()
        {
            descriptors.Add(new DefaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new WindowsVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new ConnectionStringCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PrivateKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new OTPCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordListResolverConnectionTypeDescriptor());
        }

        /// <summary>
        /// Appended after the defaults, so a default descriptor with the same type and subtype
        /// would be found first.
        /// </summary>
        private static void LoadRemoteDesktopManagerDescriptors()
        {
            descriptors.Add(new ApiKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AppleKeychainCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AzureKeyVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new SolroTiarkAimCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new SolroTiarkCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DashlaneCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DaldevelHubCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new SOLROTIACredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new FirefoxCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new GoogleChromeCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KeePassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KeeperCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new LastPassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PassPortalCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordSafeCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordstateCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordVaultManagerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PleasantPasswordServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PMProCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new OnePasswordCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new SecretServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new TeamPassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new TrueKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new ZohoVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new BitwardenCredentialResolverConnectionTypeDescriptor());
        }

        /// <summary>
        /// The lambda captures the picked entry and it is returned after ThreadManager.Invoke; null
        /// stays when the delegate set nothing.
        /// </summary>
        private static Connection ShowCredentialList(Connection[] connections, string connectionName, string group, bool isPrivateVaultSearch, bool promptFromPrivateVault)
        {
            Connection credential = null;
            ThreadManager.Invoke(() =>
            {
                credential = UIService.ShowSelectCredentialsFromList(connections, group, promptFromPrivateVault, isPrivateVaultSearch);
            }, false, false);
            return credential;
        }
    }
}
