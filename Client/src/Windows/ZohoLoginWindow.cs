/*
 * Asks for a password in a modal dialog built from the builder file and returns the typed text
 * through Password; this class defines no button handlers of its own.
 */
using System;
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class ZohoLoginWindow : BaseModalDialog
    {
        [Builder.Object] readonly Entry txtPassword;

        public ZohoLoginWindow() : this(BuilderHelper.CreateBuilder("Windows.ZohoLoginWindow"))
        {
        }

        private ZohoLoginWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public string Password { get { return this.txtPassword.Text; } }
    }
}
