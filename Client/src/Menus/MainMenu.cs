/*
 * Builds a Notebook from the "Menus.MainMenu" builder definition, binds its buttons and submenu
 * popovers through Autoconnect, translates them, and pairs every Button field with an action state
 * in actionButtons. SetControlStates later walks that list with one ConnectionControlStates built
 * from the main form's tree source, so every registered button is judged against the same
 * snapshot. After setup, labels are rewritten once: leaf labels go through StringUtils.TrimDots,
 * and labels inside a MenuButton also get a trailing arrow. The toggle handlers are not called
 * anywhere in the code; Autoconnect connects them by name from the builder definition.
 */
using System;
using System.Collections.Generic;

using Gtk;

using Client.Helpers;
using Client.Views.Controls;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

using Daldevel.Utils;

namespace Client.Menus
{
    public partial class MainMenu : Notebook
    {
        /// <summary>
        /// Loads the "Menus.MainMenu" definition and hands the builder to the private constructor,
        /// which does all the binding, so callers never handle the builder.
        /// </summary>
        public MainMenu() : this(BuilderHelper.CreateBuilder("Menus.MainMenu"))
        {
        }

        /// <summary>
        /// A GTK popover is not a child of the widget it points at, so walks over this Notebook's
        /// children do not reach these submenus; that is why the constructor translates each one
        /// separately.
        /// </summary>
        [Builder.Object]
        private readonly Popover accountSettingsSubmenu;
        [Builder.Object]
        private readonly PopoverMenu importSubmenu;
        [Builder.Object]
        private readonly PopoverMenu exportSubmenu;
        [Builder.Object]
        private readonly Popover templatesSubmenu;
        [Builder.Object]
        private readonly Popover statusSubmenu;
        [Builder.Object]
        private readonly Popover playListSubmenu;
        [Builder.Object]
        private readonly Popover batchEditSubmenu;
        [Builder.Object]
        private readonly Popover openSessionSubmenu;
        [Builder.Object]
        private readonly Popover newEntrySubmenu;

        /// <summary>
        /// Filled by Autoconnect, which matches each field name to an object id in the definition;
        /// each of these buttons is registered in actionButtons by the constructor.
        /// </summary>
        [Builder.Object]
        private readonly Button mnuAbout;
        [Builder.Object]
        private readonly Button mnuAddConnection;
        [Builder.Object]
        private readonly Button mnuAddCredential;
        [Builder.Object]
        private readonly Button mnuAddDataEntry;
        [Builder.Object]
        private readonly Button mnuAddEntry;
        [Builder.Object]
        private readonly Button mnuAddEntry2;
        [Builder.Object]
        private readonly Button mnuAddGroup;
        [Builder.Object]
        private readonly Button mnuAdvancedSearch;
        [Builder.Object]
        private readonly Button mnuAllConnection;
        [Builder.Object]
        private readonly Button mnuAttachments;
        [Builder.Object]
        private readonly Button mnuCheckVersion;
        [Builder.Object]
        private readonly Button mnuClipboardDomain;
        [Builder.Object]
        private readonly Button mnuClipboardHost;
        [Builder.Object]
        private readonly Button mnuClipboardPassword;
        [Builder.Object]
        private readonly Button mnuClipboardUrl;
        [Builder.Object]
        private readonly Button mnuClipboardUserNameAndPassword;
        [Builder.Object]
        private readonly Button mnuClipboardUserName;
        [Builder.Object]
        private readonly Button mnuCloneConnection;
        [Builder.Object]
        private readonly Button mnuDatabaseSettings;
        [Builder.Object]
        private readonly Button mnuDeleteConnection;
        [Builder.Object]
        private readonly Button mnuEditConnection;
        [Builder.Object]
        private readonly Button mnuForum;
        [Builder.Object]
        private readonly Button mnuHelpOnline;
        [Builder.Object]
        private readonly Button mnuHomePage;
        [Builder.Object]
        private readonly Button mnuOpenConnection;
        [Builder.Object]
        private readonly Button mnuOpenConnection2;
        [Builder.Object]
        private readonly Button mnuOpenedConnection;
        [Builder.Object]
        private readonly Button mnuOpenEmbeddedConnection;
        [Builder.Object]
        private readonly Button mnuOpenFullScreenConnection;
        [Builder.Object]
        private readonly Button mnuPasswordGenerator;
        [Builder.Object]
        private readonly Button mnuPersonalConnection;
        [Builder.Object]
        private readonly Button mnuRegisterVersion;
        [Builder.Object]
        private readonly Button mnuRenameConnection;

