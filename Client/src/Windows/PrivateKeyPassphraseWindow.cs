using System;
using Gtk;
using Client.Helpers;


namespace Client.Windows
{
    /// <summary>
    /// Asks for a private key passphrase; it is loaded from its own builder file and root object
    /// (the master key window's layout has neither its passphrase entry nor its OnOpen handler).
    /// </summary>
    public class PrivateKeyPassphraseWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtPassphrase;

        public PrivateKeyPassphraseWindow() : this(BuilderHelper.CreateBuilder("Windows.PrivateKeyPassphraseWindow"))
        {
        }

        private PrivateKeyPassphraseWindow(Builder builder) : base(builder.GetRawOwnedObject("PrivateKeyPassphraseWindow"))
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
