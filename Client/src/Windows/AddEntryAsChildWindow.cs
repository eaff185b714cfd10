/*
 * Asks whether a new item should become a sub-connection of the given connection or a separate new
 * session. It answers Accept for a sub-connection, Reject for a new entry and Cancel otherwise,
 * and hides itself after each choice.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;

namespace Client.Windows
{
	public class AddEntryAsChildWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Image imgConnectionImage;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Label lblMessage;

		#region Constructor
		public AddEntryAsChildWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.AddEntryAsChildWindow"))
		{}
		private AddEntryAsChildWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("AddEntryAsChildWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			// The connection's name fills the placeholder in the localized prompt.
			lblMessage.Text = string.Format(MsgResources.PleaseChooseEitherToCreateASubConnectionOfXOrANewSession, connection.Name);
			imgConnectionImage.Pixbuf= connection.LargeImage.ToPixbuf();
		}
		#endregion

		#region Event handlers
		private void OnCancel(object sender, EventArgs args)
		{
			this.Respond(ResponseType.Cancel);
			this.Hide();
		}

		private void OnNewEntry(object sender, EventArgs args)
		{
			// Reject rather than Cancel marks the new-entry choice, so the caller can tell it
			// apart from a dismissal.
			this.Respond(ResponseType.Reject);
			this.Hide();
		}

		private void OnNewSubConnection(object sender, EventArgs args)
		{
			this.Respond(ResponseType.Accept);
			this.Hide();
		}
		#endregion
	}
}
