/*
 * Shows a preferences page with one combo box for the default VNC display-selection mode, and
 * writes the chosen mode back to the shared options on Save. The constructor fills the combo's
 * list store with one row per mode, a localized label plus the enum value, and preselects the row
 * that matches the current option. Save then reads the value column of the active row.
 */
namespace Client.Views.Preferences.SessionTypePreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;
    using System;

    public class OthersSessionTypePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly ComboBox cbScreenDisplay;
        [Builder.Object] private readonly ListStore screenDisplayStore;

        public OthersSessionTypePreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.SessionTypePreferences.OthersSessionTypePreferencesView"))
        {
        }

        private OthersSessionTypePreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(OthersSessionTypePreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "others";
            Title = UIResources.butOthers;
            
            // Each callback appends a (label, mode) row, so column 1 holds the enum value that
            // Save casts back. Primary and AskForSelection are passed to the helper as extra
            // arguments after the callback.
            EnumHelper.EachLocalizedValue<VNCSelectDisplayMode>((screenDisplayMode, value) =>
            {
                var theIter = screenDisplayStore.AppendValues(value, screenDisplayMode);
                if (screenDisplayMode == OptionManager.Options.DefaultVNCSelectDisplayMode)
                {
                    cbScreenDisplay.SetActiveIter(theIter);
                }
            }, VNCSelectDisplayMode.Primary, VNCSelectDisplayMode.AskForSelection);
        }

        /// <summary>
        /// Always returns true. When no row is active, DefaultVNCSelectDisplayMode keeps its
        /// current value.
        /// </summary>
        public bool Save()
        {
            if (cbScreenDisplay.GetActiveIter(out var theIter))
            {
                OptionManager.Options.DefaultVNCSelectDisplayMode = (VNCSelectDisplayMode)screenDisplayStore.GetValue(theIter, 1);
            }

            return true;
        }
    }
}
