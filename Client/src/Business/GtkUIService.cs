/*
 * Implements the core's dialog service: each method opens a window parented to UIManager's current
 * modal window, runs it modally, maps the GTK ResponseType onto the core's own result, and
 * destroys the window before returning. Custom windows are destroyed in finally blocks, and plain
 * message boxes go through the private Show helper, which hands back the raw response. The only
 * shared state is the wait-progress pair. ShowWaitProgress arms a GLib timer that later creates a
 * busy window, and HideWaitProgress cancels the timer or destroys the window, whichever exists at
 * the time. Some windows report success as Ok and others as Accept, and each method checks the one
 * its window uses.
 */
using System;
using System.Windows.Forms;
using Client.Views.Login;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;

namespace Client.Business
{
    /// <summary>
    /// The core's dialogs as GTK dialogs over the current window.
    /// </summary>
    public partial class GtkUIService : IUIService
    {
        /// <summary>
        /// The busy window, non-null only while it is on screen; the pulse timer keeps running
        /// while this is set.
        /// </summary>
        private Gtk.Window waitWindow;

        /// <summary>
        /// The GLib source id of the pending wait timer; 0 means no timer is pending, because GLib
        /// never hands out id 0.
        /// </summary>
        private uint waitTimer;

        /// <summary>
        /// Whether the Control key is held down, as the keyboard's modifiers say.
        /// </summary>
        public bool ControlPressed
        {
            get
            {
                // Reads the modifier state of the default display's keymap, so the answer reflects
                // the keyboard right now rather than the last event.
                var keymap = Gdk.Keymap.GetForDisplay(Gdk.Display.Default);
                // When there is no default display the keymap is null and the property reports
                // false.
                return keymap != null && (keymap.ModifierState & (uint)Gdk.ModifierType.ControlMask) != 0;
            }
        }

        public void HideWaitProgress()
        {
            // Removing the pending timer keeps a busy window from appearing after the wait has
            // already ended.
            if (this.waitTimer != 0)
            {
                GLib.Source.Remove(this.waitTimer);
                this.waitTimer = 0;
            }

            // Safe to call when nothing is shown, so callers may hide unconditionally;
            // ShowWaitProgress does so before arming a new timer.
            this.waitWindow?.Destroy();
            this.waitWindow = null;
        }

        public void ShowAccessDenied(SecurityResult result)
        {
            // A null result or an empty message falls back to the generic access-denied text.
            this.ShowErrorMessage(string.IsNullOrEmpty(result?.Message) ? MsgResources.AccessDenied : result.Message);
        }

