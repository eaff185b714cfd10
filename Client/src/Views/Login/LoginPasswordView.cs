/*
 * Modal prompt for a single password, shown under an optional title and icon, with a toggle button
 * that shows or hides the typed text. OK copies the entry into Password and responds Ok. Cancel
 * sets Password to empty and responds Cancel. Both hide the dialog instead of destroying it.
 */
using System;
using Client.Helpers;
using Client.Resources;
using Client.Views.Controls;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Login
{
    public class LoginPasswordView : BaseModalDialog
    {
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Entry txtPassword;
        private readonly PasswordVisibiltyButton visibiltyButton;

        public LoginPasswordView(string title, IImage icon) : this(title, icon, BuilderHelper.CreateBuilder("Views.Login.LoginPasswordView"))
        {
        }

        /// <summary>
        /// A null or empty title keeps the label text from the layout, and a null icon keeps the
        /// layout's image.
        /// </summary>
        private LoginPasswordView(string title, IImage icon, Builder builder) :
            base(builder.GetRawOwnedObject("LoginPasswordWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            if (!string.IsNullOrEmpty(title))
            {
                this.lblTitle.Text = title;
            }

            if (icon != null)
            {
                this.imgLogo.Pixbuf = icon.ToPixbuf();
            }

            // The toggle wraps a layout button and is bound to txtPassword, so Autoconnect must
            // already have filled that field.
            this.visibiltyButton = new PasswordVisibiltyButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"), this.txtPassword);
        }
        
        public string Password { get; private set; }
        
        private void OnCancel(object sender, EventArgs args)
        {
            // Cleared so that a cancelled prompt never carries a value from an earlier OK.
            this.Password = string.Empty;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Password = this.txtPassword.Text;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
