/*
 * The constructor fills the fields from a DataPrivateKey, or from a new one when none is given,
 * and calls OnKeyTypeChanged to show the fields for the loaded type. OnBrowseFile fills the file
 * name box from a file dialog. Save copies every field back into that same object, whatever the
 * type, and passes it to connection.Terminal.SetPrivateKey.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Private key tab of the SSH shell settings: a key file, or the key itself, with its
    /// passphrase. It edits a copy of the entry's key settings and hands them to the entry's
    /// terminal section on Save.
    /// </summary>
    public class PrivateKeySettingsView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// The model column that holds the enum value, as read by CurrentKeyType.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        [Builder.Object]
        readonly ComboBox cbKeyType;
        [Builder.Object]
        readonly Label lblFileName;
        [Builder.Object]
        readonly Entry txtFileName;
        [Builder.Object]
        readonly Button butBrowseFile;
        [Builder.Object]
        readonly Label lblKeyData;
        [Builder.Object]
        readonly ScrolledWindow swKeyData;
        [Builder.Object]
        readonly TextView txtKeyData;
        [Builder.Object]
        readonly Entry txtPassPhrase;
        [Builder.Object]
        readonly CheckButton chkPromptForPassPhrase;

        /// <summary>
        /// The object edited in place by Save; with no key given it is a fresh DataPrivateKey.
        /// </summary>
        readonly DataPrivateKey privateKey;

        public PrivateKeySettingsView(DataPrivateKey privateKey) : this(privateKey, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.PrivateKeySettingsView"))
        {
        }

        PrivateKeySettingsView(DataPrivateKey privateKey, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.privateKey = privateKey ?? new DataPrivateKey();

            // The tab offers the two kinds of key the entry itself holds: a file, or the key text.
            var kinds = EnumHelper.GetValues<PrivateKeyType>();
            this.cbKeyType.PopulateLocalized<PrivateKeyType>(value => value == this.privateKey.PrivateKeyType, Array.FindAll(kinds, k => k != PrivateKeyType.File && k != PrivateKeyType.PrivateKey));
            this.txtFileName.Text = this.privateKey.PrivateKeyFileName ?? string.Empty;
            this.txtKeyData.Buffer.Text = this.privateKey.PrivateKeyData ?? string.Empty;
            this.txtPassPhrase.Text = this.privateKey.PrivateKeyPassPhrase ?? string.Empty;
            this.chkPromptForPassPhrase.Active = this.privateKey.PrivateKeyPromptForPassPhrase;
            // The handler is called once to show the fields for the type just loaded.
            this.OnKeyTypeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no active row this gives File, so the file fields are shown.
        /// </summary>
        private PrivateKeyType CurrentKeyType => this.cbKeyType.GetActiveIter(out var iter) ? (PrivateKeyType)this.cbKeyType.Model.GetValue(iter, COMBOBOX_INDEX_VALUE) : PrivateKeyType.File;

        public override bool Save(Connection connection)
        {
            // All fields are stored whatever the type, so the values for the other type survive a
            // change of type.
            this.privateKey.PrivateKeyType = this.CurrentKeyType;
            this.privateKey.PrivateKeyFileName = this.txtFileName.Text;
            this.privateKey.PrivateKeyData = this.txtKeyData.Buffer.Text;
            this.privateKey.PrivateKeyPassPhrase = this.txtPassPhrase.Text;
            this.privateKey.PrivateKeyPromptForPassPhrase = this.chkPromptForPassPhrase.Active;
            // connection.Terminal is dereferenced here, so the entry must have a terminal section
            // when Save is called.
            connection.Terminal.SetPrivateKey(this.privateKey);
            return true;
        }

        void OnBrowseFile(object sender, EventArgs args)
        {
            // The dialog is parented to the current modal window.
            var fileChooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);
            try
            {
                // The dialog starts in the .ssh folder of the user's profile.
                fileChooser.SetCurrentFolder(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh"));
                if (fileChooser.Run() == (int)ResponseType.Accept)
                {
                    // The path is copied only when the user accepts; cancelling leaves the box
                    // unchanged.
                    this.txtFileName.Text = fileChooser.Filename;
                }
            }
            finally
            {
                // The dialog is destroyed on every path.
                fileChooser.Destroy();
            }
        }

        /// <summary>
        /// A key file shows its path; a key kept in the entry shows its text.
        /// </summary>
        void OnKeyTypeChanged(object sender, EventArgs args)
        {
            var isFile = this.CurrentKeyType == PrivateKeyType.File;
            // File fields and key text fields are shown in opposite states, so only one set is
            // visible at a time.
            this.lblFileName.Visible = this.txtFileName.Visible = this.butBrowseFile.Visible = isFile;
            this.lblKeyData.Visible = this.swKeyData.Visible = !isFile;
            // The text view is hidden along with its scrolled window.
            this.txtKeyData.Visible = !isFile;
        }
    }
}
