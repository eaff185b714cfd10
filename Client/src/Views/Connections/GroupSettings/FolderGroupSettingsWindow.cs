/*
 * Edits the domain, user name and password held on a folder group's connection. LoadSettings
 * copies the three values into the entries and keeps a snapshot of them in loaded, which Save
 * compares against. The page also offers a password generator and a toggle that shows or masks the
 * password.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Application.KeePass;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.CredentialsEntry;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupFolderConnectionTypeDescriptor))]
    public class FolderGroupSettingsWindow : Grid, ISettingPage
    {
        [Builder.Object] private readonly Gtk.Entry txtDomain;
        [Builder.Object] private readonly Gtk.Entry txtUsername;
        [Builder.Object] private readonly Gtk.Entry txtPassword;
        [Builder.Object] private readonly Gtk.Image imgShowPassword;
        [Builder.Object] private readonly Gtk.Image imgBtnPasswordGen;

        private Connection conn;
        /// <summary>
        /// Snapshot of the entries' text as loaded, in the order domain, user name, password; Save
        /// relies on these indexes.
        /// </summary>
        private string[] loaded;

        public FolderGroupSettingsWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.FolderGroupSettingsWindow"))
        {
        }

        /// <summary>
        /// Autoconnect fills the widget fields, so the icons and LoadSettings must come after it.
        /// </summary>
        private FolderGroupSettingsWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            conn = connection;
            imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
            imgBtnPasswordGen.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            LoadSettings(connection);
        }

        public bool Save()
        {
            // Only the fields changed on this page are written, so what the General page's embedded
            // credentials editor wrote meanwhile is kept. A changed password is saved exactly as
            // typed, and an emptied entry clears the stored value.
            if (txtDomain.Text != loaded[0]) conn.HostDomain = txtDomain.Text;
            if (txtUsername.Text != loaded[1]) conn.HostUserName = txtUsername.Text;
            if (txtPassword.Text != loaded[2]) conn.HostPassword = txtPassword.Text;
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            txtUsername.Text = connection.HostUserName;
            txtPassword.Text = connection.HostPassword;
            txtDomain.Text = connection.HostDomain;
            // The snapshot is taken from the entries, not from the connection, so the comparison
            // in Save works on what the entries actually held after loading.
            loaded = new[] { txtDomain.Text, txtUsername.Text, txtPassword.Text };
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var pass = UIManager.ShowPasswordGenerator(true, null);
            // A null or empty result, for example from a cancelled generator, keeps the password
            // already typed.
            txtPassword.Text = !string.IsNullOrEmpty(pass) ? pass : txtPassword.Text;
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Visibility true means the password is shown. Masking it shows the view icon, and
            // showing it shows the lock icon.
            if (txtPassword.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtPassword.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtPassword.Visibility = true;
            }
        }
    }
}
