/*
 * Shows a given text in a TextView inside a modal dialog whose Ok handler only hides it.
 */
using System;
using Gdk;

using Gtk;
using Daldevel.IO;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows
{
    using System;
    using Client.Controls;
    using Client.Helpers;
    using Client.Interfaces;
    using Client.Views.DataSourceSettings;
    using Client.Views.Wiget;
    using Daldevel.IO;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Presenters;
    using Daldevel.RemoteDesktopManager.Presenters.Dialog;
    using Daldevel.RemoteDesktopManager.Presenters.Enums;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.RemoteDesktopManager.Presenters.Interface;
    using GLib;
    using Gtk;
    using Newtonsoft.Json.Linq;
    using Application = Gtk.Application;
    using Timeout = GLib.Timeout;

    public class SystemMessageWindow : BaseModalDialog
    {
        [Builder.Object] readonly TextView txtMessage;

        public SystemMessageWindow(string message) : this(message, BuilderHelper.CreateBuilder("Windows.SystemMessageWindow"))
        {
        }

        private SystemMessageWindow(string message, Builder builder) : base(builder.GetRawOwnedObject("SystemMessageWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The whole buffer is replaced, so the view holds exactly the message passed in.
            this.txtMessage.Buffer.Text = message;
        }

        /// <summary>
        /// This button sends no response id; it only hides the window.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            this.Hide();
        }
    }
}
