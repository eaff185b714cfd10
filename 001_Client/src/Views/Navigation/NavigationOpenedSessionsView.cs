using Client.Helpers;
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

        private uint refreshTimer;

        public NavigationOpenedSessionsView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationOpenedSessionsView"))
        {
        }

        private NavigationOpenedSessionsView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public bool AutoRefresh
        {
            get => this.refreshTimer != 0;
            set
            {
                if (value == this.AutoRefresh)
                {
                    return;
                }

                if (value)
                {
                    this.refreshTimer = GLib.Timeout.Add(2000, () =>
                    {
                        this.RefreshOpenedSessions();
                        return true;
                    });
                }
                else
                {
                    GLib.Source.Remove(this.refreshTimer);
                    this.refreshTimer = 0;
                }
            }
        }

        public void RefreshOpenedSessions()
        {
            foreach (var row in this.lstSessions.Children)
            {
                this.lstSessions.Remove(row);
                row.Destroy();
            }

            foreach (var connection in OpenedConnectionManager.Connections)
            {
                this.lstSessions.Add(new Label(connection.Name) { Xalign = 0 });
            }

            this.lstSessions.ShowAll();
        }
    }
}
