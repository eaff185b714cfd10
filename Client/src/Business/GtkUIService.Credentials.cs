using System;
using System.Linq;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Business
{
    /// <summary>
    /// The dialogs of the credential resolvers and VPN openers: passwords, item pickers, waits
    /// and short notices.
    /// </summary>
    public partial class GtkUIService : IUserNotificationService
    {
        /// <summary>
        /// A password dialog under the title; with an image, that of a vault (VaultLoginView).
        /// Null when cancelled.
        /// </summary>
        public string ShowLoginPassword(string title, Daldevel.Drawing.Image image)
        {
            if (image != null)
            {
                var vault = new Client.Views.Login.VaultLoginView(title, image);
                try
                {
                    return (ResponseType)vault.Run() == ResponseType.Ok ? vault.Password : null;
                }
                finally
                {
                    vault.Destroy();
                }
            }

            return AskPassword(title);
        }

        /// <summary>
        /// The 1Password account of the user (user name, password, secret key), kept in the user's
        /// settings of the data source; true once saved.
        /// </summary>
        public bool ShowOnePasswordMyAccountSettings()
        {
            var settings = DataSourceService.UserSettings;
            using (var dialog = new Dialog(BusinessResources.CredentialResolverConnectionType_OnePassword, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOK, ResponseType.Ok))
            {
                var grid = new Grid { RowSpacing = 6, ColumnSpacing = 6, BorderWidth = 6 };
                var userName = new Gtk.Entry { Text = settings.OnePasswordUsername ?? string.Empty, Hexpand = true, ActivatesDefault = true };
                var password = new Gtk.Entry { Text = settings.OnePasswordPassword ?? string.Empty, Visibility = false, ActivatesDefault = true };
                var secretKey = new Gtk.Entry { Text = settings.OnePasswordSecretKey ?? string.Empty, Visibility = false, ActivatesDefault = true };
                grid.Attach(new Gtk.Label(UIResources.lblUserName) { Xalign = 0 }, 0, 0, 1, 1);
                grid.Attach(userName, 1, 0, 1, 1);
                grid.Attach(new Gtk.Label(UIResources.lblPassword) { Xalign = 0 }, 0, 1, 1, 1);
                grid.Attach(password, 1, 1, 1, 1);
                grid.Attach(new Gtk.Label(UIResources.lblSecretKey) { Xalign = 0 }, 0, 2, 1, 1);
                grid.Attach(secretKey, 1, 2, 1, 1);
                dialog.ContentArea.PackStart(grid, true, true, 0);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();

                var ok = (ResponseType)dialog.Run() == ResponseType.Ok;
                if (ok)
                {
                    settings.OnePasswordUsername = userName.Text;
                    settings.OnePasswordPassword = password.Text;
                    settings.OnePasswordSecretKey = secretKey.Text;
                    DataSourceService.SaveUserSettings();
                }

                dialog.Destroy();
                return ok;
            }
        }

        /// <summary>
        /// The LastPass picker over the credential's vault; the ID of the site picked.
        /// </summary>
        public SelectLastPassEntryResult ShowSelectLastPassEntry(CredentialsConnection credentialConnection)
        {
            var window = new SelectLastPassEntryWindow(credentialConnection);
            try
            {
                var ok = (ResponseType)window.Run() == ResponseType.Ok && window.SelectedAccount != null;
                return new SelectLastPassEntryResult(!ok, ok ? window.SelectedAccount.Id : null);
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The picker of the hub vault's web and credential entries.
        /// </summary>
        public SelectDaldevelHubEntryResult ShowSelectDaldevelHubEntry(Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance, Daldevel.Hub.Interoperability.Entities.HubVault vault)
        {
            var window = new SelectDaldevelHubEntryWindow(instance, vault);
            try
            {
                var ok = (ResponseType)window.Run() == ResponseType.Ok && window.SelectedEntry != null;
                return new SelectDaldevelHubEntryResult(!ok, ok ? window.SelectedEntry : null);
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// A list of the texts; the index of the one picked, or -1.
        /// </summary>
        public int ShowSelectListItem(string title, string[] items)
        {
            using (var dialog = new Dialog(title, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOK, ResponseType.Ok))
            {
                var store = new ListStore(typeof(string), typeof(int));
                for (var i = 0; i < items.Length; i++)
                {
                    store.AppendValues(items[i] ?? string.Empty, i);
                }

                var list = new Gtk.TreeView(store) { HeadersVisible = false };
                list.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
                list.RowActivated += (sender, args) => dialog.Respond(ResponseType.Ok);
                var scroll = new ScrolledWindow { HeightRequest = 300, WidthRequest = 400 };
                scroll.Add(list);
                dialog.ContentArea.PackStart(scroll, true, true, 0);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();

                var selected = -1;
                if ((ResponseType)dialog.Run() == ResponseType.Ok && list.Selection.GetSelected(out var iter))
                {
                    selected = (int)store.GetValue(iter, 1);
                }

                dialog.Destroy();
                return selected;
            }
        }

        /// <summary>
        /// The picker of the 1Password account's items, by vault.
        /// </summary>
        public SelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.Vault[] vaults)
        {
            var window = new SelectOnePasswordWebEntryWindow(vaults);
            try
            {
                var ok = (ResponseType)window.Run() == ResponseType.Ok && window.SelectedAccount != null;
                return new SelectOnePasswordWebEntryResult(!ok, ok ? window.SelectedAccount : null);
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// A small window at the bottom right of the screen that closes by itself after a few
        /// seconds.
        /// </summary>
        public void ShowStatusToolTip(string title, string text, Daldevel.Drawing.Image image)
        {
            ThreadManager.Invoke(() =>
            {
                var window = new Gtk.Window(Gtk.WindowType.Popup) { TypeHint = Gdk.WindowTypeHint.Notification, AcceptFocus = false };
                var box = new Box(Orientation.Horizontal, 8) { BorderWidth = 10 };
                var pixbuf = image?.ToPixbuf();
                if (pixbuf != null)
                {
                    box.PackStart(new Gtk.Image(pixbuf), false, false, 0);
                }

                var texts = new Box(Orientation.Vertical, 2);
                texts.PackStart(new Gtk.Label { Markup = "<b>" + GLib.Markup.EscapeText(title ?? string.Empty) + "</b>", Xalign = 0 }, false, false, 0);
                texts.PackStart(new Gtk.Label(text ?? string.Empty) { Xalign = 0 }, false, false, 0);
                box.PackStart(texts, true, true, 0);
                window.Add(box);
                window.ShowAll();

                var screen = window.Screen;
                window.GetSize(out var width, out var height);
                window.Move(Math.Max(0, screen.Width - width - 16), Math.Max(0, screen.Height - height - 48));
                GLib.Timeout.Add(3500, () =>
                {
                    window.Destroy();
                    return false;
                });
            }, true, true);
        }

        void IUserNotificationService.ShowStatusToolTip(string title, string text, Core.Graphics.IImage image)
        {
            this.ShowStatusToolTip(title, text, image as Daldevel.Drawing.Image);
        }

        /// <summary>
        /// Runs the action on a worker thread while the busy window shows and the main loop keeps
        /// the windows drawn and serves the worker (other threads' work for the UI thread waits);
        /// an error of the action is raised here. Off the main thread the action just runs.
        /// </summary>
        public void ShowWaitProgress(string text, System.Action action)
        {
            if (!ThreadManager.IsUIThread)
            {
                action();
                return;
            }

            Exception error = null;
            this.ShowWaitProgress(text, 300);
            var worker = ThreadManager.StartWait(() =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            });

            // The timer wakes the main loop while nothing else happens, so the end of the worker
            // is seen.
            var wake = GLib.Timeout.Add(50, () => true);
            try
            {
                while (worker.IsAlive)
                {
                    Gtk.Application.RunIteration(true);
                }
            }
            finally
            {
                ThreadManager.EndWait();
                GLib.Source.Remove(wake);
                this.HideWaitProgress();
            }

            if (error != null)
            {
                throw error;
            }
        }
    }
}
