/*
 * Shows one address in an entry and writes it to the item the row holds only when Save is called.
 * The remove button takes the row out of its parent and destroys it.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// A row of the equivalent URLs window: one address, and a button that removes the row.
    /// </summary>
    public class EquivalentUrlSettingsItem : FlowBoxChild
    {
        private readonly Entry txtUrl;

        public EquivalentUrlSettingsItem(EquivalentUrlItem item = null)
        {
            // With no item given the row starts from a new one; otherwise it works on what Clone
            // returns, and Save writes there.
            this.EquivalentUrlItem = item?.Clone() ?? new EquivalentUrlItem();
            this.txtUrl = new Entry { Text = this.EquivalentUrlItem.Url ?? string.Empty, Hexpand = true, PlaceholderText = "https://" };
            var remove = new Button { Image = Gtk.Image.NewFromIconName("list-remove-symbolic", IconSize.Button), TooltipText = "Remove" };
            remove.Clicked += this.OnRemove;
            var row = new Box(Orientation.Horizontal, 6);
            row.PackStart(this.txtUrl, true, true, 0);
            row.PackStart(remove, false, false, 0);
            this.Add(row);
            this.ShowAll();
        }

        public EquivalentUrlItem EquivalentUrlItem { get; }

        /// <summary>
        /// Takes the address typed, trimmed; false for an empty one.
        /// </summary>
        public bool Save()
        {
            var url = this.txtUrl.Text.Trim();
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            this.EquivalentUrlItem.Url = url;
            return true;
        }

        private void OnRemove(object sender, EventArgs args)
        {
            (this.Parent as Container)?.Remove(this);
            // The row is taken out of its parent first, when that parent is a Container, so the
            // list drops it before the widget is destroyed.
            this.Destroy();
        }
    }
}
