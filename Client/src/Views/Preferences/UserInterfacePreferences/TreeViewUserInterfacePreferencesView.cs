/*
 * Shows the tree view preferences page and moves its values to and from the shared
 * OptionManager.Options object. The constructor builds the widgets from a named builder resource.
 * It then fills two combo boxes from enum values and sets five check buttons from the stored
 * options. Save copies each widget's state back onto the same options object.
 */
namespace Client.Views.Preferences.UserInterfacePreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;
    using System;

    public class TreeViewUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
        /// <summary>
        /// Gtk# assigns these fields by name during builder.Autoconnect, not through ordinary
        /// assignments in this class.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbShortcutOverlay;
        [Builder.Object] private readonly ListStore storeShortcutOverlay;
        [Builder.Object] private readonly ComboBox cbJumpDisplayClue;
        [Builder.Object] private readonly ListStore storeJumpDisplayClue;
        [Builder.Object] private readonly CheckButton chkAutoFocusTabOnItemSelect;
        [Builder.Object] private readonly CheckButton chkAutoFocusItemOnTabSelect;
        [Builder.Object] private readonly CheckButton chkDisableDragAndDrop;
        [Builder.Object] private readonly CheckButton chkLoadCredentialsInSessions;
        [Builder.Object] private readonly CheckButton chkLoadSessionToolInSessions;

        /// <summary>
        /// Loads the UI definition by its resource name and passes the builder to the private
        /// constructor, which needs it before the base class is set up.
        /// </summary>
        public TreeViewUserInterfacePreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.UserInterfacePreferences.TreeViewUserInterfacePreferencesView"))
        {
        }

        /// <summary>
        /// The base view wraps the top-level object whose builder id matches this class name.
        /// </summary>
        private TreeViewUserInterfacePreferencesView(Builder builder) : base(builder.GetRawOwnedObject(nameof(TreeViewUserInterfacePreferencesView)))
        {
            // This must run before any field is read, or every widget field below would still be
            // null.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "treeView";
            Title = UIResources.butTreeView;

            // The predicate is true only for the enum value equal to the stored option.
            cbShortcutOverlay.PopulateLocalized<ShortcutOverlayMode>(value => value == OptionManager.Options.ShortcutOverlayMode);
            cbJumpDisplayClue.PopulateLocalized<JumpDisplayClue>(value => value == OptionManager.Options.JumpDisplayClue);

            // Each check button starts at its saved value, so saving an untouched page writes the
            // same options back.
            chkAutoFocusTabOnItemSelect.Active = OptionManager.Options.AutoFocusTabOnItemSelect;
            chkAutoFocusItemOnTabSelect.Active = OptionManager.Options.AutoFocusItemOnTabSelect;
            chkDisableDragAndDrop.Active = OptionManager.Options.DisableDragAndDrop;
            chkLoadCredentialsInSessions.Active = OptionManager.Options.LoadCredentialsInSessions;
            chkLoadSessionToolInSessions.Active = OptionManager.Options.LoadSessionToolInSessions;
        }

        /// <summary>
        /// Writes each choice of the page. Returns true so the caller carries on saving.
        /// </summary>
        public bool Save()
        {
            // The current option value is also passed into each combo box read.
            OptionManager.Options.ShortcutOverlayMode = GetActiveValue(cbShortcutOverlay, OptionManager.Options.ShortcutOverlayMode);
            OptionManager.Options.JumpDisplayClue = GetActiveValue(cbJumpDisplayClue, OptionManager.Options.JumpDisplayClue);
            OptionManager.Options.AutoFocusTabOnItemSelect = chkAutoFocusTabOnItemSelect.Active;
            OptionManager.Options.AutoFocusItemOnTabSelect = chkAutoFocusItemOnTabSelect.Active;
            OptionManager.Options.DisableDragAndDrop = chkDisableDragAndDrop.Active;
            OptionManager.Options.LoadCredentialsInSessions = chkLoadCredentialsInSessions.Active;
            OptionManager.Options.LoadSessionToolInSessions = chkLoadSessionToolInSessions.Active;
            return true;
        }
    }
}
