using System;
using Gtk;
using Client.Helpers;


namespace Client.Windows
{
    /// <summary>
    /// Asks for a private key passphrase; it is loaded from the builder file and root object named
    /// AskMasterKeyWindow.
    /// </summary>
    public class PrivateKeyPassphraseWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtPassphrase;

        public PrivateKeyPassphraseWindow() : this(BuilderHelper.CreateBuilder("Windows.AskMasterKeyWindow"))
        {
        }

        private PrivateKeyPassphraseWindow(Builder builder) : base(builder.GetRawOwnedObject("AskMasterKeyWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }
        public string Passphrase
        {
            // Reads the entry directly, so the value is still available after the window is
            // hidden.
            get { return txtPassphrase.Text; }
        }
   
        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOpen(object sender, EventArgs args)
        {
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
