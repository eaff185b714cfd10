/*
 * Builds a context menu for one opened connection from the "Menus.OpenedSessionMenu" definition;
 * Autoconnect wires the close, focus and refresh handlers, and refresh calls whatever Action the
 * owner assigned.
 */
using System;

using Gtk;

using Client.Helpers;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Action = System.Action;

namespace Client.Menus
{
    public class OpenedSessionMenu : Menu
    {
        [Builder.Object]
        private readonly MenuItem mnuClose;
        [Builder.Object]
        private readonly MenuItem mnuFocusConnection;

        private readonly OpenedConnection openedConnection;

        public OpenedSessionMenu(OpenedConnection connection) : this(connection, BuilderHelper.CreateBuilder("Menus.OpenedSessionMenu"))
        {
        }

        private OpenedSessionMenu(OpenedConnection connection, Builder builder)
            : base(builder.GetRawOwnedObject("OpenedSessionMenu"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.openedConnection = connection;
            // With a null connection only refresh stays usable: close and focus are made
            // insensitive, so their handlers cannot be reached through those items.
            if (connection == null)
            {
                this.mnuClose.Sensitive = false;
                this.mnuFocusConnection.Sensitive = false;
            }
        }

        /// <summary>
        /// Set-only from outside; if it is left unset, OnRefresh does nothing.
        /// </summary>
        public Action Refresh { private get; set; }

        private void OnClose(object sender, EventArgs args)
        {
            this.openedConnection?.Close();
        }

        private void OnFocus(object sender, EventArgs args)
        {
            ConnectionManager.FocusConnection(ConnectionManager.FindConnection(this.openedConnection.ConnectionID));
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            this.Refresh?.Invoke();
        }
    }
}
