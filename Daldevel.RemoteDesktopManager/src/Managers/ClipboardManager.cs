using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The desktop's clipboard as the program's windows and remote sessions share it: SetText
    /// puts a text on it from any thread, and the Listeners hear each text copied on the desktop
    /// (not those SetText put there).
    /// </summary>
    public static class ClipboardManager
    {
        private static readonly object SyncRoot = new object();

        private static EventHandler<string> listeners;

        private static bool watching;

        private static string lastTextSet;

        /// <summary>
        /// Raised on the UI thread with the text of the clipboard each time another program, or
        /// the user, puts a text on it.
        /// </summary>
        public static event EventHandler<string> Listeners
        {
            add
            {
                lock (SyncRoot)
                {
                    listeners += value;
                }

                ThreadManager.Invoke(Watch, true, true);
            }

            remove
            {
                lock (SyncRoot)
                {
                    listeners -= value;
                }
            }
        }

        private static Clipboard Clipboard => Clipboard.Get(Gdk.Selection.Clipboard);

        /// <summary>
        /// Puts the text on the clipboard (on the UI thread, without waiting for it); null or
        /// empty text empties it.
        /// </summary>
        public static void SetText(string text)
        {
            lock (SyncRoot)
            {
                lastTextSet = text ?? string.Empty;
            }

            ThreadManager.Invoke(() => ClipboardService.Copy(text), true, true);
        }

        private static void OnOwnerChange(object sender, OwnerChangeArgs args)
        {
            Clipboard.RequestText((clipboard, text) =>
            {
                EventHandler<string> handlers;
                lock (SyncRoot)
                {
                    if (text == null || text == lastTextSet)
                    {
                        return;
                    }

                    lastTextSet = null;
                    handlers = listeners;
                }

                handlers?.Invoke(null, text);
            });
        }

        /// <summary>
        /// Follows the clipboard's changes from the first listener on.
        /// </summary>
        private static void Watch()
        {
            if (watching)
            {
                return;
            }

            watching = true;
            Clipboard.OwnerChange += OnOwnerChange;
        }
    }
}
