using System;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// A button of a layout that shows or hides the text of its password entries: each click
    /// turns their visibility, and the button's icon tells what the next click does.
    /// </summary>
    public class PasswordVisibiltyButton : Button
    {
        private const string RevealIcon = "view-reveal-symbolic";

        private const string ConcealIcon = "view-conceal-symbolic";

        private readonly Entry[] entries;

        public PasswordVisibiltyButton(IntPtr raw, params Entry[] entries) : base(raw)
        {
            this.entries = entries ?? new Entry[0];
            this.UpdateImage();
            this.Clicked += this.OnClicked;
        }

        /// <summary>
        /// Whether the entries show their text.
        /// </summary>
        public bool PasswordVisible => this.entries.Length > 0 && this.entries[0].Visibility;

        private void OnClicked(object sender, EventArgs args)
        {
            var visible = !this.PasswordVisible;
            foreach (var entry in this.entries)
            {
                entry.Visibility = visible;
            }

            this.UpdateImage();
        }

        private void UpdateImage()
        {
            this.Image = Gtk.Image.NewFromIconName(this.PasswordVisible ? ConcealIcon : RevealIcon, IconSize.Button);
            this.AlwaysShowImage = true;
        }
    }
}
