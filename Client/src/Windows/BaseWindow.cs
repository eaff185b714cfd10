using System;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Base of the client's top-level windows, each built from a GtkBuilder layout.
    /// </summary>
    public class BaseWindow : Window
    {
        protected BaseWindow(IntPtr raw) : base(raw)
        {
        }
    }
}
