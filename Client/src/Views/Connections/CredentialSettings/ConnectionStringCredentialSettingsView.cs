/*
 * Edits the data source type, data provider type and connection string stored in a connection's
 * Credentials, through a notebook page loaded from a builder resource. The constructor fills the
 * data source combo first and then calls LoadDataProviders, which reads that combo's active item
 * to decide which providers to ban, so this order must be kept. Save copies both combo choices and
 * the entry text back into the same Credentials object and returns false when a combo has no
 * active item.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(ConnectionStringCredentialResolverConnectionTypeDescriptor))]
    public class ConnectionStringCredentialSettingsView : Notebook, ISettingPage
    {
        #region Widgets

        [Builder.Object] private readonly ComboBox cbDataProvider;
        [Builder.Object] private readonly ComboBox cbDataSource;
        [Builder.Object] private readonly Entry txtConnectionString;
        [Builder.Object] private readonly Gtk.Image imgShowPassword;

        #endregion

        /// <summary>
        /// Credentials of this connection are read by the constructor and written by Save; the page
        /// keeps no copy of its own.
        /// </summary>
        private readonly Connection credentialsConnection;

        public ConnectionStringCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.ConnectionStringCredentialSettingsView"))
        {
        }

        private ConnectionStringCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect binds the Builder.Object fields, so it must run before any of them is
            // used below.
            builder.Autoconnect(this);
            this.Translate();

            this.credentialsConnection = credentialsConnection;

            this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;

            this.cbDataSource.PopulateLocalized<ConnectionStringDataSourceType>(v => v == credentialsConnection.Credentials.DataSourceType,  ConnectionStringDataSourceType.None);
            LoadDataProviders(this, EventArgs.Empty);
            this.txtConnectionString.Text = credentialsConnection.Credentials.ConnectionString;
        }

        public bool Save()
        {
            if (!this.cbDataSource.GetActiveIter(out var providerIter))
            {
                return false;
            }

            // The source type is written before the provider combo is checked, so a false return
            // from the next check still leaves the new source type stored.
            credentialsConnection.Credentials.DataSourceType = (ConnectionStringDataSourceType)this.cbDataSource.Model.GetValue(providerIter, 1);

            if (!this.cbDataProvider.GetActiveIter(out providerIter))
            {
                return false;
            }

            credentialsConnection.Credentials.DataProviderType = (ConnectionStringDataProviderType)this.cbDataProvider.Model.GetValue(providerIter, 1);
            credentialsConnection.Credentials.ConnectionString = this.txtConnectionString.Text;

            return true;
        }

        /// <summary>
        /// Rebuilds the provider list for the active data source; the store is cleared first so
        /// repeated calls do not stack rows, and if no source is active the combo is left empty.
        /// </summary>
        private void LoadDataProviders(object sender, EventArgs args)
        {
            ((ListStore) this.cbDataProvider.Model).Clear();

            // Sources without a case below, such as None, ban nothing. Example: MySql bans OleDb,
            // Native and OleDbBase64, while Oracle bans OleDb and SqlClient.
            var banList = new List<ConnectionStringDataProviderType>();

            if (!this.cbDataSource.GetActiveIter(out var providerIter))
            {
                return;
            }

            switch ((ConnectionStringDataSourceType)this.cbDataSource.Model.GetValue(providerIter, 1))
            {
                case ConnectionStringDataSourceType.Access:
                    banList.Add(ConnectionStringDataProviderType.OleDb);
                    banList.Add(ConnectionStringDataProviderType.Native);
                    break;

                case ConnectionStringDataSourceType.MySql:
                    banList.Add(ConnectionStringDataProviderType.OleDb);
                    banList.Add(ConnectionStringDataProviderType.Native);
                    banList.Add(ConnectionStringDataProviderType.OleDbBase64);
                    break;

                case ConnectionStringDataSourceType.Oracle:
                    banList.Add(ConnectionStringDataProviderType.OleDb);
                    banList.Add(ConnectionStringDataProviderType.SqlClient);
                    break;

                case ConnectionStringDataSourceType.ODBC:
                    banList.Add(ConnectionStringDataProviderType.OleDb);
                    banList.Add(ConnectionStringDataProviderType.Native);
                    banList.Add(ConnectionStringDataProviderType.SqlClient);
                    break;

                case ConnectionStringDataSourceType.SQLite:
                    banList.Add(ConnectionStringDataProviderType.Native);
                    banList.Add(ConnectionStringDataProviderType.SqlClient);
                    banList.Add(ConnectionStringDataProviderType.OleDbBase64);
                    break;
            }

            // The predicate compares each value with the stored DataProviderType, but when the
            // stored type is itself in banList it is true for every value.
            this.cbDataProvider.PopulateLocalized<ConnectionStringDataProviderType>(
                value => banList.Contains(credentialsConnection.Credentials.DataProviderType) || value == credentialsConnection.Credentials.DataProviderType, banList.ToArray());
        }

        /// <summary>
        /// Entry.Visibility false masks the text; the icon becomes the view image while masked and
        /// the lock image while shown.
        /// </summary>
        private void TogglePasswordVisibility(object sender, System.EventArgs args)
        {
            if (this.txtConnectionString.Visibility)
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                this.txtConnectionString.Visibility = false;
            }
            else
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                this.txtConnectionString.Visibility = true;
            }
        }
    }
}
