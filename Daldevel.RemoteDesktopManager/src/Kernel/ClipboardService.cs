using Gtk;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The desktop's clipboard (the GTK CLIPBOARD selection), as the entries copy their fields to
    /// it and the $CURRENT_CLIPBOARD$ variable reads it.
    /// </summary>
    public static class ClipboardService
    {
        private static Clipboard Clipboard => Clipboard.Get(Gdk.Selection.Clipboard);

        /// <summary>
        /// Puts the text on the clipboard; null or empty text empties it.
        /// </summary>
        public static void Copy(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Clipboard.Clear();
                return;
            }

            Clipboard.Text = text;
        }

        /// <summary>
        /// The text on the clipboard; empty when it holds none.
        /// </summary>
        public static string GetText()
        {
            return Clipboard.WaitForText() ?? string.Empty;
        }
    }
}
