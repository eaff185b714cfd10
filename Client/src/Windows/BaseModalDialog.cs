using System;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Base of the client's dialogs: each runs modal over the window that is current when it
    /// opens, and is that current window while it runs.
    /// </summary>
    public class BaseModalDialog : Dialog
    {
        protected BaseModalDialog(IntPtr raw) : base(raw)
        {
        }

        public new int Run()
        {
            this.TransientFor = UIManager.GetCurrentModalWindow();
            this.Modal = true;
            UIManager.RegisterModalWindow(this);
            try
            {
                return base.Run();
            }
            finally
            {
                UIManager.UnregisterModalWindow();
            }
        }
    }
}
