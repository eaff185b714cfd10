/*
 * Fills its entries from a MySQL data source when built, and on Save writes them back through
 * CopyTo before checking the required fields. The test button runs the same CopyTo on a new data
 * source, with the typed password put back, so a test leaves the edited data source as it is. The
 * widgets come from a builder layout whose MainView box this view wraps; Autoconnect fills the
 * fields marked Builder.Object.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The settings of a MySQL (MariaDB) data source: its name, the server's host and port, the
    /// schema (made with its tables when the data source first opens), the login, and the
    /// extra parameters of its connection.
    /// </summary>
    public class MySQLConnectionView : BaseDataSourceView
    {
        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtHost;

        [Builder.Object]
        private readonly Entry txtPort;

        [Builder.Object]
        private readonly Entry txtDatabase;

        [Builder.Object]
        private readonly Entry txtUserName;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly CheckButton chkAlwaysAskForPassword;

        [Builder.Object]
        private readonly CheckButton chkIntegratedSecurity;

        [Builder.Object]
        private readonly TextView txtAdvancedParameters;

        private readonly MySQLConnectionDataSource dataSource;

        public MySQLConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.MySQLConnectionView"))
        {
        }

        private MySQLConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // A data source of any other kind, or null, returns here with the entries as the
            // layout made them.
            this.dataSource = dataSource as MySQLConnectionDataSource;
            if (this.dataSource == null)
            {
                return;
            }

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            this.txtName.Text = this.dataSource.Name ?? string.Empty;
            this.txtHost.Text = this.dataSource.Host ?? string.Empty;
            this.txtPort.Text = this.dataSource.Port.ToString();
            this.txtDatabase.Text = this.dataSource.Database ?? string.Empty;
            this.txtUserName.Text = this.dataSource.UserName ?? string.Empty;
            this.txtPassword.Text = this.dataSource.Password;
            this.chkAlwaysAskForPassword.Active = this.dataSource.AlwaysAskForPassword;
            this.chkIntegratedSecurity.Active = this.dataSource.IntegratedSecurity;
            this.txtAdvancedParameters.Buffer.Text = this.dataSource.AdvancedParameters;
        }

        /// <summary>
        /// Copies the settings onto the data source; false, after telling the user, when the
        /// name, the host or the schema is missing. A password asked each time is not kept.
        /// </summary>
        public override bool Save()
        {
            // CopyTo runs before the checks, so a rejected Save still leaves the typed values on
            // the data source.
            this.CopyTo(this.dataSource);
            if (string.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            // Host and schema share one message; the port needs no check, since CopyTo always
            // gives it a positive number.
            if (string.IsNullOrWhiteSpace(this.dataSource.Host) || string.IsNullOrWhiteSpace(this.dataSource.Database))
            {
                UIService.ShowValidationMessage(MsgResources.TheHostAndTheSchemaAreRequired);
                return false;
            }

            return true;
        }

        private void CopyTo(MySQLConnectionDataSource target)
        {
            target.Name = this.txtName.Text.Trim();
            target.Host = this.txtHost.Text.Trim();
            // Text that is not a whole number, or is zero or negative, gives DefaultPort: "3307"
            // stays 3307, while "0", "-5" or "abc" give the default.
            target.Port = int.TryParse(this.txtPort.Text.Trim(), out var port) && port > 0 ? port : MySQLConnectionDataSource.DefaultPort;
            target.Database = this.txtDatabase.Text.Trim();
            target.UserName = this.txtUserName.Text.Trim();
            target.AlwaysAskForPassword = this.chkAlwaysAskForPassword.Active;
            // With asking each time checked, the stored password is emptied, so no password is
            // kept.
            target.Password = target.AlwaysAskForPassword ? string.Empty : this.txtPassword.Text;
            target.IntegratedSecurity = this.chkIntegratedSecurity.Active;
            target.AdvancedParameters = this.txtAdvancedParameters.Buffer.Text;
            // Runs after every field is written, both for the edited data source and for the test
            // probe.
            target.ResetCredentialCache();
        }

        /// <summary>
        /// Tries the settings as they are shown (with the password typed): the server must
        /// accept the login and hold the data source's tables.
        /// </summary>
        private void OnTestConnection(object sender, EventArgs args)
        {
            var probe = new MySQLConnectionDataSource();
            this.CopyTo(probe);
            // CopyTo empties the password when asking each time is checked; these two lines turn
            // asking off and put the typed password back so that the test can log in.
            probe.AlwaysAskForPassword = false;
            probe.Password = this.txtPassword.Text;
            string result;
            try
            {
                // An empty or null result means the connection works; any other text is the error
                // shown to the user.
                result = probe.TestConnection();
            }
            catch (Exception ex)
            {
                // A thrown exception is shown the same way as a returned error, by its message.
                result = ex.Message;
            }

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
