/*
 * Shows the prompt message stored in the given connection events and asks for their passcode. The
 * constructor binds the builder widgets first, then fills the label with the message and the image
 * with the large application icon. OnOk answers Ok only on a matching passcode, and OnCancel
 * answers Cancel.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;

namespace Client.Windows
{
	public class BeforeConnectionPromptMessageWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtPasscode;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Label lblMessage;

        [Builder.ObjectAttribute]
        private readonly global::Gtk.Image imgMain;

        /// <summary>
        /// Kept so that OnOk can compare the typed text with the passcode after construction.
        /// </summary>
        private readonly ConnectionEvents connectionEvents;

        #region Constructor
		public BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents) : this(connectionEvents, BuilderHelper.CreateBuilder("Windows.BeforeConnectionPromptMessageWindow"))
		{}
        private BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

            this.connectionEvents = connectionEvents;
			// The title is left empty, so the message label carries all the text.
			this.Title = string.Empty;
			lblMessage.Text = this.connectionEvents.BeforeConnectionPromptMessage;
			imgMain.Pixbuf  = ImageManager.ApplicationLarge.ToPixbuf();
		}
		#endregion

		#region Event handlers
        private void OnOk(object sender, EventArgs args)
        {
            // On a wrong passcode nothing happens and the prompt stays open; the check is an
            // exact, case-sensitive match.
            if (txtPasscode.Text == connectionEvents.BeforeConnectionPassCode)
            {
                this.Respond(ResponseType.Ok);
            }
        }
		
        private void OnCancel(object sender, EventArgs args)
        {
            // Neither handler here calls Hide, so the caller must close the dialog after Run
            // returns.
            this.Respond(ResponseType.Cancel);
        } 
		#endregion
	}
}
