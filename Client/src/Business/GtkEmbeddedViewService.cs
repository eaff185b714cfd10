using System.Linq;
using Client.Views.Sessions;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Business
{
    /// <summary>
    /// The tabs of the main window as the core sees them (EmbeddedViewManager holds them). While
    /// sessions are open, it checks them every second (Tick).
    /// </summary>
    public class GtkEmbeddedViewService : IEmbeddedViewService
    {
        private uint tickTimer;

        public int ConnectionCount => EmbeddedViewManager.SessionViews.Length;

        public Connection CurrentConnection => (EmbeddedViewManager.TabContainer?.CurrentPageWidget as IFormConnectionContainer)?.EmbeddedView?.Connection;

        public IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected => EmbeddedViewManager.SessionViews
            .Select(view => (IEmbeddedConnectionConnected)new EmbeddedConnectionConnected(view.Connection, view.IsConnected, view.StartTime, view.Title, view.OpenConnectionMode))
            .ToArray();

        public bool IsDashboardCurrent => EmbeddedViewManager.IsDashboardCurrent;

        public void Close(IForm childForm)
        {
            if (childForm is Widget page)
            {
                EmbeddedViewManager.Close(page);
            }
        }

        public void Focus(IForm childForm)
        {
            if (childForm is Widget page)
            {
                EmbeddedViewManager.Focus(page);
            }
        }

        public void FocusDashboard()
        {
            EmbeddedViewManager.OpenDashboard();
        }

        public IBaseEmbeddedView GetEmbeddedView(Connection connection)
        {
            return EmbeddedViewManager.TabContainer?.Children
                .OfType<IFormConnectionContainer>()
                .FirstOrDefault(container => container.EmbeddedView?.Connection?.ID == connection?.ID)?.EmbeddedView;
        }

        public IBaseEmbeddedView GetEmbeddedView(EmbeddedConnectionResult embeddedConnectionResult)
        {
            return embeddedConnectionResult?.EmbeddedView;
        }

        public bool HasOpenedConnections()
        {
            return EmbeddedViewManager.SessionViews.Length > 0;
        }

        /// <summary>
        /// Shows the report's picture in a new tab named after its entry.
        /// </summary>
        public void OpenReportViewer(ReportDescriptor descriptor, ReportResult reportResult, IImage image)
        {
            var scrolled = new ScrolledWindow();
            if (image is Gdk.Pixbuf pixbuf)
            {
                scrolled.Add(new Image(pixbuf));
            }

            var title = reportResult?.Connection?.Name ?? UIResources.lblReport;
            EmbeddedViewManager.TabContainer.AppendPage(scrolled, new Label(title));
            scrolled.ShowAll();
            EmbeddedViewManager.Focus(scrolled);
        }

        /// <summary>
        /// The session tabs have no session tools to load again.
        /// </summary>
        public void ReloadSessionTools()
        {
        }

        /// <summary>
        /// Checks each session tab (a session that ended closes its tab or connects again).
        /// </summary>
        public void Tick()
        {
            foreach (var view in EmbeddedViewManager.SessionViews)
            {
                view.Tick();
            }
        }

        /// <summary>
        /// Runs Tick every second while a session tab is open.
        /// </summary>
        public void StartTicking()
        {
            if (this.tickTimer != 0)
            {
                return;
            }

            this.tickTimer = GLib.Timeout.Add(1000, () =>
            {
                this.Tick();
                if (this.HasOpenedConnections())
                {
                    return true;
                }

                this.tickTimer = 0;
                return false;
            });
        }
    }
}
