/*
 * Edits the proxy settings of a shell connection's terminal: on or off, proxy type, host, port and
 * credentials. The constructor fills the type combo with the localized values of
 * TelnetTerminalProxyType, marking the one stored on the terminal, and sets the other widgets from
 * connection.Terminal. Save reads the chosen type back from the combo's model and writes every
 * field. The toggle handler only enables or disables the proxy grid to follow the check box.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Proxy tab of the SSH shell settings: whether the session goes through a proxy, and which.
    /// </summary>
    public class SshShellConnectionSettingsProxyView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// This is the column of the combo's model that holds the enum value itself; Save casts the
        /// value found there back to TelnetTerminalProxyType.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        [Builder.Object]
        readonly CheckButton chkUseProxy;
        [Builder.Object]
        readonly Grid gridProxy;
        [Builder.Object]
        readonly ComboBox cbProxyType;
        [Builder.Object]
        readonly Entry txtProxyHost;
        [Builder.Object]
        readonly SpinButton spinProxyPort;
        [Builder.Object]
        readonly Entry txtProxyUsername;
        [Builder.Object]
        readonly Entry txtProxyPassword;

        public SshShellConnectionSettingsProxyView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsProxyView"))
        {
        }

        SshShellConnectionSettingsProxyView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The predicate picks out the row whose value equals the stored ProxyType, so that
            // type is the one marked as chosen.
            this.cbProxyType.PopulateLocalized<TelnetTerminalProxyType>(value => value == connection.Terminal.ProxyType);
            this.chkUseProxy.Active = connection.Terminal.ProxyMode == ProxyMode.Proxy;
            this.txtProxyHost.Text = connection.Terminal.ProxyHost ?? string.Empty;
            this.spinProxyPort.Value = connection.Terminal.ProxyHostPort;
            this.txtProxyUsername.Text = connection.Terminal.ProxyUsername ?? string.Empty;
            this.txtProxyPassword.Text = connection.Terminal.ProxyPassword ?? string.Empty;
        }

        /// <summary>
        /// The proxy fields are kept even while the proxy is off.
        /// </summary>
        public override bool Save(Connection connection)
        {
            // With no row chosen in the combo, Save writes nothing at all and returns false, so
            // none of the proxy fields is changed.
            if (!this.cbProxyType.GetActiveIter(out var iter))
            {
                return false;
            }

            connection.Terminal.ProxyType = (TelnetTerminalProxyType)this.cbProxyType.Model.GetValue(iter, COMBOBOX_INDEX_VALUE);
            // The check box maps only to ProxyMode.Proxy or ProxyMode.None; no other mode is ever
            // written from this page.
            connection.Terminal.ProxyMode = this.chkUseProxy.Active ? ProxyMode.Proxy : ProxyMode.None;
            connection.Terminal.ProxyHost = this.txtProxyHost.Text.Trim();
            connection.Terminal.ProxyHostPort = this.spinProxyPort.ValueAsInt;
            connection.Terminal.ProxyUsername = this.txtProxyUsername.Text;
            connection.Terminal.ProxyPassword = this.txtProxyPassword.Text;
            return true;
        }

        void OnUseProxyToggled(object sender, EventArgs args)
        {
            this.gridProxy.Sensitive = this.chkUseProxy.Active;
        }
    }
}
