/*
 * Lists the currently opened sessions and keeps a map from each list row to its opened connection.
 * Activating a row focuses that connection, and a right click opens a session menu.
 * RefreshOpenedSessions rebuilds the rows and the map from OpenedConnectionManager each time it
 * runs. It runs on the GLib timer while AutoRefresh is on, from the menu's Refresh callback, and
 * once more after the menu hides.
 */
using System.Collections.Generic;
using Client.Helpers;
using Client.Menus;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Navigation
{
    /// <summary>
    /// The opened sessions navigation: one row per opened entry, refreshed every two seconds
    /// while auto-refresh is on.
    /// </summary>
    public class NavigationOpenedSessionsView : Box
    {
        [Builder.Object]
        private readonly ListBox lstSessions;

        /// <summary>
        /// Holds only the rows built by the latest refresh, so a lookup of a destroyed row finds
        /// nothing.
        /// </summary>
        private readonly Dictionary<ListBoxRow, OpenedConnection> openedConnections = new Dictionary<ListBoxRow, OpenedConnection>();

        /// <summary>
        /// The GLib source id of the repeating timer; 0 means no timer is running, which is what
        /// AutoRefresh reads.
        /// </summary>
        private uint refreshTimer;

        public NavigationOpenedSessionsView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationOpenedSessionsView"))
        {
        }

        private NavigationOpenedSessionsView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.lstSessions.ButtonPressEvent += this.OnSessionsButtonPressed;
            this.lstSessions.ListRowActivated += (sender, args) => this.Focus(args.Row);
        }

        public bool AutoRefresh
        {
            get => this.refreshTimer != 0;
            set
            {
                // Setting the current value again does nothing, so a second timer is never added
                // and id 0 is never removed.
                if (value == this.AutoRefresh)
                {
                    return;
                }

                if (value)
                {
                    this.refreshTimer = GLib.Timeout.Add(2000, () =>
                    {
                        this.RefreshOpenedSessions();
                        // Returning true keeps the GLib timeout repeating every 2000 ms until the
                        // source is removed.
                        return true;
                    });
                }
                else
                {
                    GLib.Source.Remove(this.refreshTimer);
                    // Reset to 0 so that AutoRefresh reads false and a later true starts a new
                    // timer.
                    this.refreshTimer = 0;
                }
            }
        }

        public void RefreshOpenedSessions()
        {
            foreach (var row in this.lstSessions.Children)
            {
                // Old rows are removed and destroyed before the map is cleared, so no row outlives
                // its entry.
                this.lstSessions.Remove(row);
                row.Destroy();
            }

            this.openedConnections.Clear();
            foreach (var openedConnection in OpenedConnectionManager.OpenedConnections)
            {
                var row = new ListBoxRow { Child = new Label(openedConnection.Name) { Xalign = 0 } };
                this.openedConnections[row] = openedConnection;
                this.lstSessions.Add(row);
            }

            // New rows are not visible until shown, so ShowAll is needed after adding them.
            this.lstSessions.ShowAll();
        }

        private void Focus(ListBoxRow row)
        {
            // Activation can pass a null row, and a row from an older refresh is not in the map;
            // both are ignored.
            if (row != null && this.openedConnections.TryGetValue(row, out var openedConnection))
            {
                ConnectionManager.FocusConnection(ConnectionManager.FindConnection(openedConnection.ConnectionID));
            }
        }

        /// <summary>
        /// A right click selects the row under the pointer and opens the menu of its session
        /// (a menu without a session below the last row).
        /// </summary>
        [GLib.ConnectBefore]
        private void OnSessionsButtonPressed(object sender, ButtonPressEventArgs args)
        {
            // Only a single press of button 3 passes; double or triple clicks come as other event
            // types and are ignored.
            if (args.Event.Type != Gdk.EventType.ButtonPress || args.Event.Button != 3)
            {
                return;
            }

            // GetRowAtY returns null below the last row, leaving openedConnection null for the
            // menu.
            var row = this.lstSessions.GetRowAtY((int)args.Event.Y);
            OpenedConnection openedConnection = null;
            if (row != null)
            {
                this.lstSessions.SelectRow(row);
                this.openedConnections.TryGetValue(row, out openedConnection);
            }

            // Passing RefreshOpenedSessions as the callback lets the menu redraw the list after
            // acting on a session.
            var menu = new OpenedSessionMenu(openedConnection) { Refresh = this.RefreshOpenedSessions };

            // A session closed from the menu leaves the list at once.
            menu.Hidden += (o, e) => GLib.Idle.Add(() =>
            {
                this.RefreshOpenedSessions();
                // Returning false makes the idle callback run once, after the menu has finished
                // hiding.
                return false;
            });
            menu.PopupAtPointer(args.Event);
            // Marks the press handled; ConnectBefore lets this run before the list's own handling
            // of the press.
            args.RetVal = true;
        }
    }
}
