/*
 * Edits the RoleOverride of a Connection's Security through a combo box. An entry without Security
 * starts at Default. Save creates the Security object only when a row is selected.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Security page of an entry: whether its rights follow the defaults or the entry is locked.
    /// </summary>
    public class ConnectionSecuritySettingsView : Grid, ISettingPage
    {
        private const int COLUMN_VALUE = 1;

        [Builder.Object] private readonly ComboBox cbRoleOverride;

        private readonly Connection connection;

        public ConnectionSecuritySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSecuritySettingsView"))
        {
        }

        private ConnectionSecuritySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            // An entry with no Security is shown with the Default row selected.
            this.cbRoleOverride.PopulateLocalized<SecurityRoleOverride>(value => value == (connection.Security?.RoleOverride ?? SecurityRoleOverride.Default));
        }

        public bool Save()
        {
            // With no active row, Save returns false before creating or changing Security.
            if (!this.cbRoleOverride.GetActiveIter(out var iter))
            {
                return false;
            }

            this.connection.Security = this.connection.Security ?? new ConnectionSecurity();
            this.connection.Security.RoleOverride = (SecurityRoleOverride)this.cbRoleOverride.Model.GetValue(iter, COLUMN_VALUE);
            return true;
        }
    }
}
