/*
 * Edits the settings of a cloud-hosted connection data source in a GTK form built from a builder
 * definition. The constructor loads the data source's values into the widgets, and Save validates
 * them and writes them back. Save rejects Enterprise or Pro subscriptions outside the enterprise
 * edition, clears the offline cache when the server, user or database changed, then hands the
 * private vault page its own save. The database picker logs in with a temporary data source, lists
 * the account's databases and records the chosen one's name, ID and subscription type. Two-factor
 * settings are edited on a cloned copy that reaches the data source only through Save.
 */
using System;
using GLib;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Widgets;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using DataRow = Core.DataRow;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using Kernel = Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Views.DataSources
{
    public class RDMOConnectionView : BaseDataSourceView
    {
        [Builder.Object] private readonly Image imgCreateDataSource;
        [Builder.Object] private readonly Label createFreeAccount;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDatabase;
        [Builder.Object] private readonly Entry txtDatabaseId;
        [Builder.Object] private readonly Button butTwoFactor;
        [Builder.Object] private readonly CheckButton ckbPromptForCredentials;
        [Builder.Object] private readonly CheckButton ckbPromptOfflineMode;
        [Builder.Object] private readonly ComboBox cbCachingMode;
        [Builder.Object] private readonly ComboBox cbPingOnlineMethod;
        [Builder.Object] private readonly ComboBox cbServer;
        [Builder.Object] private readonly ListStore cachingModeStore;
        [Builder.Object] private readonly ListStore pingOnlineMethodStore;
        [Builder.Object] private readonly ListStore serverStore;
        [Builder.Object] private readonly Notebook notebook;
        /// <summary>
        /// Extra notebook page created in the constructor and saved last in Save.
        /// </summary>
        private readonly PrivateVaultDataSourceView privateVaultView;

        /// <summary>
        /// The object being edited. It stays null when the constructor receives a data source of
        /// another type, and the constructor then stops before any widget is filled.
        /// </summary>
        private readonly RDMOConnectionDataSource dataSource;
        /// <summary>
        /// Working copy of the two-factor settings. OnTwoFactor replaces it, and Save assigns it to
        /// the data source, so cancelling the whole view leaves the original untouched.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;

        public RDMOConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.RDMOConnectionView")) {}
        /// <summary>
        /// The builder's "MainView" object becomes the base widget. Autoconnect must run first so
        /// the Builder.Object fields and signal handlers are bound before any of them is used
        /// below.
        /// </summary>
        private RDMOConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            this.dataSource = dataSource as RDMOConnectionDataSource;

            if (this.dataSource == null)
            {
                return;
            }
            
            this.privateVaultView = new PrivateVaultDataSourceView(this.dataSource);
            // Position 1 puts the private vault tab right after the first page. It is inserted
            // before Translate and SetReadOnly so that both calls also reach it.
            this.notebook.InsertPage(this.privateVaultView, new Label() { Text = "[Private Vault]", Name = "gbPrivateVault"}, 1);
            
            BuilderHelper.Translate(this);
            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }
            
            // Cloned so edits made in the two-factor window do not touch the data source until
            // Save.
            this.twoFactorInfo = dataSource.TwoFactorInfo.Clone();
            
            this.imgCreateDataSource.Pixbuf = ImageResources.RibbonAddSmall;
            string labelText = this.createFreeAccount.Text;
            // Wrapping the translated label text in a link makes it clickable. The href value is
            // never used, because OnCreateFreeAccount handles the activation.
            this.createFreeAccount.Markup = "<a href=\"dummy\">" + labelText + "</a>";
            txtName.Text = this.dataSource.Name;
            txtUsername.Text = this.dataSource.UserName;
            txtDatabase.Text = this.dataSource.DataSourceName;
            txtDatabaseId.Text = this.dataSource.DataSourceID;

            ckbPromptForCredentials.Active = this.dataSource.AlwaysAskForPassword;
            ckbPromptOfflineMode.Active = this.dataSource.PromptForOfflineMode;
            this.SetTwoFactorButtonLabel();

            // If the builder defines no server store, the result is TreeIter.Zero and no server is
            // preselected.
            TreeIter serverTi = this.serverStore?.AppendValues(this.dataSource.Server) ?? TreeIter.Zero;

            if (!serverTi.Equals(TreeIter.Zero))
            {
                cbServer.SetActiveIter(serverTi);
            }

            // Each combo is filled with the localized enum values, and the one matching the stored
            // value is selected. The extra enum values passed at the end are handed to the helper
            // as well.
            EnumHelper.PopulateLocalized<SessionCachingType>(cbCachingMode, value => value == this.dataSource.SessionCachingType, SessionCachingType.None);
            EnumHelper.PopulateLocalized<PingOnlineMethod>(cbPingOnlineMethod, value => value == this.dataSource.PingOnlineMethod, PingOnlineMethod.NotSet, PingOnlineMethod.ICMPThenTCPPort);
            
            // A new data source with no name is given its ID as text as its name. This runs after
            // txtName was filled, so the entry still shows the empty name.
            if (string.IsNullOrEmpty(this.dataSource.Name))
            {
                this.dataSource.Name = this.dataSource.ID.ToString();
            }
        }
        
        /// <summary>
        /// Reads the enum value from column 1 of the store row behind the active combo entry. When
        /// nothing is selected, it falls back to the value already stored on the data source.
        /// </summary>
        private SessionCachingType CurrentCachingMode
        {
            get
            {
                if (cbCachingMode.GetActiveIter(out TreeIter iter))
                {
                    return (SessionCachingType) this.cachingModeStore.GetValue(iter, 1);
                }
            
                return this.dataSource.SessionCachingType;
            }
        }
        
        /// <summary>
        /// Same lookup as CurrentCachingMode, for the ping method combo and its store.
        /// </summary>
        private PingOnlineMethod CurrentPingMethod
        {
            get
            {
                if (cbPingOnlineMethod.GetActiveIter(out TreeIter iter))
                {
                    return (PingOnlineMethod) this.pingOnlineMethodStore.GetValue(iter, 1);
                }
            
                return this.dataSource.PingOnlineMethod;
            }
        }
        
        /// <summary>
        /// Returns false without saving anything when a required field is empty or the edition
        /// check fails. The later false returns come after the fields are copied, so those copied
        /// values remain on the data source.
        /// </summary>
        public override bool Save()
        {
            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.cbServer.Entry.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.txtDatabase.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDatabaseNameIsRequired);
                return false;
            }
            // SubscriptionType here is the value set by the last database selection in
            // OnDatabaseSelect, or the value loaded with the data source.
            if (!Kernel.RegistrationService.IsEnterpriseEdition)
            {
                if (this.dataSource.SubscriptionType == RDMOSubscriptionType.Enterprise || this.dataSource.SubscriptionType == RDMOSubscriptionType.Pro)
                {
                    UIManager.ShowFeatureNotSupported(string.Format(MsgResources.EnterpriseAndProRDMODatabasesAreOnlySupportedInTheXEdition, Kernel.RegistrationService.EnterpriseLabel));
                    return false;
                }
            }

            // The OfflineMode flags are derived from the selected caching mode before the cache
            // check below. For example, picking NotSet yields OfflineMode.NotSet, and
            // IsOfflineCacheDirty then reports false if the stored caching type is also NotSet.
            this.dataSource.OfflineMode = this.CurrentCachingMode == SessionCachingType.NotSet ? OfflineMode.NotSet : OfflineMode.NoPrompt | OfflineMode.NoPromptWhenDataSourceOffline | OfflineMode.OfflineMode;
            // This must run before the entries are copied onto the data source. Afterwards the
            // comparisons inside IsOfflineCacheDirty would always find equal values.
            if (this.IsOfflineCacheDirty())
            {
                OfflineManager.ClearCache(this.dataSource, null);
            }
            
            this.dataSource.Name = this.txtName.Text;
            this.dataSource.UserName = this.txtUsername.Text;
            this.dataSource.DataSourceName = this.txtDatabase.Text;
            this.dataSource.DataSourceID = this.txtDatabaseId.Text;
            this.dataSource.Server = this.cbServer.Entry.Text;
            this.dataSource.AlwaysAskForPassword = this.ckbPromptForCredentials.Active;
            this.dataSource.PromptForOfflineMode = this.ckbPromptOfflineMode.Active;
            this.dataSource.TwoFactorInfo = this.twoFactorInfo;
            
            // With no caching mode selected, Save stops here, after the text fields and two-factor
            // info were already assigned.
            if (!cbCachingMode.GetActiveIter(out TreeIter cachingModeIter))
            {
                return false;
            }
            
            this.dataSource.SessionCachingType = (SessionCachingType) this.cachingModeStore.GetValue(cachingModeIter, 1);
            
            if (!cbPingOnlineMethod.GetActiveIter(out TreeIter pingMethodIter))
            {
                return false;
            }
            
            this.dataSource.PingOnlineMethod = (PingOnlineMethod) this.pingOnlineMethodStore.GetValue(pingMethodIter, 1);

            // The private vault page writes its own settings into the same data source. Its
            // failure makes the whole save fail.
            if (!this.privateVaultView.SaveDataSource(this.dataSource))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ConnectBefore lets this handler run ahead of GTK's default link handling. Setting RetVal
        /// to true marks the link as handled.
        /// </summary>
        [ConnectBefore]
        private void OnCreateFreeAccount(object sender, ActivateLinkArgs args)
        {
            // On a development computer pointing at a server other than the public one, the public
            // site is opened in a browser instead of running the account creation action.
            if (Kernel.SystemService.IsDevelopmentComputer && this.dataSource.Server != "https://cloud.service.example")
            {
                TrackingManager.OpenUrl("https://cloud.service.example/default.aspx");
                return;
            }
            
            Kernel.ActionService.CreateRDMOAccount();

            args.RetVal = true;
        }

        /// <summary>
        /// Columns shown in the database picker. DataPropertyName must match column names in the
        /// table that GetDataSources returns. OnDatabaseSelect also reads DataSourceID from the
        /// picked row.
        /// </summary>
        private static readonly ColumnBinding[] SelectListBinding =
        {
            new ColumnBinding { Name = "colDatabaseName", HeaderText = UIResources.gbDatabaseName, DataPropertyName = "DataSourceName" },
            new ColumnBinding { Name = "colDatabaseDescription", HeaderText = UIResources.gbDescription, DataPropertyName = "DataSourceDescription" },
            new ColumnBinding { Name = "colDatabaseSubscriptionType", HeaderText = UIResources.gbSubscriptionType, DataPropertyName = "DataSourceSubscriptionType"}
        };

        /// <summary>
        /// A user name is required because the lookup logs in as that user. With no internet
        /// connection the method returns without any message.
        /// </summary>
        private void OnDatabaseSelect(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired, null, null);
                return;
            }
            
            DataTable databaseList = null;

            if (!Daldevel.RemoteDesktopManager.Business.NetworkHelper.IsInternetConnected)
            {
                return;
            }

            // A throwaway data source is used for the login and lookup, so the one being edited
            // keeps its stored server and user until Save.
            RDMOConnectionDataSource dataSource = new RDMOConnectionDataSource
            {
                Server = this.cbServer.Entry.Text,
                UserName = this.txtUsername.Text
            };

            dataSource.Login();

            if (!dataSource.UserCancelled)
            {
                databaseList = dataSource.GetDataSources(dataSource.Server, dataSource.UserName).ToPortableDataTable();
            }
            else
            {
                return;
            }

            if (databaseList == null || databaseList.Rows.Count == 0)
            {
                UIManager.ShowErrorMessage(MsgResources.NoDataSourceFoundOrInvalidUserNameEntered, null, null);
                return;
            }

            SelectFromListWindow logListWindow = new SelectFromListWindow(databaseList, SelectListBinding);

            int response = logListWindow.Run();
            if (response == (int)ResponseType.Cancel)
            {
                return;
            }

            DataRow row = logListWindow.Database;

            if (row == null)
            {
                return;
            }

            var subscriptionType = row["DataSourceSubscriptionType"].ToString();
            
            // Only the five listed strings change SubscriptionType. Any other value leaves the
            // previous subscription type in place.
            switch (subscriptionType)
            {
                case "Unknown":
                    this.dataSource.SubscriptionType = RDMOSubscriptionType.Unknown;
                    break;
                case "None":
                    this.dataSource.SubscriptionType = RDMOSubscriptionType.None;
                    break;
                case "Basic":
                    this.dataSource.SubscriptionType = RDMOSubscriptionType.Basic;
                    break;
                case "Pro":
                    this.dataSource.SubscriptionType = RDMOSubscriptionType.Pro;
                    break;
                case "Enterprise":
                    this.dataSource.SubscriptionType = RDMOSubscriptionType.Enterprise;
                    break;

            }
                
            // The name and ID go into the entries, and Save later copies them to the data source.
            txtDatabase.Text = row["DataSourceName"].ToString();
            txtDatabaseId.Text = row["DataSourceID"].ToString();
        }

        private void OnDatabaseAdd(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl("https://cloud.service.example/default.aspx");
        }

        private void OnTwoFactor(object sender, EventArgs args)
        {
            // The window starts from the working copy. Its Info is taken back whatever the
            // response, then the button label is refreshed to match.
            TwoFactorConfigurationWindow logListWindow = new TwoFactorConfigurationWindow(this.dataSource, this.twoFactorInfo);
            logListWindow.Run();
            this.twoFactorInfo = logListWindow.Info;
            logListWindow.Destroy();
            this.SetTwoFactorButtonLabel();
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            UIManager.ShowDiagnoseMCDFOfflineCache(this.dataSource);
        }

        /// <summary>
        /// The offline prompt checkbox is enabled only while the OfflineCache mode is selected.
        /// </summary>
        private void OnCachingModeChange(object sender, EventArgs args)
        {
            this.ckbPromptOfflineMode.Sensitive = this.CurrentCachingMode == SessionCachingType.OfflineCache;
        }

        /// <summary>
        /// Reports true when caching or offline mode is in use and the entered server, user name or
        /// database differs from the stored one. For example, a NotSet caching type together with
        /// OfflineMode.NotSet returns false at once, even if the server changed.
        /// </summary>
        private bool IsOfflineCacheDirty()
        {
            if (this.dataSource.SessionCachingType == SessionCachingType.NotSet && this.dataSource.OfflineMode == OfflineMode.NotSet)
            {
                return false;
            }
    
            return this.cbServer.Entry.Text != this.dataSource.Server 
                   || this.txtUsername.Text != this.dataSource.UserName 
                   || this.txtDatabase.Text != this.dataSource.DataSourceName;
        }

        /// <summary>
        /// The button label names the selected second factor. Authentication types without a case
        /// of their own get the "None" label.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (this.twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuth:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator", LocalizationManager.UICulture);
                    break;
                case TwoFactorAuthenticationType.Yubikey:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey", LocalizationManager.UICulture);
                    break;
                case TwoFactorAuthenticationType.Duo:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo", LocalizationManager.UICulture);
                    break;
                default:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None", LocalizationManager.UICulture);
                    break;
            }
        }
    }
}
