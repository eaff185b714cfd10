/*
 * Edits two settings of a Connection: the password-variable check box and the user name format
 * combo box. The constructor fills both from the entry. Save writes them back only when a format
 * row is selected.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Advanced page of an entry: whether its password may be put in variables, and how its
    /// user name is written when it is sent.
    /// </summary>
    public class ConnectionAdvancedSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// The model column that holds the enum value, as read in Save.
        /// </summary>
        private const int COLUMN_VALUE = 1;

        [Builder.Object] private readonly CheckButton chkAllowPasswordVariable;
        [Builder.Object] private readonly ComboBox cbUserNameFormat;

        private readonly Connection connection;

        public ConnectionAdvancedSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionAdvancedSettingsView"))
        {
        }

        private ConnectionAdvancedSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.chkAllowPasswordVariable.Active = connection.AllowPasswordVariable;
            // PopulateLocalized is given a test against the entry's current format.
            this.cbUserNameFormat.PopulateLocalized<ConnectionUserNameFormat>(value => value == connection.UserNameFormat);
        }

        public bool Save()
        {
            // With no active row, Save returns false before writing either field, so the
            // connection is left unchanged.
            if (!this.cbUserNameFormat.GetActiveIter(out var iter))
            {
                return false;
            }

            this.connection.AllowPasswordVariable = this.chkAllowPasswordVariable.Active;
            this.connection.UserNameFormat = (ConnectionUserNameFormat)this.cbUserNameFormat.Model.GetValue(iter, COLUMN_VALUE);
            return true;
        }
    }
}
