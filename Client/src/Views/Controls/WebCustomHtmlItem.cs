using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// A row of the auto-fill settings of a web entry: one more field of the page (its HTML ID)
    /// and the text typed in it, and a button that removes the row.
    /// </summary>
    public class WebCustomHtmlItem : FlowBoxChild
    {
        private readonly Entry txtControlID;

        private readonly Entry txtValue;

        public WebCustomHtmlItem(WebCustomAutoFillHtmlItem item = null)
        {
            this.CustomControlItem = item?.Clone() ?? new WebCustomAutoFillHtmlItem();
            this.txtControlID = new Entry { Text = this.CustomControlItem.ControlID ?? string.Empty, PlaceholderText = "Field ID", Hexpand = true };
            this.txtValue = new Entry { Text = this.CustomControlItem.Value ?? string.Empty, PlaceholderText = "Value", Hexpand = true };
            var remove = new Button { Image = Gtk.Image.NewFromIconName("list-remove-symbolic", IconSize.Button), TooltipText = "Remove" };
            remove.Clicked += this.OnRemove;
            var row = new Box(Orientation.Horizontal, 6);
            row.PackStart(this.txtControlID, true, true, 0);
            row.PackStart(this.txtValue, true, true, 0);
            row.PackStart(remove, false, false, 0);
            this.Add(row);
            this.ShowAll();
        }

        public WebCustomAutoFillHtmlItem CustomControlItem { get; }

        /// <summary>
        /// Takes the field and its text; false while the field's ID is empty.
        /// </summary>
        public bool Save()
        {
            var id = this.txtControlID.Text.Trim();
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            this.CustomControlItem.ControlID = id;
            this.CustomControlItem.Value = this.txtValue.Text;
            return true;
        }

        private void OnRemove(object sender, EventArgs args)
        {
            (this.Parent as Container)?.Remove(this);
            this.Destroy();
        }
    }
}
