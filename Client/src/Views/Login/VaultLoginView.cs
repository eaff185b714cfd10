/*
 * Builds a modal vault password prompt from a builder file and fills in the vault name and image.
 * OK or Cancel stores the result in Password, then responds and hides the dialog so the caller can
 * read it.
 */
using Client.Helpers;
using Client.Resources;
using Client.Views.Controls;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Extensions;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;

namespace Client.Views.Login
{
    /// <summary>
    /// Prompt for a vault password, showing the vault name and image.
    /// </summary>
    public class VaultLoginView : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtVault;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Image imgVault;

        private readonly PasswordVisibiltyButton visibiltyButton;

        public VaultLoginView(string vaultName, IImage vaultImage) : this(vaultName, vaultImage, BuilderHelper.CreateBuilder("Views.Login.VaultLoginView"))
        {
        }

        private VaultLoginView(string vaultName, IImage vaultImage, Builder builder) :
            base(builder.GetRawOwnedObject("VaultLogin"))
        {
            // Autoconnect fills the builder-bound fields, so it must come before txtVault,
            // imgVault and txtPassword are used below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            this.txtVault.Text = vaultName;
            // vaultImage is used without a null check, unlike the other login prompts.
            this.imgVault.Pixbuf = vaultImage.ToPixbuf();

            // Ties the visibility toggle from the builder file to the password entry.
            this.visibiltyButton = new PasswordVisibiltyButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"), this.txtPassword);
        }
        
        /// <summary>
        /// Stays null until OK or Cancel runs; Cancel sets it to empty.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Clears the password so a cancel never returns typed text.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            this.Password = string.Empty;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Copied before Respond so the value is set when the caller resumes.
            this.Password = this.txtPassword.Text;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
