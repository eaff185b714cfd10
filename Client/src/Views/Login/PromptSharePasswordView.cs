/*
 * Modal prompt for a passphrase, with a toggle that shows or hides the typed text. OK copies the
 * entry into Passphrase and responds Ok. Cancel sets it to an empty string and responds Cancel.
 * Both hide the dialog rather than destroying it.
 */
using Client.Helpers;
using Client.Resources;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Views.Login
{
    public class PromptSharePasswordView : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtPassword;
        private readonly PasswordVisibiltyButton visibiltyButton;

        public PromptSharePasswordView() : this(BuilderHelper.CreateBuilder("Views.Login.PromptSharePasswordView"))
        {
        }

        private PromptSharePasswordView(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("PromptSharePassword"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // txtPassword must already be bound by Autoconnect when the toggle is wrapped around
            // the layout's button.
            this.visibiltyButton = new PasswordVisibiltyButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"),
                this.txtPassword);
        }
        
        public string Passphrase { get; private set; }
        
        private void OnCancel(object sender, EventArgs args)
        {
            // Cleared so a cancel never reports a passphrase typed before an earlier OK.
            this.Passphrase = string.Empty;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Passphrase = this.txtPassword.Text;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
