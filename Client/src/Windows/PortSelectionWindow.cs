/*
 * Modal port picker. The spin button starts at the given port and the label shows the default
 * port. Each button sends its own response and then hides the dialog, and the caller uses that
 * response to choose between Port and DefaultPort.
 */
using System;
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Asks for a port. OK answers Apply with the port typed (Port), Default answers Accept (the
    /// caller then takes DefaultPort), and Cancel answers Cancel.
    /// </summary>
    public class PortSelectionWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly SpinButton spinPort;

        [Builder.Object]
        private readonly Label lblDefaultPort;

        public PortSelectionWindow(int defaultPort, int port) : this(defaultPort, port, BuilderHelper.CreateBuilder("Windows.PortSelectionWindow"))
        {
        }

        private PortSelectionWindow(int defaultPort, int port, Builder builder) : base(builder.GetRawOwnedObject("PortSelectionWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.DefaultPort = defaultPort;
            this.spinPort.Value = port;
            // The label's designed text is a format string, and its placeholder receives the
            // default port.
            this.lblDefaultPort.Text = string.Format(this.lblDefaultPort.Text, defaultPort);
        }

        public int DefaultPort { get; }

        public int Port => this.spinPort.ValueAsInt;

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnDefault(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Update commits text still being typed into the spin button, so Port reads the typed
            // value rather than the last committed one.
            this.spinPort.Update();
            this.Respond(ResponseType.Apply);
            this.Hide();
        }
    }
}