        [Builder.Object]
        private readonly Button mnuImport;
        [Builder.Object]
        private readonly Button mnuImportConnection;

        [Builder.Object]
        private readonly Button mnuExport;
        [Builder.Object]
        private readonly Button mnuExportSelection;
        [Builder.Object]
        private readonly Button mnuExportSelection2;
        [Builder.Object]
        private readonly Button mnuExportSelectionXml;
        [Builder.Object]
        private readonly Button mnuExportAll;
        [Builder.Object]
        private readonly Button mnuExportAllXml;

        [Builder.Object]
        private readonly Button mnuRefresh;
        [Builder.Object]
        private readonly Button mnuDataSources;
        [Builder.Object]
        private readonly Button mnuOptions;

        [Builder.Object]
        private readonly Button mnuMyAccountInfo;
        [Builder.Object]
        private readonly Button mnuDashlaneMyAccountSettings;
        [Builder.Object]
        private readonly Button mnuPMProUserSettingsManager;

        [Builder.Object]
        private readonly Button mnuExit;
        [Builder.Object]
        private readonly Button mnuViewLog;

        /// <summary>
        /// Widget-to-state pairs, filled once in the constructor and walked on every refresh; a few
        /// states are registered twice so that two buttons for the same action are updated
        /// together.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();

