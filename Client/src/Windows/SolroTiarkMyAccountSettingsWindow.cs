/*
 * Loads the stored user name and password into two entries when built. On OK it writes both back,
 * saves the user settings and answers Ok; Cancel answers Cancel and hides without saving anything.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows
{
	/// <summary>
	/// Edits the SolroTiark user name and password kept in the user's data source settings.
	/// </summary>
	public class SolroTiarkMyAccountSettingsWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtUsername;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtPassword;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Label lblTitle;

		#region Constructor
		public SolroTiarkMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder("Windows.SolroTiarkMyAccountSettingsWindow"))
		{}
		private SolroTiarkMyAccountSettingsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// The title uses the localized credential type name for this service.
			lblTitle.Text = BusinessResources.CredentialResolverConnectionType_SolroTiark;
			txtUsername.Text = DataSourceService.UserSettings.SolroTiarkUsername;
			txtPassword.Text = DataSourceService.UserSettings.SolroTiarkPassword;
		}
		#endregion

		#region Event handlers
		private void OnCancel(object sender, EventArgs args)
		{
			this.Respond(ResponseType.Cancel);
			this.Hide();
		}

		private void OnBtnOkClicked(object sender, EventArgs args)
		{
			// Both values are assigned before the single SaveUserSettings call, so they are
			// persisted together.
			DataSourceService.UserSettings.SolroTiarkUsername = txtUsername.Text;
			DataSourceService.UserSettings.SolroTiarkPassword = txtPassword.Text;
			DataSourceService.SaveUserSettings();
			this.Respond(ResponseType.Ok);
		} 
		#endregion
	}
}
