/*
 * Prompts for a master key and exposes the typed text through MasterKey once the user confirms
 * with Ok.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows
{
	public class AskMasterKeyWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Image imgDatasourceLock;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtMasterKey;

		#region Constructor
		public AskMasterKeyWindow() : this(BuilderHelper.CreateBuilder("Windows.AskMasterKeyWindow"))
		{
			// The lock image is set here, after the private constructor has bound the fields.
			imgDatasourceLock.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonLockLarge;
		}
		private AskMasterKeyWindow(Builder builder) : base(builder.GetRawOwnedObject("AskMasterKeyWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}
		#endregion

		#region Properties
		public string MasterKey { get; set; }
		#endregion

		#region Event handlers
		private void OnCancel(object sender, EventArgs args)
		{
			this.Respond(ResponseType.Cancel);
			this.Hide();
		}

        private void OnBtnOkClicked(object sender, EventArgs args)
        {
            // MasterKey is copied only on Ok, so after Cancel it keeps whatever value it held
            // before.
            MasterKey = txtMasterKey.Text;
            this.Respond(ResponseType.Ok);
        } 
		#endregion
	}
}
