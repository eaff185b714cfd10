/*
 * Edits the backup folder, file name and master key of a data source. The constructor fills the
 * fields and shows empty text when the data source or a value is null. SaveDataSource checks the
 * folder before writing anything, and the browse handler lets the user pick a folder into the text
 * box.
 */
using System;
using System.IO;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The backup page of a data source's settings: the folder, file name and master key of its
    /// backup.
    /// </summary>
    public class BackupDataSourceView : Box
    {
        [Builder.Object]
        private readonly Entry txtBackupDirectory;

        [Builder.Object]
        private readonly Entry txtBackupFilename;

        [Builder.Object]
        private readonly Entry txtBackupMasterKey;

        public BackupDataSourceView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSources.BackupDataSourceView"))
        {
        }

        private BackupDataSourceView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtBackupDirectory.Text = dataSource?.BackupDirectory ?? string.Empty;
            this.txtBackupFilename.Text = dataSource?.BackupFileName ?? string.Empty;
            this.txtBackupMasterKey.Text = dataSource?.BackupMasterkey ?? string.Empty;
        }

        /// <summary>
        /// Copies the backup settings onto the data source; false, after telling the user, when
        /// the folder named does not exist. A backup counts as set up once it has a folder.
        /// </summary>
        public bool SaveDataSource(BaseConnectionDataSource dataSource)
        {
            var directory = this.txtBackupDirectory.Text.Trim();
            // Environment variables are expanded only for this check, so "%USERPROFILE%\Backups"
            // is accepted when it exists, yet stored as typed. An empty folder skips the check
            // entirely.
            if (directory.Length > 0 && !Directory.Exists(Environment.ExpandEnvironmentVariables(directory)))
            {
                UIService.ShowValidationMessage(string.Format(MsgResources.TheBackupFolderXDoesNotExist, directory));
                return false;
            }

            dataSource.BackupDirectory = directory;
            dataSource.BackupFileName = this.txtBackupFilename.Text.Trim();
            // Unlike the folder and the file name, the master key is stored untrimmed.
            dataSource.BackupMasterkey = this.txtBackupMasterKey.Text;
            // An empty folder therefore stores BackupConfirmed as false while still saving the
            // file name and the key.
            dataSource.BackupConfirmed = directory.Length > 0;
            return true;
        }

        private void OnBrowseDirectory(object sender, EventArgs args)
        {
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.SelectFolder, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);
            var current = Environment.ExpandEnvironmentVariables(this.txtBackupDirectory.Text);
            // The dialog opens at the folder now typed when that folder exists, otherwise at the
            // user's profile folder.
            dialog.SetCurrentFolder(Directory.Exists(current) ? current : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            if (dialog.Run() == (int)ResponseType.Accept)
            {
                // An accepted choice replaces the text with the dialog's absolute path, dropping
                // any variables typed before.
                this.txtBackupDirectory.Text = dialog.Filename;
            }

            dialog.Destroy();
        }
    }
}
