using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The settings of a SQL Server data source: its name, the server (name or address, with
    /// an instance or a port), the database (made with its tables when the data source first
    /// opens), how to sign in, and the extra parameters of its connection.
    /// </summary>
    public class SQLServerConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// The sign-in modes offered, in the order of the list.
        /// </summary>
        private static readonly SqlServerLoginMode[] loginModes = { SqlServerLoginMode.Sql, SqlServerLoginMode.Integrated };

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtServer;

        [Builder.Object]
        private readonly Entry txtDatabase;

        [Builder.Object]
        private readonly ComboBoxText cboLoginMode;

        [Builder.Object]
        private readonly Entry txtUserName;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly CheckButton chkAlwaysAskForPassword;

        [Builder.Object]
        private readonly TextView txtAdvancedParameters;

        private readonly SQLServerConnectionDataSource dataSource;

        public SQLServerConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.SQLServerConnectionView"))
        {
        }

        private SQLServerConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource as SQLServerConnectionDataSource;
            if (this.dataSource == null)
            {
                return;
            }

            foreach (var mode in loginModes)
            {
                this.cboLoginMode.AppendText(LocalizationManager.GetEnumText(mode));
            }

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            this.txtName.Text = this.dataSource.Name ?? string.Empty;
            this.txtServer.Text = this.dataSource.Server ?? string.Empty;
            this.txtDatabase.Text = this.dataSource.Database ?? string.Empty;
            var integrated = this.dataSource.IntegratedSecurity || this.dataSource.LoginMode == SqlServerLoginMode.Integrated;
            this.cboLoginMode.Active = Array.IndexOf(loginModes, integrated ? SqlServerLoginMode.Integrated : SqlServerLoginMode.Sql);
            this.txtUserName.Text = this.dataSource.User ?? string.Empty;
            this.txtPassword.Text = this.dataSource.Password;
            this.chkAlwaysAskForPassword.Active = this.dataSource.AlwaysAskForPassword;
            this.txtAdvancedParameters.Buffer.Text = this.dataSource.AdvancedParameters;
        }

        private SqlServerLoginMode LoginMode => this.cboLoginMode.Active >= 0 ? loginModes[this.cboLoginMode.Active] : SqlServerLoginMode.Sql;

        /// <summary>
        /// Copies the settings onto the data source; false, after telling the user, when the
        /// name, the server or the database is missing. A password asked each time is not kept.
        /// </summary>
        public override bool Save()
        {
            this.CopyTo(this.dataSource);
            if (string.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.dataSource.Server) || string.IsNullOrWhiteSpace(this.dataSource.Database))
            {
                UIService.ShowValidationMessage(MsgResources.TheServerAndTheDatabaseAreRequired);
                return false;
            }

            return true;
        }

        private void CopyTo(SQLServerConnectionDataSource target)
        {
            target.Name = this.txtName.Text.Trim();
            target.Server = this.txtServer.Text.Trim();
            target.Database = this.txtDatabase.Text.Trim();
            target.LoginMode = this.LoginMode;
            target.IntegratedSecurity = this.LoginMode == SqlServerLoginMode.Integrated;
            target.User = this.txtUserName.Text.Trim();
            target.AlwaysAskForPassword = this.chkAlwaysAskForPassword.Active;
            target.Password = target.AlwaysAskForPassword ? string.Empty : this.txtPassword.Text;
            target.AdvancedParameters = this.txtAdvancedParameters.Buffer.Text;
            target.ResetCredentialCache();
        }

        /// <summary>
        /// The login fields only count for a SQL Server login.
        /// </summary>
        private void OnLoginModeChanged(object sender, EventArgs args)
        {
            var sqlLogin = this.LoginMode == SqlServerLoginMode.Sql;
            this.txtUserName.Sensitive = sqlLogin;
            this.txtPassword.Sensitive = sqlLogin;
            this.chkAlwaysAskForPassword.Sensitive = sqlLogin;
        }

        /// <summary>
        /// Tries the settings as they are shown (with the password typed): the server must
        /// accept the login and hold the data source's tables.
        /// </summary>
        private void OnTestConnection(object sender, EventArgs args)
        {
            var probe = new SQLServerConnectionDataSource();
            this.CopyTo(probe);
            probe.AlwaysAskForPassword = false;
            probe.Password = this.txtPassword.Text;
            var result = probe.TestConnection();
            if (string.IsNullOrEmpty(result))
            {
                UIService.ShowMessage(UIResources.lblTheConnectionWorks);
            }
            else
            {
                UIService.ShowErrorMessage(result);
            }
        }
    }
}