        /// <summary>
        /// The base call wraps the builder's native "MainWidget" object as this Notebook before any
        /// field is bound.
        /// </summary>
        private MainMenu(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must come first: it fills every [Builder.Object] field and hooks handlers such as
            // OnToggleDashboard; until then the fields are null, and the Translate and
            // ActionButton calls below would receive null.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // Translated one by one because these popovers sit outside the Notebook's child tree
            // that the call above works on.
            BuilderHelper.Translate(accountSettingsSubmenu);
            BuilderHelper.Translate(importSubmenu);
            BuilderHelper.Translate(exportSubmenu);
            BuilderHelper.Translate(templatesSubmenu);
            BuilderHelper.Translate(statusSubmenu);
            BuilderHelper.Translate(playListSubmenu);
            BuilderHelper.Translate(batchEditSubmenu);
            BuilderHelper.Translate(openSessionSubmenu);
            BuilderHelper.Translate(newEntrySubmenu);

            // The state assigned here is what SetControlStates later applies to the button; each
            // button's state is fixed for the menu's lifetime, since the list is never rebuilt.
            this.actionButtons.Add(new ActionButton(this.mnuAbout) { ActionState = ActionStateManager.AboutState });
            this.actionButtons.Add(new ActionButton(this.mnuAddConnection) { ActionState = ActionStateManager.AddConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuAddCredential) { ActionState = ActionStateManager.AddCredentialState });
            this.actionButtons.Add(new ActionButton(this.mnuAddEntry) { ActionState = ActionStateManager.AddEntryState });
            // mnuAddEntry2 shares AddEntryState with mnuAddEntry and is built with false as a
            // second argument; mnuOpenConnection2 follows the same pattern, while
            // mnuExportSelection2 shares ExportSelectionState using the one-argument form.
            this.actionButtons.Add(new ActionButton(this.mnuAddEntry2, false) { ActionState = ActionStateManager.AddEntryState });
            this.actionButtons.Add(new ActionButton(this.mnuAddDataEntry) { ActionState = ActionStateManager.AddDataEntryState });
            this.actionButtons.Add(new ActionButton(this.mnuAdvancedSearch) { ActionState = ActionStateManager.AdvancedSearchState });
            this.actionButtons.Add(new ActionButton(this.mnuAllConnection) { ActionState = ActionStateManager.AllConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuAttachments) { ActionState = ActionStateManager.AttachmentsState });
            this.actionButtons.Add(new ActionButton(this.mnuDatabaseSettings) { ActionState = ActionStateManager.DatabaseSettingsState });
            this.actionButtons.Add(new ActionButton(this.mnuAddGroup) { ActionState = ActionStateManager.AddGroupState });
            this.actionButtons.Add(new ActionButton(this.mnuCheckVersion) { ActionState = ActionStateManager.CheckVersionState });
            this.actionButtons.Add(new ActionButton(this.mnuCloneConnection) { ActionState = ActionStateManager.CloneConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenConnection) { ActionState = ActionStateManager.OpenSessionState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenConnection2, false) { ActionState = ActionStateManager.OpenSessionState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenedConnection) { ActionState = ActionStateManager.OpenedConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenEmbeddedConnection) { ActionState = ActionStateManager.OpenEmbeddedState });
            this.actionButtons.Add(new ActionButton(this.mnuOpenFullScreenConnection) { ActionState = ActionStateManager.OpenFullscreenState });
            this.actionButtons.Add(new ActionButton(this.mnuPersonalConnection) { ActionState = ActionStateManager.PersonalConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuPasswordGenerator) { ActionState = ActionStateManager.PasswordGeneratorState });
            this.actionButtons.Add(new ActionButton(this.mnuRegisterVersion) { ActionState = ActionStateManager.RegisterVersionState });
            this.actionButtons.Add(new ActionButton(this.mnuRenameConnection) { ActionState = ActionStateManager.RenameConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuDeleteConnection) { ActionState = ActionStateManager.DeleteConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuEditConnection) { ActionState = ActionStateManager.EditConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuForum) { ActionState = ActionStateManager.ForumState });
            this.actionButtons.Add(new ActionButton(this.mnuHelpOnline) { ActionState = ActionStateManager.HelpOnlineState });
            this.actionButtons.Add(new ActionButton(this.mnuHomePage) { ActionState = ActionStateManager.HomePageState });
            this.actionButtons.Add(new ActionButton(this.mnuClipboardDomain) { ActionState = ActionStateManager.ClipboardDomainState });
            this.actionButtons.Add(new ActionButton(this.mnuClipboardHost) { ActionState = ActionStateManager.ClipboardHostState });
            this.actionButtons.Add(new ActionButton(this.mnuClipboardPassword) { ActionState = ActionStateManager.ClipboardPasswordState });
            this.actionButtons.Add(new ActionButton(this.mnuClipboardUrl) { ActionState = ActionStateManager.ClipboardUrlState });
            this.actionButtons.Add(new ActionButton(this.mnuClipboardUserName) { ActionState = ActionStateManager.ClipboardUserNameState });
            this.actionButtons.Add(new ActionButton(this.mnuClipboardUserNameAndPassword) { ActionState = ActionStateManager.ClipboardUserNameAndPasswordState });
            this.actionButtons.Add(new ActionButton(this.mnuImport) { ActionState = ActionStateManager.ImportState });
            this.actionButtons.Add(new ActionButton(this.mnuImportConnection) { ActionState = ActionStateManager.ImportConnectionState });
            this.actionButtons.Add(new ActionButton(this.mnuExport) { ActionState = ActionStateManager.ExportState });
            this.actionButtons.Add(new ActionButton(this.mnuExportSelection) { ActionState = ActionStateManager.ExportSelectionState });
            this.actionButtons.Add(new ActionButton(this.mnuExportSelection2) { ActionState = ActionStateManager.ExportSelectionState });
            this.actionButtons.Add(new ActionButton(this.mnuExportSelectionXml) { ActionState = ActionStateManager.ExportSelectionXmlState });
            this.actionButtons.Add(new ActionButton(this.mnuExportAll) { ActionState = ActionStateManager.ExportAllConnectionsState });
            this.actionButtons.Add(new ActionButton(this.mnuExportAllXml) { ActionState = ActionStateManager.ExportAllConnectionsXmlState });
            this.actionButtons.Add(new ActionButton(this.mnuRefresh) { ActionState = ActionStateManager.RefreshState });
            this.actionButtons.Add(new ActionButton(this.mnuDataSources) { ActionState = ActionStateManager.DataSourcesState });
            this.actionButtons.Add(new ActionButton(this.mnuOptions) { ActionState = ActionStateManager.OptionsState });
            this.actionButtons.Add(new ActionButton(this.mnuMyAccountInfo) { ActionState = ActionStateManager.MyAccountInfoState });
            this.actionButtons.Add(new ActionButton(this.mnuDashlaneMyAccountSettings) { ActionState = ActionStateManager.DashlaneMyAccountSettingsState });
            this.actionButtons.Add(new ActionButton(this.mnuPMProUserSettingsManager) { ActionState = ActionStateManager.PMProUserSettingsManagerState });
            this.actionButtons.Add(new ActionButton(this.mnuExit) { ActionState = ActionStateManager.ExitState });
            this.actionButtons.Add(new ActionButton(this.mnuViewLog) { ActionState = ActionStateManager.ViewLogState });

            // Placed after Autoconnect, so batchEditSubmenu is already bound, and before the label
            // pass.
            this.FillBatchEditSubmenu();

            // Runs last, after Translate, so trimming and the arrow suffix apply to the translated
            // text; a second run would add a second arrow to each menu button label.
            this.PrepareWidgetLabels(this);
        }