        public bool ShowConfirmationMessage(string message, bool defaultYes, MessageBoxIcon icon)
        {
            // Exclamation and Warning get the warning style; every other icon, including Error,
            // shows as a question.
            var type = icon == MessageBoxIcon.Exclamation || icon == MessageBoxIcon.Warning ? MessageType.Warning : MessageType.Question;
            // The message goes in as the argument of a "{0}" format with markup off, so braces,
            // percent signs or angle brackets in it are shown literally.
            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, type, ButtonsType.YesNo, false, "{0}", message))
            {
                dialog.Title = ApplicationManager.ApplicationName;
                dialog.DefaultResponse = defaultYes ? ResponseType.Yes : ResponseType.No;
                var response = (ResponseType)dialog.Run();
                dialog.Destroy();
                // Only Yes returns true; No and closing the dialog both return false.
                return response == ResponseType.Yes;
            }
        }

        public void ShowErrorMessage(string message)
        {
            Show(MessageType.Error, ButtonsType.Ok, message);
        }

        public void ShowMessage(string message)
        {
            Show(MessageType.Info, ButtonsType.Ok, message);
        }

        public string ShowPassPortalTwoFactorLogin(string method)
        {
            using (var dialog = new Dialog(UIResources.lblTwoFactorAuthentication, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, "_Cancel", ResponseType.Cancel, "_OK", ResponseType.Ok))
            {
                var code = new Gtk.Entry { ActivatesDefault = true };
                dialog.ContentArea.Spacing = 6;
                dialog.ContentArea.PackStart(new Gtk.Label(string.Format(UIResources.lblTwoFactorCodeX, method)) { Xalign = 0 }, false, false, 0);
                dialog.ContentArea.PackStart(code, false, false, 0);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();

                // The code is read before Destroy. Cancel returns null, while OK with an empty
                // field returns an empty string, so callers can tell the two apart.
                var result = (ResponseType)dialog.Run() == ResponseType.Ok ? code.Text : null;
                dialog.Destroy();
                return result;
            }
        }

        /// <summary>
        /// The entry picker (SelectEntryWindow) over the credentials offered, by folder; the one
        /// picked, or null.
        /// </summary>
        public Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            var window = new Client.Windows.Select.SelectEntryWindow();
            try
            {
                // A null array is shown as an empty list rather than passed on.
                window.LoadConnectionList(connections ?? new Connection[0]);
                return (ResponseType)window.Run() == ResponseType.Ok ? window.SelectedConnection : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The server login window (RDMSLoginView): the user name (locked unless it may change)
        /// and the password; with credentialsOfflineWarning, as the offline prompt.
        /// </summary>
        public IMySQLLoginResult ShowMySQLLogin(string userName, bool userNameChangeEnabled, string defaultDatabase, bool credentialsOfflineWarning)
        {
            // With no user name supplied, the name field stays editable even when
            // userNameChangeEnabled is false, because there would be nothing to log in as.
            var view = new RDMSLoginView { Username = userName, CanChangeUser = userNameChangeEnabled || string.IsNullOrEmpty(userName), IsOfflinePrompt = credentialsOfflineWarning };
            view.SetControlStates();
            try
            {
                // On OK the user name is trimmed and the password converted to a SecureString; on
                // any other response the result is cancelled with null values.
                return (ResponseType)view.Run() == ResponseType.Ok ? new MySQLLoginResult(false, view.Username.Trim(), view.Password.ToSecureString()) : new MySQLLoginResult(true, null, null);
            }
            finally
            {
                view.Destroy();
            }
        }

        /// <summary>
        /// The SQL Server login window (SQLServerLoginView); closing it counts as Cancel.
        /// </summary>
        public ISQLServerLoginResult ShowSQLServerLogin(string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt, bool isUnlockMode, bool rememberCredentialsVisible)
        {
            var view = new SQLServerLoginView(userName, userNameEditable, database, domain, integratedSecurity, isOfflinePrompt, isUnlockMode, rememberCredentialsVisible);
            try
            {
                // Only the password depends on OK. User name, database, domain and the remember
                // flag are read from the view even when it was cancelled.
                var ok = (ResponseType)view.Run() == ResponseType.Ok;
                return new SQLServerLoginResult
                {
                    Cancel = !ok,
                    UserName = view.UserName,
                    Password = ok ? view.Password : null,
                    Database = view.database,
                    Domain = view.Domain,
                    RememberCredentials = view.RememberCredentials,
                };
            }
            finally
            {
                view.Destroy();
            }
        }

        /// <summary>
        /// The SQLite file's password window: the new password twice, checked against the
        /// characters the file allows, or no password; the user cancels, or gets the password
        /// (empty for none).
        /// </summary>
        public Daldevel.RemoteDesktopManager.Business.Setup.ISQLiteLoginResult ShowSQLiteChangePassword(bool isNew)
        {
            var dialog = new ManagePasswordWindow { Title = isNew ? UIResources.lblNewDatabasePassword : UIResources.lblChangeDatabasePassword };
            try
            {
                // The window's own response decides; a cancelled result carries a null password.
                return (ResponseType)dialog.Run() == ResponseType.Ok ? new SQLiteLoginResult(false, dialog.Password) : new SQLiteLoginResult(true, null);
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// A list of the displays ("1: 1920 x 1080, primary"), the primary one selected first.
        /// </summary>
        public int ShowSelectScreenDisplay(Core.DataTable displays)
        {
            using (var dialog = new Dialog(UIResources.lblSelectDisplay, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, "_Cancel", ResponseType.Cancel, "_OK", ResponseType.Ok))
            {
                var store = new ListStore(typeof(string), typeof(int));
                var primary = 0;
                for (var i = 0; i < displays.Rows.Count; i++)
                {
                    var row = displays.Rows[i];
                    // IsPrimary is matched as the string "True" in any case. A non-string cell
                    // counts as not primary. If several rows are primary the last one wins, and
                    // with none, row 0 is preselected.
                    var isPrimary = string.Equals(row["IsPrimary"] as string, bool.TrueString, StringComparison.OrdinalIgnoreCase);
                    if (isPrimary)
                    {
                        primary = i;
                    }

                    // The label reads DisplayNo, Width and Height from the row; for example
                    // DisplayNo 1 at 1920 by 1080 with IsPrimary "true" is listed with the primary
                    // suffix.
                    var text = string.Format(UIResources.lblDisplayXWidthYHeightZ, row["DisplayNo"], row["Width"], row["Height"]);
                    // Column 1 keeps the row's index, not its DisplayNo, so the returned value
                    // indexes displays.Rows.
                    store.AppendValues(isPrimary ? text + ", " + UIResources.lblPrimary : text, i);
                }

                var list = new Gtk.TreeView(store) { HeadersVisible = false };
                list.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
                // Double-clicking or pressing Enter on a row confirms the dialog as if OK were
                // pressed.
                list.RowActivated += (sender, args) => dialog.Respond(ResponseType.Ok);
                // With an empty table there is no row to preselect, so nothing is selected and OK
                // will return -1.
                if (store.IterNthChild(out var first, primary))
                {
                    list.Selection.SelectIter(first);
                }

                dialog.ContentArea.PackStart(list, true, true, 0);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();

                var selected = -1;
                // -1 is returned on cancel, on close, or when OK is pressed with no row selected.
                // With the primary at row 1 and OK pressed unchanged, the result is 1.
                if ((ResponseType)dialog.Run() == ResponseType.Ok && list.Selection.GetSelected(out var iter))
                {
                    selected = (int)store.GetValue(iter, 1);
                }

                dialog.Destroy();
                return selected;
            }
        }

        public Daldevel.RemoteDesktopManager.Business.Setup.ISQLiteLoginResult ShowSQLiteLogin()
        {
            var password = AskPassword(UIResources.lblDatabasePassword);
            // The password prompt returns null only when cancelled, so an empty password is still
            // a successful login.
            return password == null ? new SQLiteLoginResult(true, null) : new SQLiteLoginResult(false, password);
        }

        public void ShowUpdateAvailable(Version version, string versionHistoryUrl)
        {
            var window = new UpdateAvailableWindow(version, versionHistoryUrl);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public DialogResult ShowYesNoQuestionMessage(string message)
        {
            // Any response other than Yes, including closing the dialog, is reported as No.
            return Show(MessageType.Question, ButtonsType.YesNo, message) == ResponseType.Yes ? DialogResult.Yes : DialogResult.No;
        }

        public void ShowValidationMessage(string message)
        {
            Show(MessageType.Warning, ButtonsType.Ok, message);
        }

        /// <summary>
        /// Shows a small busy window with the text once delay milliseconds have passed on the
        /// main loop without HideWaitProgress, and no message waits for an answer (it would be
        /// under the busy window).
        /// </summary>
        public void ShowWaitProgress(string text, int delay)
        {
            // Any earlier timer or busy window is cleared first, so only one busy window can ever
            // exist.
            this.HideWaitProgress();
            // A negative delay is clamped to 0, so the window appears on the next idle turn of the
            // main loop.
            this.waitTimer = GLib.Timeout.Add((uint)Math.Max(0, delay), () =>
            {
                // Returning true keeps the timer, so the check repeats after another delay until
                // the grabbing window closes.
                if (Gtk.Grab.Current is Gtk.Window message && message != UIManager.GetCurrentModalWindow())
                {
                    return true;
                }

                // The timer id is cleared because returning false below removes this source, and
                // HideWaitProgress must not remove an id that no longer exists.
                this.waitTimer = 0;
                var bar = new Gtk.ProgressBar { PulseStep = 0.1 };
                var box = new Gtk.Box(Gtk.Orientation.Vertical, 6) { BorderWidth = 12 };
                box.PackStart(new Gtk.Label(text), false, false, 0);
                box.PackStart(bar, false, false, 0);
                this.waitWindow = new Gtk.Window(Gtk.WindowType.Toplevel) { Decorated = false, Modal = true, TransientFor = UIManager.GetCurrentModalWindow(), WindowPosition = WindowPosition.CenterOnParent };
                this.waitWindow.Add(box);
                this.waitWindow.ShowAll();
                // The bar pulses every 100 ms. The timer ends itself the first time it finds
                // waitWindow null, that is after HideWaitProgress.
                GLib.Timeout.Add(100, () =>
                {
                    bar.Pulse();
                    return this.waitWindow != null;
                });
                // Returning false makes the delay timer one-shot once the window exists.
                return false;
            });
        }

        public DialogResult ShowYesNoCancelMessage(string message, string yesText, string noText)
        {
            // Uses no image, the dialog's default cancel text (null) and no informative text.
            return this.ShowYesNoCancelMessage(null, message, yesText, noText, null, string.Empty);
        }

        /// <summary>
        /// The three-way question dialog; closing it counts as Cancel.
        /// </summary>
        public DialogResult ShowYesNoCancelMessage(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText, string informativeText)
        {
            var dialog = new YesNoCancelMessageDialog(image, message, yesText, noText, cancelText, informativeText) { Title = ApplicationManager.ApplicationName };
            try
            {
                var response = (ResponseType)dialog.Run();
                // Yes and No map directly; every other response, including closing the window,
                // becomes Cancel.
                return response == ResponseType.Yes ? DialogResult.Yes : response == ResponseType.No ? DialogResult.No : DialogResult.Cancel;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public bool ShowBeforeConnectionPromptMessage(ConnectionEvents connectionEvents)
        {
            var dialog = new BeforeConnectionPromptMessageWindow(connectionEvents);
            try
            {
                return (ResponseType)dialog.Run() == ResponseType.Ok;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public string ShowPrivateKeyPassphrase()
        {
            var dialog = new PrivateKeyPassphraseWindow();
            try
            {
                return (ResponseType)dialog.Run() == ResponseType.Ok ? dialog.Passphrase : null;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public string ShowAskMasterKey()
        {
            var dialog = new AskMasterKeyWindow();
            try
            {
                return (ResponseType)dialog.Run() == ResponseType.Ok ? dialog.MasterKey : null;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public bool ShowAzureKeyVaultMyAccountSettings()
        {
            var dialog = new AzureKeyVaultMyAccountSettingsWindow();
            try
            {
                return (ResponseType)dialog.Run() == ResponseType.Ok;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public int GeneratePort(int[] excludedPorts)
        {
            var dialog = new PortGeneratorWindow(excludedPorts);
            try
            {
                // Only Accept returns the chosen port; any other response returns -1, which
                // callers must treat as no port.
                return (ResponseType)dialog.Run() == ResponseType.Accept ? dialog.SelectedPort : -1;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public EmailInfo ShowViewLogsFile(EmailInfo emailInfo, string body)
        {
            // A null EmailInfo is replaced by an empty one so the window always has an object to
            // edit.
            var dialog = new ViewLogsFileWindow(emailInfo ?? new EmailInfo(), body, null);
            try
            {
                // The edited EmailInfo comes back only on Accept; otherwise the result is null.
                return (ResponseType)dialog.Run() == ResponseType.Accept ? dialog.EmailInfo : null;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public void ShowSystemMessage(string message)
        {
            var dialog = new SystemMessageWindow(message);
            try
            {
                dialog.Run();
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// The password prompt (LoginPasswordView) under the title; null when cancelled.
        /// </summary>
        private static string AskPassword(string title)
        {
            var prompt = new Client.Views.Login.LoginPasswordView(title, null);
            try
            {
                // Cancel returns null, so an empty password typed and confirmed is still returned
                // as an empty string.
                return (ResponseType)prompt.Run() == ResponseType.Ok ? prompt.Password : null;
            }
            finally
            {
                prompt.Destroy();
            }
        }

        /// <summary>
        /// Returns the raw ResponseType so each caller maps it to its own result, as
        /// ShowYesNoQuestionMessage does with Yes.
        /// </summary>
        private static ResponseType Show(MessageType type, ButtonsType buttons, string message)
        {
            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, type, buttons, false, "{0}", message))
            {
                dialog.Title = ApplicationManager.ApplicationName;
                var response = (ResponseType)dialog.Run();
                // Destroy is called before returning, because Dispose alone does not remove a GTK
                // widget.
                dialog.Destroy();
                return response;
            }
        }
    }
}
