using System;
using Client.Helpers;
using Client.Widgets;
using Client.Windows.Select;
using Core;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Gtk;
using Kernel = Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The settings of an online drive data source: its name, the server, the account and the
    /// file of the account's drive; "..." signs the account in, as the online service view does
    /// to list its vaults, and lists the drive's files to pick one.
    /// </summary>
    public class DaldevelOnlineDriveConnectionView : BaseDataSourceView
    {
        private static readonly ColumnBinding[] FileListBinding =
        {
            new ColumnBinding { Name = "colFileName", HeaderText = UIResources.lblFilename, DataPropertyName = "FileName" },
            new ColumnBinding { Name = "colModifiedDate", HeaderText = UIResources.lblModifiedOn, DataPropertyName = "ModifiedDate" }
        };

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtServer;

        [Builder.Object]
        private readonly Entry txtUserName;

        [Builder.Object]
        private readonly Entry txtFilename;

        [Builder.Object]
        private readonly CheckButton chkAlwaysAskForPassword;

        private readonly DaldevelOnlineDriveConnectionDataSource dataSource;

        public DaldevelOnlineDriveConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.DaldevelOnlineDriveConnectionView"))
        {
        }

        private DaldevelOnlineDriveConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource as DaldevelOnlineDriveConnectionDataSource;
            if (this.dataSource == null)
            {
                return;
            }

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            // Like the online service, a new one goes to the online service's address of the options.
            this.txtName.Text = this.dataSource.Name ?? string.Empty;
            this.txtServer.Text = this.dataSource.ShouldSerializeServer() ? this.dataSource.Server : OptionManager.Options.RDMOUrl;
            this.txtUserName.Text = this.dataSource.UserName ?? string.Empty;
            this.txtFilename.Text = this.dataSource.FileName ?? string.Empty;
            this.chkAlwaysAskForPassword.Active = this.dataSource.AlwaysAskForPassword;
        }

        /// <summary>
        /// Copies the settings onto the data source; false, after telling the user, when the
        /// name, the server or the file is missing.
        /// </summary>
        public override bool Save()
        {
            this.dataSource.Name = this.txtName.Text.Trim();
            this.dataSource.Server = this.txtServer.Text.Trim();
            this.dataSource.UserName = this.txtUserName.Text.Trim();
            this.dataSource.FileName = this.txtFilename.Text.Trim();
            this.dataSource.AlwaysAskForPassword = this.chkAlwaysAskForPassword.Active;
            if (string.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                Kernel.UIService.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                Kernel.UIService.ShowValidationMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.dataSource.FileName))
            {
                Kernel.UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Signs in on a data source made for the purpose, so that the one edited is left as it
        /// is, then lists the drive's files; a failed or cancelled sign-in (told by the sign-in
        /// itself) changes nothing.
        /// </summary>
        private void OnFileSelect(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.txtUserName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return;
            }

            var probe = new DaldevelOnlineDriveConnectionDataSource { Name = this.txtName.Text, Server = this.txtServer.Text.Trim(), UserName = this.txtUserName.Text.Trim() };
            RDMODriveDataSourceInfo[] files;
            try
            {
                probe.Login();
                if (probe.Client.UserCanceled)
                {
                    return;
                }

                files = ((RDMOWebApiClient)probe.Client).GetDriveDataSources();
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return;
            }

            var window = new SelectFromListWindow((files ?? new RDMODriveDataSourceInfo[0]).ToPortableDataTable(), FileListBinding);
            var row = (ResponseType)window.Run() == ResponseType.Cancel ? null : window.Database;
            window.Destroy();
            if (row != null)
            {
                this.txtFilename.Text = row["FileName"].ToString();
            }
        }
    }
}
