using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A vault of the online service: its entries are kept by the service (each as the XML of
    /// the entry) and read and written through the web API (RDMOWebApiClient), signed in with
    /// the account of UserName.
    /// </summary>
    [Serializable]
    public class RDMOConnectionDataSource : BaseConnectionDataSource
    {
        private static readonly XmlSerializer connectionSerializer = new XmlSerializer(typeof(Connection));

        private RDMOWebApiClient client;
        private string server;

        public RDMOConnectionDataSource()
        {
            this.DataSourceID = string.Empty;
            this.DataSourceName = string.Empty;
            this.UserName = string.Empty;
        }

        /// <summary>
        /// The client of the web API, signed in on first use.
        /// </summary>
        [XmlIgnore]
        public RDMOWebApiClient Client => this.client ?? (this.client = CloudManager.CreateWebClient(this, this.UserName));

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Team;

        public override DataSourceCategoryDetail DataSourceCategoryDetail => DataSourceCategoryDetail.Database;

        /// <summary>
        /// The vault of the service that this data source opens.
        /// </summary>
        [DefaultValue("")]
        public string DataSourceID { get; set; }

        [DefaultValue("")]
        public string DataSourceName { get; set; }

        public override DataSourceType DataSourceType => DataSourceType.Online;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.All;

        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(this.DataSourceID);

        public override string Description => $"{base.Description} ({this.DataSourceName})";

        public override IImage ImageLarge => SvgImage.GetLarge(this.NameID);

        public override IImage ImageSmall => SvgImage.GetSmall(this.NameID);

        /// <summary>
        /// The answer of the service to the last sign-in.
        /// </summary>
        [XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; private set; }

        /// <summary>
        /// The address of the service; the one of the options when none is set.
        /// </summary>
        public string Server
        {
            get { return string.IsNullOrEmpty(this.server) ? OptionManager.Options.RDMOUrl : this.server; }
            set { this.server = value; }
        }

        public RDMOSubscriptionType SubscriptionType { get; set; }

        public override bool SupportLogOff => true;

        public override bool SupportOfflineMode => true;

        public override string SvgName => SvgNames.DataSource;

        public override string TypeName => BusinessResources.DataSourceType_RDMO;

        /// <summary>
        /// The account of the sign-in service.
        /// </summary>
        [DefaultValue("")]
        public string UserName { get; set; }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is RDMOConnectionDataSource rdmo)
            {
                rdmo.DataSourceID = this.DataSourceID;
                rdmo.DataSourceName = this.DataSourceName;
                rdmo.Server = this.server;
                rdmo.SubscriptionType = this.SubscriptionType;
                rdmo.UserName = this.UserName;
            }
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            this.UserName = string.Empty;
        }

        /// <summary>
        /// Deletes the entry on the service (its to-do items go with it there).
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            if (connection == null || this.IsReadOnly)
            {
                return false;
            }

            this.EnsureLogged();
            return this.Client.DeleteConnection(connection);
        }

        /// <summary>
        /// The entries of the vault; each that can't be read is logged and left out.
        /// </summary>
        public override Connection[] GetConnections()
        {
            this.EnsureLogged();
            var infos = this.Client.GetConnectionsEx(null);
            return (infos?.Connections ?? new ConnectionInfoEntity[0])
                .Select(ToConnection)
                .Where(c => c != null)
                .ToArray();
        }

        /// <summary>
        /// The vaults that the account may open.
        /// </summary>
        public RDMODataSourceInfo[] GetDataSources(string server, string userName)
        {
            if (!string.IsNullOrEmpty(server))
            {
                this.Server = server;
            }

            this.UserName = userName;
            this.EnsureLogged();
            return this.Client.GetDataSources(userName, null) ?? new RDMODataSourceInfo[0];
        }

        public override string GetErrorMessageInformation()
        {
            return $"Server: {this.Server}, vault: {this.DataSourceName} ({this.DataSourceID})";
        }

        /// <summary>
        /// Signs in to the service with the account (and opens the vault): a refusal is told to the
        /// user, a cancel sets UserCancelled.
        /// </summary>
        public override void Login()
        {
            if (this.IsLogged)
            {
                return;
            }

            this.UserCancelled = false;
            RDMOLoginEntity login;
            try
            {
                login = this.Client.Login(this.UserName, string.IsNullOrEmpty(this.DataSourceID) ? null : this.DataSourceID, this.AlwaysAskForPassword, this.TypeName + " - " + this.Name);
            }
            catch (UserCancelConnectionException)
            {
                this.UserCancelled = true;
                return;
            }

            this.LoginInfo = login;
            if (this.Client.UserCanceled)
            {
                this.UserCancelled = true;
                return;
            }

            RDMOManager.ProcessMessages(login);
            switch (login?.Result ?? RDMOLoginResult.Error)
            {
                case RDMOLoginResult.Success:
                case RDMOLoginResult.Unknown:
                case RDMOLoginResult.OutOfTrial:
                    this.IsLogged = true;
                    if (!string.IsNullOrEmpty(login?.DataSourceName))
                    {
                        this.DataSourceName = login.DataSourceName;
                    }

                    break;

                case RDMOLoginResult.BadDS:
                    this.IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.InvalidOrDeletedDataSource);
                    break;

                default:
                    this.IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials);
                    break;
            }
        }

        public override void Logoff(bool resetCredentials = true)
        {
            base.Logoff(resetCredentials);
            this.IsLogged = false;
            this.client?.ResetWebClient();
        }

        /// <summary>
        /// Saves the entry on the service: true when it was saved, null when the service refused
        /// it.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            if (connection == null || this.IsReadOnly)
            {
                return null;
            }

            this.EnsureLogged();
            var result = this.Client.SaveConnection(ToInfo(connection));
            return result?.Result == SaveResult.Success ? (bool?)true : null;
        }

        public override bool SaveConnections(Connection[] connections)
        {
            if (connections == null || this.IsReadOnly)
            {
                return false;
            }

            this.EnsureLogged();
            var result = this.Client.SaveConnections(connections.Select(ToInfo).ToArray());
            return result?.Result == SaveResult.Success;
        }

        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();
            if (string.IsNullOrEmpty(this.Name))
            {
                this.Name = BusinessResources.DataSourceType_RDMO;
            }
        }

        protected override TodoSubDataSource CreateTodoSubDataSource()
        {
            return new RDMOTodoSubDataSource();
        }

        private static Connection ToConnection(ConnectionInfoEntity info)
        {
            if (string.IsNullOrEmpty(info?.Data))
            {
                return null;
            }

            try
            {
                using (var reader = new StringReader(info.Data))
                {
                    return (Connection)connectionSerializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        private static ConnectionInfoEntity ToInfo(Connection connection)
        {
            using (var writer = new StringWriter())
            {
                connectionSerializer.Serialize(writer, connection);
                return new ConnectionInfoEntity
                {
                    ID = connection.ID,
                    Name = connection.Name,
                    GroupName = connection.Group,
                    ConnectionType = connection.ConnectionType,
                    ModifiedDate = DateTime.UtcNow,
                    Data = writer.ToString()
                };
            }
        }

        /// <summary>
        /// Signs in when not yet signed in; a cancel stops the action.
        /// </summary>
        private void EnsureLogged()
        {
            if (this.IsLogged)
            {
                return;
            }

            this.Login();
            if (this.UserCancelled)
            {
                throw new UserCancelConnectionException();
            }

            if (!this.IsLogged)
            {
                throw new RDMSLoginException(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials);
            }
        }
    }
}
