/*
 * Shows the five custom field values of a Connection's MetaInformation in five text boxes and
 * writes them back on Save. An entry without MetaInformation shows empty boxes. It only gets a new
 * MetaInformation object when it is saved.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Custom fields page of an entry: the five values of its own the user keeps with it.
    /// </summary>
    public class ConnectionCustomFieldsSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtCustomField1;
        [Builder.Object] private readonly Entry txtCustomField2;
        [Builder.Object] private readonly Entry txtCustomField3;
        [Builder.Object] private readonly Entry txtCustomField4;
        [Builder.Object] private readonly Entry txtCustomField5;

        private readonly Connection connection;

        public ConnectionCustomFieldsSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionCustomFieldsSettingsView"))
        {
        }

        private ConnectionCustomFieldsSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            // A temporary object supplies blanks for display and is not attached to the
            // connection.
            var meta = connection.MetaInformation ?? new ConnectionMetaInformation();
            this.txtCustomField1.Text = meta.CustomField1Value ?? string.Empty;
            this.txtCustomField2.Text = meta.CustomField2Value ?? string.Empty;
            this.txtCustomField3.Text = meta.CustomField3Value ?? string.Empty;
            this.txtCustomField4.Text = meta.CustomField4Value ?? string.Empty;
            this.txtCustomField5.Text = meta.CustomField5Value ?? string.Empty;
        }

        public bool Save()
        {
            // Attaches a new MetaInformation only when the entry has none, and keeps the existing
            // one otherwise.
            var meta = this.connection.MetaInformation = this.connection.MetaInformation ?? new ConnectionMetaInformation();
            // The text is stored as typed, without trimming. An empty box stores an empty string,
            // not null.
            meta.CustomField1Value = this.txtCustomField1.Text;
            meta.CustomField2Value = this.txtCustomField2.Text;
            meta.CustomField3Value = this.txtCustomField3.Text;
            meta.CustomField4Value = this.txtCustomField4.Text;
            meta.CustomField5Value = this.txtCustomField5.Text;
            return true;
        }
    }
}
