/*
 * Modal prompt for a username and password, shown under an optional title and icon, with a toggle
 * that shows or hides the password text. OK copies both entries into Username and Password and
 * responds Ok. Cancel sets both to empty strings and responds Cancel. Either way the dialog is
 * hidden, not destroyed.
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
    public class LoginUsernamePasswordView : BaseModalDialog
    {
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        private readonly PasswordVisibiltyButton visibiltyButton;

        public LoginUsernamePasswordView(string title, IImage icon) : this(title, icon, BuilderHelper.CreateBuilder("Views.Login.LoginUsernamePasswordView"))
        {
        }

        /// <summary>
        /// A null or empty title keeps the layout's label, and a null icon keeps the layout's
        /// image.
        /// </summary>
        private LoginUsernamePasswordView(string title, IImage icon, Builder builder) :
            base(builder.GetRawOwnedObject("LoginUsernamePasswordWindow"))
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

            // The toggle is bound to txtPassword only, and it needs Autoconnect to have filled
            // that field first.
            this.visibiltyButton = new PasswordVisibiltyButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"), this.txtPassword);
        }
        
        public string Password { get; private set; }
        public string Username { get; private set; }
        
        private void OnCancel(object sender, EventArgs args)
        {
            // Both values are cleared so a cancel never reports credentials typed earlier.
            this.Password = string.Empty;
            this.Username = string.Empty;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Both values are taken exactly as typed, empty strings included; nothing is validated
            // here.
            this.Password = this.txtPassword.Text;
            this.Username = this.txtUsername.Text;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
