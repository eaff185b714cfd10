/*
 * Shows a modal settings dialog for one connection data source. A tree of page titles selects
 * which named page a Gtk.Stack shows. The constructor adds each page to the stack under a key and
 * appends a row holding the title and that same key to the tree store. OnPageChange reads the key
 * back from the selected row and hands it to the stack. OnOk asks each stack page to save and
 * stops at the first one that cannot.
 */
using System;
using System.Collections.Generic;

using Gdk;
using Gtk;

using Client.Helpers;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Views.DataSourceSettings;
using System.IO.Compression;
using Client.Controls;
using Client.Views.Controls;
using Client.Views.Wiget;
using Client.Interfaces;

namespace Client.Windows
{
    public class DataSourceSettingsWindow : BaseModalDialog
    {
        /// <summary>
        /// Column of settingsStore that holds the stack key; column 0 holds the visible title,
        /// following the order used in AppendValues.
        /// </summary>
        private const int STORE_NAME = 1;

        private const string GENERAL = "general";
        private const string FAVORITES = "favorites";
        private const string VERSION_MANAGEMENT = "versionManagement";
        
        [Builder.Object] readonly Gtk.Stack stack = null;
        [Builder.Object] readonly Gtk.TreeView treeSettings = null;
        [Builder.Object] readonly Gtk.TreeStore settingsStore = null;

		public DataSourceSettingsWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Windows.DataSourceSettingsWindow"))
        {
        }

        private DataSourceSettingsWindow(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("SystemSettingsDialog"))
        {
            // Autoconnect fills the [Builder.Object] fields and hooks up handlers such as
            // OnPageChange, so it has to run before any of those fields is used.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            // The name given to AddNamed must equal the key stored in the tree row below, or
            // selecting that row cannot find the page.
            this.stack.AddNamed(new VersionManagementDataSourceSettingsView(dataSource), VERSION_MANAGEMENT);
            this.settingsStore.AppendValues(UIResources.gbVersionManagement, VERSION_MANAGEMENT);
            this.treeSettings.ExpandAll();
        }
        private void OnPageChange(object sender, EventArgs args)
        {
            ITreeModel iterModel;
            TreeIter iter;
            var selection = this.treeSettings.Selection;
            // With no selected row the current page stays as it is.
            if (!selection.GetSelected(out iterModel, out iter))
                return;

            this.stack.VisibleChildName = (string)this.settingsStore.GetValue(iter, STORE_NAME);
        }

        private void OnOk(object sender, EventArgs args)
        {
            foreach (var child in this.stack.Children)
            {
                // A child that is not an ISettingPage counts as a failed save, because the null
                // from the cast falls through to false. The first failure answers No and hides the
                // dialog without trying the remaining pages.
                if (!((child as ISettingPage)?.Save() ?? false))
                {
                    this.Respond(ResponseType.No);
                    this.Hide();
                    return;
                }
            }
        }
    }
}
