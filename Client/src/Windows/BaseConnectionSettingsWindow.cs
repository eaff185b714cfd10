/*
 * Provides the shared connection settings dialog as a stack of titled pages that are built in the
 * constructor and saved in one pass. Subclasses supply the general page and any preparation before
 * saving. Pages are added in this order: the general page when requested and supplied, then a view
 * chosen for the current type descriptor, then fixed description, interface, custom field,
 * password, security and advanced pages. Session types that are not playlists or sync types also
 * get home page, remote tools (skipped for demo connections) and Wake-on-LAN pages. When the type
 * can be changed, the fixed pages are left out and only the type-specific view is swapped.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows
{
	public class BaseConnectionSettingsWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		// ReSharper disable once InconsistentNaming
		private readonly global::Gtk.Button butChangeType;
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Stack settingsStack;
		/// <summary>
		/// Type-specific page currently in the stack, kept so it can be removed when the descriptor
		/// changes.
		/// </summary>
		private Widget customizedView;

		#region Constructor
        protected BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : this(connection, typeDescriptor, isNew, showGeneral, canChangeType, BuilderHelper.CreateBuilder("Windows.BaseConnectionSettingsWindow"))
        {}
		private BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral, bool canChangeType, Builder builder) : base(builder.GetRawOwnedObject("SettingsWindow"))
        {
            // Connection, Descriptor and IsNew are all assigned before GetGeneralSettings runs.
            // That virtual call executes before any subclass constructor body, and the subclasses
            // read these properties.
            Connection = connection;
            builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.Title = connection.Name;
			Descriptor = typeDescriptor;
			IsNew = isNew;
			butChangeType.Visible = canChangeType;

			if (showGeneral)
			{
				var generalPage = GetGeneralSettings();
				if (generalPage != null)
				{
					settingsStack.AddTitled(generalPage, "tabGeneral", UIResources.lblGeneral);
				}
			}

			// Add customized view.
			AddCustomView();

			// Add connection settings pages
			if (!canChangeType)
			{
				// These fixed pages are added only when the type cannot be changed.
				settingsStack.AddTitled(new ConnectionMoreInformationSettingsView(connection), "tabMoreInformationSettings", UIResources.gbDescription);
				settingsStack.AddTitled(new ConnectionUserInterfaceSettingsView(connection), "tabUserInterfaceSettings", UIResources.gbUserInterface);
				settingsStack.AddTitled(new ConnectionCustomFieldsSettingsView(connection), "tabCustomFieldsSettings", UIResources.gbCustomFields);
				settingsStack.AddTitled(new ConnectionPasswordManagementSettingsView(connection), "tabPasswordManagementSettings", UIResources.gbPasswordManagement);
				settingsStack.AddTitled(new ConnectionSecuritySettingsView(connection), "tabSecuritySettings", UIResources.gbSecuritySettings);
				settingsStack.AddTitled(new ConnectionAdvancedSettingsView(connection), "tabAdvancedSettings", UIResources.gbAdvanced);

				// The false argument is passed to each type check; only plain session types get
				// the extra pages below.
				if (ConnectionDefinitionManager.IsSessionType(Connection, false) && !ConnectionDefinitionManager.IsPlaylistType(Connection, false) && !ConnectionDefinitionManager.IsSyncType(Connection, false))
				{
					settingsStack.AddTitled(new ConnectionHomePageSettingsView(connection), "tabHomePageSettings", UIResources.gbHomePage);
					if (Connection?.ConnectionType != ConnectionType.DemoConnection)
					{
						settingsStack.AddTitled(new ConnectionRemoteToolsSettingsView(connection), "tabRemoteToolsSettings", UIResources.gbRemoteTools);
					}
					settingsStack.AddTitled(new ConnectionWakeOnLanSettingsView(connection), "tabWakeOnLanSettings", UIResources.gbWakeOnLAN);
				}
			}
        }
		#endregion

		protected Connection Connection { get; }
		protected IConnectionTypeDescriptor Descriptor { get; set; }
		protected bool IsNew { get; }
		/// <summary>
		/// The default returns null, so no General tab is added.
		/// </summary>
		protected virtual Widget GetGeneralSettings()
		{
			return null;
		}

		/// <summary>
		/// Saves pages in stack order and stops at the first one that returns false. Pages saved
		/// before it stay saved, and the dialog neither responds nor hides.
		/// </summary>
		protected virtual void Save()
		{
			bool hasError = false;

			foreach (var child in settingsStack.Children)
			{
				if (child is ISettingPage settingPage)
				{
					if (!settingPage.Save())
					{
						hasError = true;
						break;
					}
				}
			}

			if (!hasError)
			{
                this.Respond (ResponseType.Accept);
                this.Hide();
            }
		}

		/// <summary>
		/// Removing the previous view first keeps at most one customized tab. The factory may
		/// return null, and then no customized tab is shown.
		/// </summary>
		private void AddCustomView()
		{
			if (customizedView != null)
			{
				settingsStack.Remove(customizedView);
			}

			customizedView = SettingsViewFactories.SettingsView.Create(Descriptor, Connection);

			if (customizedView != null)
			{
				settingsStack.AddTitled(customizedView, "tabCustomizedSettings", Descriptor.Name);
			}
		}
        
        private void OnChangeType(object sender, EventArgs args)
		{
			// Opens a nested type picker seeded with the current type and descriptor; only an Ok
			// response replaces the descriptor and rebuilds the custom page.
			var selection = new TypeDescriptorSelectionWindow(Connection.ConnectionType, Descriptor);
			try
			{
				if (selection.Run() == (int) ResponseType.Ok)
				{
					Descriptor = selection.SelectedDescriptor;
					AddCustomView();
				}
			}
			finally
			{
				// Destroy sits in finally, so the picker is destroyed even if Run or the rebuild
				// throws.
				selection.Destroy();
			}
		}
		#region Event handlers
		
		private void OnSave(object sender, EventArgs args)
		{
			Save();
		}
        
        private void OnCancel(object sender, EventArgs args)
        {
            // Cancel only hides the dialog; nothing is saved.
            this.Hide();
        }
		#endregion
	}
}
