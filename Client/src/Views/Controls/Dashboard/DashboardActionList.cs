/*
 * Shows a single-column list of dashboard buttons, one for each action type passed in and in that
 * order. A static table gives each action type its label and ActionState. The constructor builds
 * an ActionButton from that table entry and keeps every button so RefreshActionButtons can reach
 * them. A refresh computes the control states from Source once and hands them to every button.
 */
using System.Collections.Generic;
using Client.Enums;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Controls.Dashboard
{
    /// <summary>
    /// The buttons of a dashboard, one per allowed action, each acting like the ribbon button of
    /// the same action.
    /// </summary>
    public class DashboardActionList : FlowBox
    {
        /// <summary>
        /// Every action a dashboard may list must appear in this table; a type missing here makes
        /// the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DashboardActionType, (string Text, ActionState State)> actions = new Dictionary<DashboardActionType, (string, ActionState)>
        {
            { DashboardActionType.ADD_ENTRY, (UIResources.mnuAddEntry, ActionStateManager.AddEntryState) },
            { DashboardActionType.ADD_SESSION, (UIResources.mnuAddConnection, ActionStateManager.AddConnectionState) },
            { DashboardActionType.ADD_FOLDER, (UIResources.mnuAddGroup, ActionStateManager.AddGroupState) },
            { DashboardActionType.ADD_DATA_ENTRY, (UIResources.mnuAddDataEntry, ActionStateManager.AddDataEntryState) },
            { DashboardActionType.ADD_CREDENTIALS, (UIResources.mnuAddCredential, ActionStateManager.AddCredentialState) },
            { DashboardActionType.OPEN_SESSION, (UIResources.mnuOpenConnection, ActionStateManager.OpenSessionState) },
            { DashboardActionType.CLOSE_SESSION, (UIResources.mnuCloseSession, ActionStateManager.CloseSessionState) },
            { DashboardActionType.EDIT_SESSION, (UIResources.mnuEditConnection, ActionStateManager.EditConnectionState) },
            { DashboardActionType.COPY_USERNAME_PASSWORD, (UIResources.mnuClipboardUserNameAndPassword, ActionStateManager.ClipboardUserNameAndPasswordState) },
            { DashboardActionType.COPY_USERNAME, (UIResources.mnuClipboardUserName, ActionStateManager.ClipboardUserNameState) },
            { DashboardActionType.COPY_PASSWORD, (UIResources.mnuClipboardPassword, ActionStateManager.ClipboardPasswordState) },
            { DashboardActionType.COPY_DOMAIN, (UIResources.mnuClipboardDomain, ActionStateManager.ClipboardDomainState) },
            { DashboardActionType.ADMIN_SYSTEM_SETTINGS, (UIResources.mnuDatabaseSettings, ActionStateManager.DatabaseSettingsState) }
        };

        /// <summary>
        /// The buttons are kept alongside the flow box children so a refresh reaches each
        /// ActionButton directly.
        /// </summary>
        private readonly List<ActionButton> buttons = new List<ActionButton>();

        public DashboardActionList(List<DashboardActionType> allowedActions)
        {
            this.SelectionMode = Gtk.SelectionMode.None;
            // One child per line turns the flow box into a single column, and with SelectionMode
            // None its rows cannot be selected.
            this.MaxChildrenPerLine = 1;
            this.Valign = Align.Start;
            // Buttons follow the order of allowedActions, and a type listed twice gives two
            // buttons.
            foreach (var actionType in allowedActions)
            {
                var action = actions[actionType];
                var button = new ActionButton(new Button(action.Text)) { ActionState = action.State };
                this.buttons.Add(button);
                this.Add(button);
            }
        }

        /// <summary>
        /// The selection that the buttons act on; null for actions that need none.
        /// </summary>
        public IConnectionSource Source { get; set; }

        public void RefreshActionButtons()
        {
            // The states are built once per refresh from Source and shared by all buttons, rather
            // than recomputed for each button.
            var states = new ConnectionControlStates(this.Source);
            foreach (var button in this.buttons)
            {
                button.SetControlState(this.Source, states);
            }
        }
    }
}
