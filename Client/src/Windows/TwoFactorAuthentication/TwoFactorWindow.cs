using System;
using Gtk;

namespace Client.Windows.TwoFactorAuthentication
{
    /// <summary>
    /// Base of the windows that set up a second factor; when the setup may wait, a button lets
    /// the user leave it for later (response Reject).
    /// </summary>
    public class TwoFactorWindow : BaseModalDialog
    {
        protected TwoFactorWindow(bool canConfigureLater, IntPtr raw) : base(raw)
        {
            if (canConfigureLater)
            {
                this.AddButton("Later", ResponseType.Reject);
            }
        }
    }
}