        /// <summary>
        /// The constructor does not call RefreshActionButtons, so button states are applied only
        /// through this method.
        /// </summary>
        public void SetControlStates()
        {
            this.RefreshActionButtons();
        }

        /// <summary>
        /// The cast assumes the sender is a ToggleButton and throws InvalidCastException for any
        /// other widget; Active true opens the dashboard, false closes it.
        /// </summary>
        private void OnToggleDashboard(object sender, EventArgs args)
        {
            if (((ToggleButton)sender).Active)
            {
                EmbeddedViewManager.OpenDashboard();
            }
            else
            {
                EmbeddedViewManager.CloseDashboard();
            }
        }

        /// <summary>
        /// Ignores the sender's Active state: every toggle signal calls ToggleNavigation exactly
        /// once.
        /// </summary>
        private void OnToggleNavigation(object sender, EventArgs args)
        {
            UIManager.FrmMain.ToggleNavigation();
        }

        /// <summary>
        /// Same pattern as OnToggleDashboard, applied to the thumbnail overview.
        /// </summary>
        private void OnToggleThumbnails(object sender, EventArgs args)
        {
            if (((ToggleButton)sender).Active)
            {
                EmbeddedViewManager.OpenThumbnailOverview();
            }
            else
            {
                EmbeddedViewManager.CloseThumbnailOverview();
            }
        }

        /// <summary>
        /// Builds one ConnectionControlStates per refresh and passes it to every button along with
        /// the same tree source, so the states object is computed once rather than once per button.
        /// </summary>
        private void RefreshActionButtons()
        {
            ConnectionControlStates states = new ConnectionControlStates(UIManager.FrmMain.TreeSource);
            this.actionButtons.ForEach((ActionButton button) =>
            {
                button.SetControlState(UIManager.FrmMain.TreeSource, states);
            });
        }

        /// <summary>
        /// Depth-first walk: a container is entered before anything else happens to it, so a
        /// MenuButton's own labels are trimmed first and then get the arrow. Example: a MenuButton
        /// holding a Label "Export..." has that text passed through TrimDots, and " ▼" is then
        /// appended to the result.
        /// </summary>
        private void PrepareWidgetLabels(Container widget)
        {
            foreach (Widget child in widget.Children)
            {
                Container subcontainer = child as Container;
                if (subcontainer != null)
                {
                    this.PrepareWidgetLabels(subcontainer);

                    if (child is MenuButton menuButton)
                    {
                        this.AddArrowToWidgetLabels(menuButton);
                    }
                }
                else if (child is Label label)
                {
                    // Only leaf labels change here; a Label is not a Container, so this branch
                    // never recurses.
                    label.Text = StringUtils.TrimDots(label.Text);
                }
            }
        }

        /// <summary>
        /// Appends the arrow to every Label anywhere under widget, not just the first; a MenuButton
        /// holding two labels gets two arrows, and non-label leaves such as images are left alone.
        /// </summary>
        private void AddArrowToWidgetLabels(Container widget)
        {
            foreach (Widget child in widget.Children)
            {
                Container subcontainer = child as Container;
                if (subcontainer != null)
                {
                    this.AddArrowToWidgetLabels(subcontainer);
                }
                else if (child is Label label)
                {
                    // Not idempotent: each call adds another suffix, so this must run once per
                    // button.
                    label.Text += " ▼";
                }
            }
        }
    }
}
