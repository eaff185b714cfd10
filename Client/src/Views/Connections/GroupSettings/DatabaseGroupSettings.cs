/*
 * Edits a database group's data source type, data provider type and connection string, which are
 * stored in the connection's GroupDetails. LoadSettings fills both combo boxes with localized enum
 * values and selects the ones stored. Save reads the enum value back from column 1 of each active
 * row. The connection string entry is masked until the user toggles it.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupDatabaseConnectionTypeDescriptor))]
    public class DatabaseGroupSettings : Grid, ISettingPage
    {
        /// <summary>
        /// Connection whose GroupDetails are read when the page is built and written by Save.
        /// </summary>
        private Connection conn;
        [Builder.Object] private readonly ComboBox cbDataSource;
        [Builder.Object] private readonly ComboBox cbDataProvider;
        [Builder.Object] private readonly Entry txtConnectionString;
        [Builder.Object] private readonly Image imgShowConnectionString;

        public DatabaseGroupSettings(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DatabaseGroupSettings"))
        {
        }

        /// <summary>
        /// Autoconnect must run first because it fills the [Builder.Object] fields that the lines
        /// after it use.
        /// </summary>
        private DatabaseGroupSettings(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            conn = connection;
            // The view icon goes with the masked state, which is how the entry starts.
            imgShowConnectionString.Pixbuf = ImageResources.RibbonViewSmall;
            LoadSettings(connection);
        }

        public bool Save()
        {
            // With no active row the stored type is left unchanged rather than reset.
            if (cbDataSource.GetActiveIter(out var dsIter))
            {
                // Column 1 holds the enum value that PopulateLocalized put there, so the cast
                // recovers it.
                conn.GroupDetails.DataSourceType = (ConnectionStringDataSourceType)cbDataSource.Model.GetValue(dsIter, 1);
            }

            if (cbDataProvider.GetActiveIter(out var dpIter))
            {
                conn.GroupDetails.DataProviderType = (ConnectionStringDataProviderType)cbDataProvider.Model.GetValue(dpIter, 1);
            }

            // The connection string is written every time, even when it was not changed.
            conn.GroupDetails.ConnectionString = txtConnectionString.Text;

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            // The predicate marks which enum value gets selected: the one currently stored in
            // GroupDetails.
            EnumHelper.PopulateLocalized<ConnectionStringDataSourceType>(cbDataSource, value => value == connection.GroupDetails.DataSourceType);
            EnumHelper.PopulateLocalized<ConnectionStringDataProviderType>(cbDataProvider, value => value == connection.GroupDetails.DataProviderType);
            txtConnectionString.Text = connection.GroupDetails.ConnectionString;
        }

        private void ToggleConnectionStringVisibility(object sender, EventArgs args)
        {
            // Visibility true shows plain text. Hiding it shows the view icon, and revealing it
            // shows the lock icon.
            if (txtConnectionString.Visibility)
            {
                imgShowConnectionString.Pixbuf = ImageResources.RibbonViewSmall;
                txtConnectionString.Visibility = false;
            }
            else
            {
                imgShowConnectionString.Pixbuf = ImageResources.RibbonLockSmall;
                txtConnectionString.Visibility = true;
            }
        }
    }
}
