/*
 * Edits the Azure Key Vault URL, client ID and client secret stored in the user's data source
 * settings. The constructor loads the three stored values into entries, and OnOk writes all three
 * back and saves them.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Windows
{
	public class AzureKeyVaultMyAccountSettingsWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtUrl;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtClientId;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Entry txtClientSecret;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.Button butOk;

		#region Constructor
		public AzureKeyVaultMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder("Windows.AzureKeyVaultMyAccountSettingsWindow"))
		{}
		private AzureKeyVaultMyAccountSettingsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			// The toggle object is not stored; it ties the builder's butVisibility button to the
			// secret entry.
			new PasswordVisibiltyButton(builder.GetRawObject("butVisibility"), new[] { txtClientSecret });

			txtUrl.Text = DataSourceManager.UserSettings.AzureKeyVaultUrl;
			txtClientId.Text = DataSourceManager.UserSettings.AzureKeyVaultClientID;
			txtClientSecret.Text = DataSourceManager.UserSettings.AzureKeyVaultClientSecret;
		}
		#endregion

		#region Event handlers
		private void OnOk(object sender, EventArgs args)
		{
			// All three fields are assigned before the single SaveUserSettings call, so they are
			// persisted together.
			DataSourceManager.UserSettings.AzureKeyVaultUrl = txtUrl.Text;
			DataSourceManager.UserSettings.AzureKeyVaultClientID = txtClientId.Text;
			DataSourceManager.UserSettings.AzureKeyVaultClientSecret = txtClientSecret.Text;
			DataSourceManager.SaveUserSettings();
		}
		#endregion
	}
}
