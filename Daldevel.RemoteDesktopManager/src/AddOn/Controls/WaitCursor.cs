/*
 * Sets the watch cursor on every visible top-level window that has a native window and remembers
 * each one, so Dispose can restore the default cursor. That makes it suit a using block around
 * slow work.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.AddOn.Controls
{
    /// <summary>
    /// Shows the busy cursor over the program's windows until it is disposed.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly List<Gdk.Window> windows = new List<Gdk.Window>();

        public WaitCursor()
        {
            foreach (var window in Gtk.Window.ListToplevels())
            {
                if (window.Visible && window.Window != null)
                {
                    window.Window.Cursor = new Gdk.Cursor(Gdk.CursorType.Watch);
                    this.windows.Add(window.Window);
                }
            }
        }

        public void Dispose()
        {
            foreach (var window in this.windows)
            {
                window.Cursor = null;
            }

            // Clearing the list makes a second Dispose do nothing.
            this.windows.Clear();
        }
    }
}
