/*
 * Edits the settings of an XML file data source. The constructor loads the data source's name,
 * master key, file name and flags into the builder widgets and inserts a backup tab. Save copies
 * the widgets back, validates the name and file name, and lets the backup tab save its part.
 * OnBrowseFile picks a file through a chooser that starts in the user's home folder, and
 * OnAlwaysAskMasterKeyCheck disables the master key entry while the prompt option is on.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using IOPath = System.IO.Path;

namespace Client.Views.DataSources
{
    public class XmlConnectionView : BaseDataSourceView
    {
        // Data Source
        #region Data Source

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtMasterKey;

        [Builder.Object]
        private readonly Entry txtFilename;

        [Builder.Object]
        private readonly CheckButton ckbAlwaysAskMasterKey;

        [Builder.Object]
        private readonly CheckButton ckbAutoRefresh;

        [Builder.Object]
        private readonly CheckButton ckbReadOnly;

        [Builder.Object]
        private readonly CheckButton ckbDisableRevealPassword;

        [Builder.Object]
        private readonly CheckButton ckbAllowCustomImages;

        #endregion
        // Controls
        #region Controls
        [Builder.Object]
        private readonly Notebook notebook;

        /// <summary>
        /// Backup settings page, inserted as notebook page 1; Save switches to that page when its
        /// save fails.
        /// </summary>
        private readonly BackupDataSourceView backupView;
        #endregion

        private readonly XmlConnectionDataSource dataSource;

        public XmlConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.XmlConnectionView"))
        {
        }

        private XmlConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            // A data source of any other type ends construction here, leaving the widgets empty
            // and the backup tab absent.
            this.dataSource = dataSource as XmlConnectionDataSource;
            if (this.dataSource == null)
                return;

            backupView = new BackupDataSourceView(this.dataSource);
            notebook.InsertPage(backupView, new Label { Text = @"[Backup]", Name = "gbBackup" }, 1);

            BuilderHelper.Translate(this);

            if (isReadOnly)
                BuilderHelper.SetReadOnly(this);

            // Initialize the UI with the current data source
            txtName.Text = this.dataSource.Name;
            txtMasterKey.Text = this.dataSource.MasterKeyPassword;
            txtFilename.Text = this.dataSource.FileName;
            ckbAlwaysAskMasterKey.Active = this.dataSource.PromptForMasterKeyPassword;
            ckbAutoRefresh.Active = this.dataSource.AutoRefresh;
            ckbReadOnly.Active = this.dataSource.IsReadOnly;
            ckbDisableRevealPassword.Active = this.dataSource.DisableRevealPassword;
            // AllowCustomImage is a three-state DefaultBoolean, and only True checks the box, so
            // any other value shows unchecked.
            ckbAllowCustomImages.Active = this.dataSource.AllowCustomImage == DefaultBoolean.True;
        }

        public override Boolean Save()
        {
            // When the master key is always prompted for, the entry is cleared so no stored key is
            // written back.
            if (ckbAlwaysAskMasterKey.Active)
                txtMasterKey.Text = String.Empty;

            // All fields are copied into the data source before validation, so a failed Save still
            // leaves these values applied.
            dataSource.Name = txtName.Text;
            dataSource.MasterKeyPassword = txtMasterKey.Text;
            dataSource.FileName = txtFilename.Text;
            dataSource.PromptForMasterKeyPassword = ckbAlwaysAskMasterKey.Active;
            dataSource.AutoRefresh = ckbAutoRefresh.Active;
            dataSource.IsReadOnly = ckbReadOnly.Active;
            dataSource.DisableRevealPassword = ckbDisableRevealPassword.Active;
            dataSource.AllowCustomImage = ckbAllowCustomImages.Active ? DefaultBoolean.True : DefaultBoolean.False;

            if (String.IsNullOrWhiteSpace(dataSource.Name))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (String.IsNullOrWhiteSpace(dataSource.FileName))
            {
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            if (dataSource.PromptForMasterKeyPassword)
                dataSource.MasterKeyPassword = String.Empty;

            // The backup page saves its own settings last; on failure the notebook switches to
            // page 1, where that page was inserted.
            if (!backupView.SaveDataSource(dataSource))
            {
                notebook.Page = 1;
                return false;
            }

            return true;
        }

        private void OnBrowseFile(object sender, EventArgs args)
        {
            // Default file name, kept when the current FileName does not exist, is a directory, or
            // ends with a slash.
            var name = "Connections.xml";
            var filename = dataSource.FileName;
            // Start of the last path segment. For /home/u/data/My.xml this points at My.xml, and
            // for a path ending in / it equals the length.
            var index = filename.LastIndexOf('/') + 1;

            try
            {
                // GetAttributes throws when the path does not exist, and the catch below then
                // keeps the default name.
                var isDirectory = (System.IO.File.GetAttributes(filename) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory;
                if (!isDirectory)
                {
                    if (index < filename.Length)
                    {
                        name = filename.Substring(index);
                    }
                }
            }
            catch (Exception) //path does not exist 
            {
            }

            // Union drops extensions that appear in both filters; each remaining extension becomes
            // a *.ext pattern on the single filter.
            var extensions = FilterConsts.XML_CONNECTION_FILTER.Union(FilterConsts.RTS_FILTER).ToArray();

            var dialog = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept) {Filter = new FileFilter()};
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(extensions, ext => { dialog.Filter.AddPattern("*." + ext); });

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                var path = dialog.Filename;
                // Choosing a folder appends the remembered name, so selecting /home/u/docs with
                // the name My.xml gives /home/u/docs/My.xml.
                var isDirectory = (System.IO.File.GetAttributes(path) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory;
                if (isDirectory)
                {
                    path = IOPath.Combine(path, name);
                }
                
                txtFilename.Text = path;
            }
            // The dialog is destroyed whether it was accepted or cancelled.
            dialog.Destroy();

        }

        private void OnAlwaysAskMasterKeyCheck(object sender, EventArgs args)
        {
            // Keeps the entry in step with the check box, so the key cannot be typed while it is
            // always prompted for.
            txtMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
        }
    }
}
