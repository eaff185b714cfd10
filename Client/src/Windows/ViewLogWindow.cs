/*
 * Shows a log text together with the path of its file, with buttons to clear, copy, open and
 * close. Clearing deletes the file when it exists and empties the view. Copy puts the text given
 * at construction on the clipboard, so after a clear it still copies the earlier text.
 */
using System;
using System.IO;
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows
{
    public class ViewLogWindow : BaseModalDialog
    {
        [Builder.Object] readonly Button btnClearLog;
        [Builder.Object] readonly Button btnClose;
        [Builder.Object] readonly Button btnCopy;
        [Builder.Object] readonly Button btnOpen;
        [Builder.Object] readonly TextView txtvLog;

        readonly string fileName;
        readonly string text;

        public ViewLogWindow(string text, string fileName, bool scrollToEnd, bool canClear) : this(text, fileName, scrollToEnd, canClear, BuilderHelper.CreateBuilder("Windows.ViewLogWindow"))
        {
        }

        private ViewLogWindow(string text, string fileName, bool scrollToEnd, bool canClear, Builder builder) : base(builder.GetRawOwnedObject("ViewLogWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.fileName = fileName;
            this.text = text;

            // canClear only greys out the button; OnClearLog itself does not check it.
            this.btnClearLog.Sensitive = canClear;

            this.txtvLog.Buffer.Text = text;
            if (scrollToEnd)
            {
                this.txtvLog.Buffer.PlaceCursor(this.txtvLog.Buffer.EndIter);
            }
        }

        private void OnClearLog(object sender, EventArgs args)
        {
            // A missing file leaves the view untouched, so the shown text stays.
            if (!File.Exists(fileName))
            {
                return;
            }

            File.Delete(fileName);

            this.txtvLog.Buffer.Text = string.Empty;
        }

        private void OnClose(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Close);
            this.Hide();
        }

        private void OnCopy(object sender, EventArgs args)
        {
            ClipboardManager.SetText(this.text);
        }

        private void OnOpen(object sender, EventArgs args)
        {
            // The path is wrapped in double quotes and any inner quote is escaped with a
            // backslash, so my "log".txt is passed as "my \"log\".txt" with the outer quotes
            // included. A null fileName becomes a pair of empty quotes.
            TrackingManager.OpenUrl("\"" + (fileName ?? string.Empty).Replace("\"", "\\\"") + "\"");
        }
    }
}
