using System;
using IOPath = System.IO.Path;
using System.IO;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The settings of a SQLite data source: its name, its database file (made when it does not
    /// exist yet), its password (asked each time, or kept; changed or removed through the
    /// password window), the extra parameters of its connection and its backup.
    /// </summary>
    public class SQLiteConnectionView : BaseDataSourceView
    {
        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtDatabase;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly CheckButton chkAlwaysAskForPassword;

        [Builder.Object]
        private readonly Button butChangePassword;

        [Builder.Object]
        private readonly TextView txtAdvancedParameters;

        [Builder.Object]
        private readonly Notebook notebook;

        private readonly BackupDataSourceView backupView;

        private readonly SQLiteConnectionDataSource dataSource;

        public SQLiteConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.SQLiteConnectionView"))
        {
        }

        private SQLiteConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            this.dataSource = dataSource as SQLiteConnectionDataSource;
            if (this.dataSource == null)
            {
                return;
            }

            // The backup page goes in at index 1, which Save shows after a failed backup save.
            this.backupView = new BackupDataSourceView(this.dataSource);
            this.notebook.InsertPage(this.backupView, new Label { Text = "[Backup]", Name = "gbBackup" }, 1);

            BuilderHelper.Translate(this);
            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            this.txtName.Text = this.dataSource.Name ?? string.Empty;
            this.txtDatabase.Text = this.dataSource.Database ?? string.Empty;
            this.txtAdvancedParameters.Buffer.Text = this.dataSource.AdvancedParameters;
            this.butChangePassword.Sensitive = !isReadOnly && File.Exists(this.dataSource.DatabasePathExpanded);
            this.LoadPassword();
        }

        /// <summary>
        /// Copies the settings onto the data source; false, after telling the user, when the
        /// name or the database file is missing or the backup can't be saved.
        /// </summary>
        public override bool Save()
        {
            this.dataSource.Name = this.txtName.Text.Trim();
            this.dataSource.Database = this.txtDatabase.Text.Trim();
            this.dataSource.AdvancedParameters = this.txtAdvancedParameters.Buffer.Text;
            this.dataSource.AlwaysAskForPassword = this.chkAlwaysAskForPassword.Active;
            this.dataSource.Password = this.dataSource.AlwaysAskForPassword ? string.Empty : this.txtPassword.Text;

            // A new file is made with the password (typed, or asked as it is made); an existing
            // one keeps what the data source found or the password window set, unless one is typed.
            var typed = !string.IsNullOrEmpty(this.dataSource.Password);
            this.dataSource.RequiresPassword = File.Exists(this.dataSource.DatabasePathExpanded) ? this.dataSource.RequiresPassword || typed : this.dataSource.AlwaysAskForPassword || typed;
            this.dataSource.ResetCredentialCache();

            if (string.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.dataSource.Database))
            {
                UIService.ShowValidationMessage(MsgResources.TheDatabaseFilenameIsRequired);
                return false;
            }

            if (!this.backupView.SaveDataSource(this.dataSource))
            {
                this.notebook.Page = 1;
                return false;
            }

            return true;
        }

        private void LoadPassword()
        {
            this.txtPassword.Text = this.dataSource.Password;
            this.chkAlwaysAskForPassword.Active = this.dataSource.AlwaysAskForPassword;
        }

        /// <summary>
        /// Sets, changes or removes the file's password in the password window.
        /// </summary>
        private void OnChangePassword(object sender, EventArgs args)
        {
            SQLiteConnectionDataSource.ManagePassword(this.dataSource);
            this.LoadPassword();
        }

        /// <summary>
        /// Picks the database file: an existing one, or the name of a new one, which the data
        /// source makes when it opens.
        /// </summary>
        private void OnBrowseFile(object sender, EventArgs args)
        {
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Save, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept) { Filter = new FileFilter(), DoOverwriteConfirmation = false };
            Array.ForEach(FilterConsts.SQLITE_FILTER, extension => dialog.Filter.AddPattern("*." + extension));

            var current = this.dataSource.DatabasePathExpanded;
            var folder = string.IsNullOrEmpty(current) ? null : IOPath.GetDirectoryName(current);
            dialog.SetCurrentFolder(!string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? folder : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            dialog.CurrentName = string.IsNullOrEmpty(current) ? "Connections.db" : IOPath.GetFileName(current);

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                this.txtDatabase.Text = dialog.Filename;
            }

            dialog.Destroy();
        }
    }
}
