/*
 * Holds one static ActionState per command of the ribbon, the menus and the dashboards, each
 * created once and shared by every control that uses it. An Enabled delegate receives the source
 * and a states object whose flags (IsEditable, IsDataSourceReady, HasSelection,
 * HasSingleConnection, IsRootSelected and the like) decide sensitivity. Command receives the same
 * IConnectionSource and works on its current connection or selection, mostly by calling
 * ActionManager. Some commands only act when the source is a ConnectionTreeView. The clipboard
 * commands read credentials through the private Credentials helper, which resolves the entry's
 * effective credentials.
 */
using Client;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The state of each action of the ribbon, the menus and the dashboards: when it is enabled
    /// and what it does on the selection it is given.
    /// </summary>
    public static class ActionStateManager
    {
        public static ActionState AboutState { get; } = new ActionState { Command = source => ActionManager.ShowAbout() };

        public static ActionState AddConnectionState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable, Command = source => ActionManager.AddConnection(source) };

        public static ActionState AddCredentialState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable, Command = source => ActionManager.AddCredential(source) };

        public static ActionState AddDataEntryState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable, Command = source => ActionManager.AddDataEntry(source) };

        public static ActionState AddEntryState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable, Command = source => ActionManager.AddEntry(source) };

        public static ActionState AddGroupState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable, Command = source => ActionManager.AddGroup(source) };

        /// <summary>
        /// The result of the search is selected in the tree only when the source is a
        /// ConnectionTreeView; from any other source the search runs and its result is dropped.
        /// </summary>
        public static ActionState AdvancedSearchState { get; } = new ActionState { Enabled = (source, states) => states.IsDataSourceReady, Command = source => (source as ConnectionTreeView)?.SelectConnection(ActionManager.AdvancedSearch()) };

        /// <summary>
        /// Switches the main view to the vault; it only needs the data source to be ready, not a
        /// selection.
        /// </summary>
        public static ActionState AllConnectionState { get; } = new ActionState { Enabled = (source, states) => states.IsDataSourceReady, Command = source => UIManager.ViewMode = ViewMode.Vault };

        /// <summary>
        /// Needs exactly one entry selected and attachment support; with both, the current
        /// connection's attachments are shown.
        /// </summary>
        public static ActionState AttachmentsState { get; } = new ActionState { Enabled = (source, states) => states.HasSingleConnection && AttachmentManager.IsSupported, Command = source => ActionManager.ShowAttachments(source?.CurrentConnection) };

        public static ActionState CheckVersionState { get; } = new ActionState { Command = source => UpdateService.CheckForUpdateAsync(false, false) };

        /// <summary>
        /// The domain comes from the resolved credentials, so an entry that links to a credential
        /// entry copies that entry's domain.
        /// </summary>
        public static ActionState ClipboardDomainState { get; } = new ActionState { Enabled = (source, states) => states.HasSingleConnection, Command = source => ClipboardManager.SetText(Credentials(source).Domain) };

        public static ActionState ClipboardHostState { get; } = new ActionState { Enabled = (source, states) => states.HasSingleConnection, Command = source => ClipboardManager.SetText(ConnectionTypeService.GetHost(source?.CurrentConnection)) };

        public static ActionState ClipboardPasswordState { get; } = new ActionState
        {
            Enabled = (source, states) => states.HasSingleConnection,
            Command = source =>
            {
                // When revealing the password is not allowed, nothing is copied and no message is
                // shown.
                if (SecurityManager.AllowRevealPassword(source.CurrentConnection))
                {
                    ClipboardManager.SetText(Credentials(source).Password);
                }
            }
        };

        /// <summary>
        /// The ?. gives null when no type descriptor matches the entry, and that null is what goes
        /// to the clipboard.
        /// </summary>
        public static ActionState ClipboardUrlState { get; } = new ActionState { Enabled = (source, states) => states.HasSingleConnection, Command = source => ClipboardManager.SetText(ConnectionTypeService.Find(source.CurrentConnection)?.GetHostUrl(source.CurrentConnection)) };

        public static ActionState ClipboardUserNameAndPasswordState { get; } = new ActionState
        {
            Enabled = (source, states) => states.HasSingleConnection,
            Command = source =>
            {
                if (SecurityManager.AllowRevealPassword(source.CurrentConnection))
                {
                    // User name and password are joined by a tab, for example "admin" and "secret"
                    // become "admin\tsecret". The credentials are resolved twice, once for each
                    // part.
                    ClipboardManager.SetText(Credentials(source).UserName + "\t" + Credentials(source).Password);
                }
            }
        };

        public static ActionState ClipboardUserNameState { get; } = new ActionState { Enabled = (source, states) => states.HasSingleConnection, Command = source => ClipboardManager.SetText(Credentials(source).UserName) };

        public static ActionState CloneConnectionState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable && states.HasSingleConnection, Command = source => ActionManager.CloneConnection(source) };

        /// <summary>
        /// Only a connection currently opened embedded can be closed here; an externally opened
        /// session leaves the button insensitive.
        /// </summary>
        public static ActionState CloseSessionState { get; } = new ActionState
        {
            Enabled = (source, states) => states.Connection != null && OpenedConnectionManager.IsOpenedEmbedded(states.Connection),
            Command = source => ActionManager.CloseConnection(source?.CurrentConnection)
        };

        /// <summary>
        /// Dashlane is a kind that the program lists as unsupported: its button stays insensitive.
        /// </summary>
        public static ActionState DashlaneMyAccountSettingsState { get; } = new ActionState { Enabled = (source, states) => false };

        public static ActionState DatabaseSettingsState { get; } = new ActionState
        {
            Enabled = (source, states) => states.IsDataSourceReady,
            Command = source => ActionManager.ShowDataSourceSettings()
        };

        public static ActionState DataSourcesState { get; } = new ActionState { Command = source => ActionManager.ShowDataSources() };

        /// <summary>
        /// The root cannot be deleted, and a multi-entry selection is allowed, unlike the
        /// single-entry actions.
        /// </summary>
        public static ActionState DeleteConnectionState { get; } = new ActionState
        {
            Enabled = (source, states) => states.IsEditable && states.HasSelection && !states.IsRootSelected,
            Command = source => ActionManager.DeleteConnections(source)
        };

        public static ActionState EditConnectionState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable && states.HasSelection && !states.IsRootSelected, Command = source => ActionManager.EditConnection(source) };

        public static ActionState ExitState { get; } = new ActionState { Command = source => ActionManager.QuitApplication() };

        /// <summary>
        /// The two "all" exports pass the same ConnectionService.Connections and differ only in the
        /// extra true argument, like the two selection exports below.
        /// </summary>
        public static ActionState ExportAllConnectionsState { get; } = new ActionState { Enabled = (source, states) => states.IsDataSourceReady, Command = source => ActionManager.ExportConnections(ConnectionService.Connections, true) };

        public static ActionState ExportAllConnectionsXmlState { get; } = new ActionState { Enabled = (source, states) => states.IsDataSourceReady, Command = source => ActionManager.ExportConnections(ConnectionService.Connections) };

        /// <summary>
        /// Exports the selection together with its folders, and it needs only a selection, not the
        /// editable flag.
        /// </summary>
        public static ActionState ExportSelectionState { get; } = new ActionState { Enabled = (source, states) => states.HasSelection, Command = source => ActionManager.ExportConnections(source?.CurrentConnectionsWithGroups, true) };

        public static ActionState ExportSelectionXmlState { get; } = new ActionState { Enabled = (source, states) => states.HasSelection, Command = source => ActionManager.ExportConnections(source?.CurrentConnectionsWithGroups) };

        /// <summary>
        /// The ribbon's export button only opens its submenu.
        /// </summary>
        public static ActionState ExportState { get; } = new ActionState { Enabled = (source, states) => states.IsDataSourceReady };

        public static ActionState ForumState { get; } = new ActionState { Command = source => TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteForum) };

        public static ActionState HelpOnlineState { get; } = new ActionState { Command = source => TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHelp) };

        public static ActionState HomePageState { get; } = new ActionState { Command = source => TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHome) };

        public static ActionState ImportConnectionState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable, Command = source => ActionManager.ImportConnectionsFromXml(source) };

        /// <summary>
        /// The ribbon's import button only opens its submenu.
        /// </summary>
        public static ActionState ImportState { get; } = new ActionState { Enabled = (source, states) => states.IsEditable };

        public static ActionState MyAccountInfoState { get; } = new ActionState { Command = source => ActionManager.ShowMyAccountInfo() };

        /// <summary>
        /// Embedded opening needs exactly one selected entry, while OpenSessionState below only
        /// needs states.Connection to be set.
        /// </summary>
        public static ActionState OpenEmbeddedState { get; } = new ActionState
        {
            Enabled = (source, states) => states.HasSingleConnection,
            Command = source => ActionManager.OpenConnection(source?.CurrentConnection, OpenConnectionMode.Embedded)
        };

        public static ActionState OpenedConnectionState { get; } = new ActionState { Command = source => UIManager.ViewMode = ViewMode.OpenedSession };

        public static ActionState OpenFullscreenState { get; } = new ActionState { Enabled = (source, states) => states.HasSingleConnection, Command = source => ActionManager.OpenConnectionFullscreen(source?.CurrentConnection) };

        public static ActionState OpenSessionState { get; } = new ActionState
        {
            Enabled = (source, states) => states.Connection != null,
            Command = source => ActionManager.OpenConnection(source?.CurrentConnection, OpenConnectionMode.Default)
        };

        public static ActionState OptionsState { get; } = new ActionState { Command = source => ActionManager.ShowOptions() };

        public static ActionState PasswordGeneratorState { get; } = new ActionState { Command = source => UIManager.ShowPasswordGenerator(false) };

        /// <summary>
        /// Depends only on personal vault support; selection and data source readiness play no
        /// part.
        /// </summary>
        public static ActionState PersonalConnectionState { get; } = new ActionState
        {
            Enabled = (source, states) => PrivateConnectionManager.IsSupported,
            Command = source => UIManager.ViewMode = ViewMode.PersonalVault
        };

        /// <summary>
        /// Password Manager Pro is a kind that the program lists as unsupported: its button stays
        /// insensitive.
        /// </summary>
        public static ActionState PMProUserSettingsManagerState { get; } = new ActionState { Enabled = (source, states) => false };

        public static ActionState RefreshState { get; } = new ActionState
        {
            Enabled = (source, states) => states.IsDataSourceReady,
            Command = source => ActionManager.RefreshConnections()
        };

        public static ActionState RegisterVersionState { get; } = new ActionState { Command = source => ActionManager.ShowRegistration() };

        /// <summary>
        /// Renaming allows a single entry or a folder but not the root, and it only starts on a
        /// ConnectionTreeView; other sources ignore the command.
        /// </summary>
        public static ActionState RenameConnectionState { get; } = new ActionState
        {
            Enabled = (source, states) => states.IsEditable && (states.HasSingleConnection || states.IsGroupSelected) && !states.IsRootSelected,
            Command = source => (source as ConnectionTreeView)?.BeginRename()
        };

        public static ActionState ViewLogState { get; } = new ActionState { Command = source => ActionManager.ViewLog() };

        /// <summary>
        /// The credentials of the selected entry as it uses them: those of the credential entry it
        /// links to, of its folders, or its own, each read through its type descriptor.
        /// </summary>
        private static CredentialInfo Credentials(IConnectionSource source)
        {
            // When there is no current connection or nothing resolves, an empty CredentialInfo is
            // returned, so callers can read Domain, UserName and Password without a null check.
            return CredentialTypeManager.GetProcessedCredentials(source?.CurrentConnection) ?? new CredentialInfo();
        }
    }
}
