/*
 * Edits the X11 forwarding settings of an SSH shell connection: the enable switch, X display
 * location, authentication protocol and X authority file path. LoadSettings copies them from
 * connection.Terminal into the widgets at construction, and Save copies them back. The checkbox
 * controls whether the detail grid is editable, and a file chooser can fill in the authority file
 * path.
 */
using System;
using Client.Helpers;
using Gtk;
using Client.Model;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Client.Interfaces;
using Client.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
	public class SshShellConnectionSettingsX11ForwardingView : BaseSshShellConnectionSettingsView
	{
		[Builder.Object]
		readonly CheckButton ckbEnableX11Forwarding;
		[Builder.Object]
		readonly Grid grid;
		[Builder.Object]
		readonly Entry txtXDisplayLocation;
		[Builder.Object]
		readonly ComboBox cbProtocol;
		[Builder.Object]
		readonly ListStore protocolStore;
		[Builder.Object]
		readonly Entry txtXAuthorityFile;

		public SshShellConnectionSettingsX11ForwardingView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsX11ForwardingView"))
		{
		}

		SshShellConnectionSettingsX11ForwardingView(Connection connection, Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.LoadSettings(connection);
		}

		/// <summary>
		/// Column of protocolStore that holds the X11AuthenticationProtocol value read by Save.
		/// </summary>
		private const int COMBOBOX_INDEX_VALUE = 1;

		/// <summary>
		/// Returns false before writing anything when no protocol row is active; otherwise all four
		/// values are stored on the connection.
		/// </summary>
		public override bool Save(Connection connection)
		{
			TreeIter iter;
			if (!this.cbProtocol.GetActiveIter(out iter))
			{
				return false;
			}
			connection.Terminal.X11Protocol = (X11AuthenticationProtocol)this.protocolStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
			connection.Terminal.UseX11Forwarding = this.ckbEnableX11Forwarding.Active;
			connection.Terminal.X11DisplayLocation = this.txtXDisplayLocation.Text;
			connection.Terminal.X11AuthorityFilePath = this.txtXAuthorityFile.Text;
			return true;
		}

		void LoadSettings(Connection connection)
		{
			// The predicate picks the stored protocol as the combo's active row.
			EnumHelper.PopulateLocalized<X11AuthenticationProtocol>(this.cbProtocol, n => n == connection.Terminal.X11Protocol, new X11AuthenticationProtocol[1]);
			this.ckbEnableX11Forwarding.Active = connection.Terminal.UseX11Forwarding;
			this.txtXDisplayLocation.Text = connection.Terminal.X11DisplayLocation;
			this.txtXAuthorityFile.Text = connection.Terminal.X11AuthorityFilePath;
		}

		void OnEnableForwardingToggle(object sender, EventArgs args)
		{
			// Greys out the detail grid while forwarding is off. Its values are still saved by
			// Save in that state.
			this.grid.Sensitive = this.ckbEnableX11Forwarding.Active;
		}

		void OnBrowseAuthorityFile(object sender, EventArgs args)
		{
			// Opens a modal open-file dialog over the current modal window, starting in the user's
			// home folder.
			var fileChooser = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);
			fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			// Run blocks until the dialog answers, and only Accept copies the chosen path into the
			// entry. The dialog is destroyed afterwards in every case.
			if (fileChooser.Run() == (int)ResponseType.Accept)
			{
				this.txtXAuthorityFile.Text = fileChooser.Filename;
			}
			fileChooser.Destroy();
		}
	}
}
