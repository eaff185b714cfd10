/*
 * Edits an FTP or SFTP data source and the FtpConnection that both kinds hold. The constructor
 * works out which kind it was given and stops early when it is neither; otherwise it fills the
 * widgets and shows the SSH grid only for FTP. Save writes the shared fields to the FtpConnection,
 * then writes the password, file and SSH fields to the place that kind keeps them. Only after that
 * does it check the name and the file.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The settings of an FTP or SFTP data source: its name, the server's host and port, the
    /// login, the file on the server, and the private key of the SSH sign-in. An FTP data source
    /// may go through an SSH tunnel (host, port and login of the SSH server, with that key); an
    /// SFTP data source given a key signs in with it (its SSH settings, with no tunnel host).
    /// </summary>
    public class FtpConnectionView : BaseDataSourceView
    {
        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtHost;

        [Builder.Object]
        private readonly Entry txtPort;

        [Builder.Object]
        private readonly Entry txtUserName;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly Entry txtFilename;

        [Builder.Object]
        private readonly Grid sshGrid;

        [Builder.Object]
        private readonly CheckButton chkFtpOverSsh;

        [Builder.Object]
        private readonly Entry txtSshHost;

        [Builder.Object]
        private readonly Entry txtSshPort;

        [Builder.Object]
        private readonly Entry txtSshUserName;

        [Builder.Object]
        private readonly Entry txtSshPassword;

        [Builder.Object]
        private readonly FileChooserButton fcbPrivateKey;

        [Builder.Object]
        private readonly Entry txtPassphrase;

        /// <summary>
        /// At most one of ftp and sftp is set and the other is null; every branch below chooses its
        /// path by testing ftp.
        /// </summary>
        private readonly FtpConnectionDataSource ftp;

        private readonly SFTPConnectionDataSource sftp;

        private readonly FtpConnection connection;

        public FtpConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.FtpConnectionView"))
        {
        }

        private FtpConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.ftp = dataSource as FtpConnectionDataSource;
            this.sftp = dataSource as SFTPConnectionDataSource;
            // Both kinds expose FtpConnection; any other data source leaves connection null and
            // the widgets untouched.
            this.connection = this.ftp?.FtpConnection ?? this.sftp?.FtpConnection;
            if (this.connection == null)
            {
                return;
            }

            if (isReadOnly)
            {
                // Read-only mode is applied only once a usable connection was found.
                BuilderHelper.SetReadOnly(this);
            }

            this.sshGrid.Visible = this.ftp != null;
            this.txtName.Text = dataSource.Name ?? string.Empty;
            this.txtHost.Text = this.connection.Host ?? string.Empty;
            // A stored port of 0 is shown as 21 so a new data source starts at the usual port; the
            // SSH port below likewise shows 22 for 0.
            this.txtPort.Text = (this.connection.Port == 0 ? 21 : this.connection.Port).ToString();
            this.txtUserName.Text = this.connection.UserName ?? string.Empty;
            // FTP keeps the password on the FtpConnection and SFTP on the data source itself, and
            // Save writes it back to the same place.
            this.txtPassword.Text = (this.ftp != null ? this.connection.Password : this.sftp.Password) ?? string.Empty;
            this.txtFilename.Text = (this.ftp != null ? this.ftp.Filename : this.sftp.Filename) ?? string.Empty;
            this.chkFtpOverSsh.Active = this.connection.UseFtpOverSsh;
            this.txtSshHost.Text = this.connection.FtpSshHost ?? string.Empty;
            this.txtSshPort.Text = (this.connection.FtpSshPort == 0 ? 22 : this.connection.FtpSshPort).ToString();
            this.txtSshUserName.Text = this.connection.FtpSshUserName ?? string.Empty;
            this.txtSshPassword.Text = this.connection.FtpSshPassword ?? string.Empty;
            // A file name is set on the chooser only when one is stored, so an empty one leaves
            // the chooser with no file.
            if (!string.IsNullOrEmpty(this.connection.PrivateKeyFileName))
            {
                this.fcbPrivateKey.SetFilename(this.connection.PrivateKeyFileName);
            }

            this.txtPassphrase.Text = this.connection.PrivateKeyPassPhrase ?? string.Empty;
        }

        /// <summary>
        /// Copies the settings onto the data source; false, after telling the user, when the
        /// name or the file is missing.
        /// </summary>
        public override bool Save()
        {
            // The cast gives the ?? expression a common type, and the result is whichever of ftp
            // or sftp is set.
            var dataSource = (BaseConnectionDataSource)this.ftp ?? this.sftp;
            dataSource.Name = this.txtName.Text.Trim();
            this.connection.Host = this.txtHost.Text.Trim();
            // Text that is not a number saves port 0, which the next load shows as 21; the SSH
            // port below falls back to 22 instead.
            this.connection.Port = int.TryParse(this.txtPort.Text.Trim(), out var port) ? port : 0;
            this.connection.UserName = this.txtUserName.Text.Trim();
            // The key type is always set to File, whatever it held before.
            this.connection.PrivateKeyType = PrivateKeyType.File;
            this.connection.PrivateKeyFileName = this.fcbPrivateKey.Filename;
            this.connection.PrivateKeyPassPhrase = this.txtPassphrase.Text;
            if (this.ftp != null)
            {
                this.connection.Password = this.txtPassword.Text;
                this.ftp.Filename = this.txtFilename.Text.Trim();
                this.connection.UseFtpOverSsh = this.chkFtpOverSsh.Active;
                this.connection.FtpSshHost = this.txtSshHost.Text.Trim();
                this.connection.FtpSshPort = int.TryParse(this.txtSshPort.Text.Trim(), out var sshPort) ? sshPort : 22;
                this.connection.FtpSshUserName = this.txtSshUserName.Text.Trim();
                this.connection.FtpSshPassword = this.txtSshPassword.Text;
            }
            else
            {
                this.sftp.Password = this.txtPassword.Text;
                this.sftp.Filename = this.txtFilename.Text.Trim();
                // For SFTP this flag is derived rather than asked for: it is true exactly when a
                // key file is chosen.
                this.connection.UseFtpOverSsh = !string.IsNullOrEmpty(this.fcbPrivateKey.Filename);
            }

            // These checks run after every field is copied, so on false the data source and the
            // connection already hold the typed values.
            if (string.IsNullOrWhiteSpace(dataSource.Name))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            // Whitespace-only file text fails here too, since the trimmed value saved above would
            // be empty.
            if (string.IsNullOrWhiteSpace(this.txtFilename.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            return true;
        }
    }
}
