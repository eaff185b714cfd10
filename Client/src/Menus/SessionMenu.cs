/*
 * Builds the context menu for an IConnectionSource from the "Menus.SessionMenu" definition,
 * registers its items with action states and applies them at once from that source. The public
 * constructor then relabels the delete item when the current connection is a PasswordManagerAccess
 * entry: it counts the other entries in the active view whose group contains that entry's group
 * and shows the count in the label. Unlike the main menu, the states are evaluated only during
 * construction, because no public refresh method exists.
 */
using System; 
using System.Collections.Generic;


using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Views.Controls;

namespace Client.Menus
{
    public class SessionMenu : Menu
    {
        /// <summary>
        /// Runs after the private constructor, so fields are bound and action states applied before
        /// mnuDeleteWidget.Visible is read; a null source or a null current connection skips the
        /// relabel and keeps the label from the definition.
        /// </summary>
        public SessionMenu(IConnectionSource source) : this(source, BuilderHelper.CreateBuilder("Menus.SessionMenu"))
        {
            Connection connection = source?.CurrentConnectionWithGroup;
            if (this.mnuDeleteWidget.Visible && connection != null && connection.ConnectionType == ConnectionType.PasswordManagerAccess)
            {
                List<Connection> connectionsToDelete = new List<Connection>();
                // Personal view reads PrivateConnectionManager's list; any other view mode reads
                // ConnectionManager's.
                var list = UIService.ViewMode == ViewMode.Personal ? PrivateConnectionManager.Connections : ConnectionManager.Connections;

                foreach (var con in list)
                {
                    // The current entry itself is excluded by ID. The group test is a substring
                    // match: with current group "Servers", entries in "Servers" and "Servers\Web"
                    // both count, while an entry in "Web" does not.
                    if (con.ID != connection.ID && con.Group.Contains(connection.Group))
                    {
                        connectionsToDelete.Add(con);
                    }
                }

                // With no matches the label stays as defined.
                if (connectionsToDelete.Count > 0)
                {
                    var translateFolder = LocalizationManager.Source.GetTranslation("lblFolder", LocalizationManager.UICulture);
                    var translateDeleteFolder = LocalizationManager.Source.GetTranslation("lblDelete", LocalizationManager.UICulture);

                    // A count of 1 formats MsgResources.XEntry, and 2 or more formats XEntries;
                    // for example, 3 matches give XEntries formatted with 3, and the label becomes
                    // the translated delete word, a space, the translated folder word and that
                    // text in parentheses.
                    string s = (connectionsToDelete.Count > 1 ? string.Format(MsgResources.XEntries, connectionsToDelete.Count) : string.Format(MsgResources.XEntry, connectionsToDelete.Count));
                    this.mnuDeleteWidget.Label = translateDeleteFolder + " " + translateFolder + " (" + s + ")";
                }
            }
        }

        [Builder.Object]
        private readonly MenuItem mnuDeleteWidget;
        [Builder.Object]
        private readonly MenuItem mnuAdd;
        [Builder.Object]
        private readonly MenuItem mnuAddConnection;
        [Builder.Object]
        private readonly MenuItem mnuAddCredential;
        [Builder.Object]
        private readonly MenuItem mnuAddDataEntry;
        [Builder.Object]
        private readonly MenuItem mnuAddEntry;
        [Builder.Object]
        private readonly MenuItem mnuAddGroup;
        [Builder.Object]
        private readonly MenuItem mnuCloneConnection;
        [Builder.Object]
        private readonly MenuItem mnuClose;
        [Builder.Object]
        private readonly MenuItem mnuCustomOpen;
        [Builder.Object]
        private readonly MenuItem mnuDelete;
        [Builder.Object]
        private readonly MenuItem mnuEditEntry;
        [Builder.Object]
        private readonly MenuItem mnuExportSelection;
        [Builder.Object]
        private readonly MenuItem mnuExportSelectionXml;
        [Builder.Object]
        private readonly MenuItem mnuExportAll;
        [Builder.Object]
        private readonly MenuItem mnuExportAllXml;
        [Builder.Object]
        private readonly MenuItem mnuImportConnection;
        [Builder.Object]
        private readonly MenuItem mnuOpen;
        [Builder.Object]
        private readonly MenuItem mnuOpenEmbeddedConnection;
        [Builder.Object]
        private readonly MenuItem mnuOpenFullScreenConnection;
        [Builder.Object]
        private readonly MenuItem mnuRename;

        /// <summary>
        /// Same widget-to-state pairing as the main menu; each XML export item is tied to the same
        /// state as its plain counterpart, so each pair is updated together.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();

        /// <summary>
        /// The base call wraps the builder's "SessionMenu" object; Autoconnect then binds the
        /// fields and must run before anything touches them.
        /// </summary>
        private SessionMenu(IConnectionSource source, Builder builder) : base(builder.GetRawOwnedObject("SessionMenu"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Stored before the refresh below, which reads Source; a null source is stored
            // unchanged.
            this.Source = source;

            this.actionButtons.Add(new ActionButton(this.mnuClose) { ActionState = ActionStateManager.CloseSessionState });
            this.actionButtons.Add(new ActionButton(this.mnuOpen) { ActionState = ActionStateManager.OpenSessionState });
            this.actionButtons.Add(new ActionButton(this.mnuCustomOpen, false) { ActionState = ActionStateManager.OpenSessionState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenFullScreenConnection) { ActionState = ActionStateManager.OpenFullscreenState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenEmbeddedConnection) { ActionState = ActionStateManager.OpenEmbeddedState });
            this.actionButtons.Add(new ActionButton(this.mnuDeleteWidget) { ActionState = ActionStateManager.DeleteConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuCloneConnection) { ActionState = ActionStateManager.CloneConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuAdd, false) { ActionState = ActionStateManager.AddEntryState });
            this.actionButtons.Add(new ActionButton(this.mnuAddConnection) { ActionState = ActionStateManager.AddConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuAddCredential) { ActionState = ActionStateManager.AddCredentialState });
            this.actionButtons.Add(new ActionButton(this.mnuAddDataEntry) { ActionState = ActionStateManager.AddDataEntryState });
            this.actionButtons.Add(new ActionButton(this.mnuAddEntry) { ActionState = ActionStateManager.AddEntryState });
            this.actionButtons.Add(new ActionButton(this.mnuAddGroup) { ActionState = ActionStateManager.AddGroupState });
            this.actionButtons.Add(new ActionButton(this.mnuEditEntry) { ActionState = ActionStateManager.EditConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuRename) { ActionState = ActionStateManager.RenameConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuImportConnection) { ActionState = ActionStateManager.ImportConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuExportSelection) { ActionState = ActionStateManager.ExportSelectionState });
            this.actionButtons.Add(new ActionButton(this.mnuExportSelectionXml) { ActionState = ActionStateManager.ExportSelectionState });
            this.actionButtons.Add(new ActionButton(this.mnuExportAll) { ActionState = ActionStateManager.ExportAllConnectionsState });
            this.actionButtons.Add(new ActionButton(this.mnuExportAllXml) { ActionState = ActionStateManager.ExportAllConnectionsState });
            // Applies the states once, from this menu's own source rather than from the main
            // form's tree.
            this.RefreshActionButtons();
        }

        /// <summary>
        /// Get-only; set once in the constructor.
        /// </summary>
        private IConnectionSource Source { get; }

        private void RefreshActionButtons()
        {
            ConnectionControlStates states = new ConnectionControlStates(this.Source);
            this.actionButtons.ForEach((ActionButton button) =>
            {
                button.SetControlState(this.Source, states);
            });
        }
    }
}
