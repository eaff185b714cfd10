/*
 * Hosts all SSH shell settings pages of one connection in a titled GTK stack and saves them
 * together. The constructor creates every page for the same Connection object, so all pages read
 * from and write into one shared instance. Save asks each page, in stack order, to write its
 * values and stops at the first refusal. The EditorForTypeDescriptor attribute ties this editor to
 * the native SSH shell connection type descriptor.
 */
using System;
using Client.Business;
using Client.Extensions;
using Client.Helpers;
using Client.Interfaces;
using Client.Model;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
	[EditorForTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor))]
	public class SshShellConnectionSettingsView : Box, ISettingPage
	{
		[Builder.Object]
		readonly Stack stack;

		readonly Connection connection;

		public SshShellConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsView"))
		{
		}

		SshShellConnectionSettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.connection = connection;
			// Pages are added in this order, which is also the order Save visits them. The second
			// argument is the child name and the resource string is the title.
			this.stack.AddTitled(new SshShellConnectionSettingsGeneralView(this.connection), "general", UIResources.gbGeneral);
			this.stack.AddTitled(new PrivateKeySettingsView(this.connection.Terminal.ToPrivateKey()), "privateKey", UIResources.gbPrivateKey);
			this.stack.AddTitled(new SshShellConnectionSettingsProxyView(this.connection), "proxy", UIResources.gbProxy);
			this.stack.AddTitled(new SshShellConnectionSettingsGatewayView(this.connection), "gateway", UIResources.gbGateway);			
			this.stack.AddTitled(new SshShellConnectionSettingsAfterLoginCommandsView(this.connection), "afterLoginCommands", UIResources.gbPostLoginCommands);
			this.stack.AddTitled(new SshShellConnectionSettingsTerminalView(this.connection), "terminal", UIResources.gbTerminal);
			this.stack.AddTitled(new SshShellConnectionSettingsX11ForwardingView(this.connection), "x11Forwarding", UIResources.gbX11Forwarding);
			this.stack.AddTitled(new SshShellConnectionSettingsAdvancedView(this.connection), "advanced", UIResources.gbAdvanced);

			this.stack.Children[0].Visible = false;
			this.stack.Children[0].Visible = true;

			// Children[0] is the general page, since it was added first, so the editor opens on
			// it.
			this.stack.VisibleChild = this.stack.Children[0];
		}

		public bool Save()
		{
			foreach (var widget in this.stack.Children)
			{
				// A child that is not a BaseSshShellConnectionSettingsView yields null through ?.
				// and then false through ?? false. It therefore ends the save just like a page
				// that refused, after earlier pages have already written into the connection.
				if (!((widget as BaseSshShellConnectionSettingsView)?.Save(this.connection) ?? false))
				{
					return false;
				}
			}

			return true;
		}
	}
}
