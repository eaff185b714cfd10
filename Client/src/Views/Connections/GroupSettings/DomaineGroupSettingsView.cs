/*
 * Shows a group's domain in a text entry and writes the entry text back into the connection's
 * GroupDetails.Domain on Save, always reporting success.
 */
using Client.Views.Connections;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using System;
using Gtk;
using Client.Interfaces;
using Client.Helpers;


namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupDomainConnectionTypeDescriptor))]
    public class DomaineGroupSettingsView : Grid, ISettingPage
    {
        private Connection conn;

        [Builder.Object] private readonly Entry txtDomain;


        public DomaineGroupSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DomaineGroupSettingsView"))
        {
        }

        private DomaineGroupSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            conn = connection;
            LoadSettings(connection);
        }

        public bool Save()
        {
            conn.GroupDetails.Domain = txtDomain.Text;
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            txtDomain.Text = connection.GroupDetails.Domain;
        }
    }
}
