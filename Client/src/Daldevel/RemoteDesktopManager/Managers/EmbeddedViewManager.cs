using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Client;
using Client.Interfaces;
using Client.Menus;
using Client.Model;
using Client.Utils;
using Client.Views.Dashboard;
using Client.Views.Sessions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The tabs of the main window: the dashboard, the thumbnail overview and the opened entries.
    /// </summary>
    public static class EmbeddedViewManager
    {
        private static Box dashboard;

        private static readonly Dictionary<Type, BaseDashboardView> dashboardViews = new Dictionary<Type, BaseDashboardView>();

        private static FlowBox thumbnails;

        /// <summary>
        /// The tab of the thumbnails: a ScrolledWindow around the FlowBox (and its Viewport).
        /// </summary>
        private static ScrolledWindow thumbnailPage;

        public static Notebook TabContainer { get; set; }

        /// <summary>
        /// Whether the dashboard is the current tab.
        /// </summary>
        public static bool IsDashboardCurrent => dashboard != null && TabContainer?.CurrentPageWidget == dashboard;

        /// <summary>
        /// The tabs that show a remote session, in the order of the tabs.
        /// </summary>
        public static EmbeddedSessionView[] SessionViews => TabContainer?.Children.OfType<EmbeddedSessionView>().ToArray() ?? new EmbeddedSessionView[0];

        /// <summary>
        /// Closes the tab that shows the entry; a session tab ends its session.
        /// </summary>
        public static void Close(Connection connection)
        {
            var page = FindPage(connection);
            if (page != null)
            {
                Close(page);
            }
        }

        /// <summary>
        /// Closes the tab; a session tab ends its session.
        /// </summary>
        public static void Close(Widget page)
        {
            if (page is EmbeddedSessionView view)
            {
                view.Close();
                return;
            }

            TabContainer.Remove(page);
            page.Destroy();
        }

        /// <summary>
        /// Brings the tab to the front.
        /// </summary>
        public static void Focus(Widget page)
        {
            var index = TabContainer.PageNum(page);
            if (index >= 0)
            {
                TabContainer.CurrentPage = index;
            }
        }

        /// <summary>
        /// Shows the session view in a new tab, named after its entry with a button that closes
        /// it, and brings it to the front.
        /// </summary>
        public static void Open(EmbeddedSessionView view)
        {
            var label = new Box(Orientation.Horizontal, 4);
            label.PackStart(new Label(view.Title), false, false, 0);
            var close = new Button(Image.NewFromIconName("window-close-symbolic", IconSize.Menu)) { Relief = ReliefStyle.None, TooltipText = UIResources.lblCloseTab };
            close.Clicked += (sender, args) => ActionManager.CloseConnection(view.Connection);
            label.PackStart(close, false, false, 0);
            label.ShowAll();

            TabContainer.AppendPage(view, label);
            TabContainer.SetTabReorderable(view, true);
            view.ShowAll();
            Focus(view);
            (ServiceLocator.TryGet<IEmbeddedViewService>() as Client.Business.GtkEmbeddedViewService)?.StartTicking();
        }

        public static void CloseDashboard()
        {
            if (dashboard == null)
            {
                return;
            }

            foreach (var view in dashboardViews.Values)
            {
                dashboard.Remove(view);
            }

            TabContainer.Remove(dashboard);
            dashboard = null;
        }

        public static void CloseThumbnailOverview()
        {
            if (thumbnails != null)
            {
                TabContainer.Remove(thumbnailPage);
                thumbnails = null;
            }
        }

        /// <summary>
        /// Whether the current tab shows the entry.
        /// </summary>
        public static bool IsConnectionFocused(Connection connection)
        {
            return connection != null
                && TabContainer.CurrentPageWidget is IFormConnectionContainer container
                && container.EmbeddedView.Connection?.ID == connection.ID;
        }

        /// <summary>
        /// Shows the dashboard as the first tab and brings it to the front.
        /// </summary>
        public static void OpenDashboard()
        {
            if (dashboard == null)
            {
                dashboard = new Box(Orientation.Vertical, 0);
                TabContainer.InsertPage(dashboard, new Label(UIResources.lblDashboard), 0);
                dashboard.ShowAll();
            }

            TabContainer.CurrentPage = TabContainer.PageNum(dashboard);
            RefreshDashboard(UIService.FrmMain);
        }

        /// <summary>
        /// The context menu of the current tab's opened entry.
        /// </summary>
        public static void OpenEmbeddedMenu()
        {
            if (TabContainer.CurrentPageWidget is IFormConnectionContainer container && container.EmbeddedView is IEmbeddedView view)
            {
                new EmbeddedMenu(view).PopupAtPointer(null);
            }
        }

        /// <summary>
        /// A tab with a picture of each opened entry's tab.
        /// </summary>
        public static void OpenThumbnailOverview()
        {
            if (thumbnails == null)
            {
                thumbnails = new FlowBox { SelectionMode = Gtk.SelectionMode.None };
                thumbnailPage = new ScrolledWindow { thumbnails };
                TabContainer.AppendPage(thumbnailPage, new Label(UIResources.lblThumbnails));
            }

            foreach (var child in thumbnails.Children)
            {
                thumbnails.Remove(child);
                child.Destroy();
            }

            foreach (var page in TabContainer.Children.OfType<IFormConnectionContainer>())
            {
                var widget = (Widget)page;
                var box = new Box(Orientation.Vertical, 2);
                // A session's picture comes from its screen, which a tab behind others does not draw.
                box.PackStart(new Image((page as EmbeddedSessionView)?.GetThumbnail(240, 180) ?? Snapshot(widget)), false, false, 0);
                box.PackStart(new Label(page.EmbeddedView.Connection?.Name), false, false, 0);
                thumbnails.Add(box);
            }

            thumbnailPage.ShowAll();
            TabContainer.CurrentPage = TabContainer.PageNum(thumbnailPage);
        }

        /// <summary>
        /// Shows the dashboard of the main window's selection: the root, a folder, a credential,
        /// a data entry or a session.
        /// </summary>
        public static void RefreshDashboard(IMainForm form)
        {
            // Before the main window is ready (form null) there is no selection to show.
            if (dashboard == null || form == null)
            {
                return;
            }

            var source = form?.TreeSource;
            var connection = source == null || source.IsConnectionRootSelected ? null : source.IsGroupSelected ? source.CurrentGroupConnection : source.CurrentConnection;
            var view = GetDashboardView(GetDashboardType(connection));
            foreach (var child in dashboard.Children.Where(c => c != view))
            {
                dashboard.Remove(child);
            }

            if (view.Parent == null)
            {
                dashboard.PackStart(view, true, true, 0);
            }

            view.SetControlState(connection);
            if (connection != null)
            {
                view.LoadConnectionOverview(connection);
            }
        }

        private static Widget FindPage(Connection connection)
        {
            return TabContainer.Children.FirstOrDefault(page => page is IFormConnectionContainer container && container.EmbeddedView.Connection?.ID == connection.ID);
        }

        private static Type GetDashboardType(Connection connection)
        {
            if (connection == null)
            {
                return typeof(DashboardRootView);
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Container:
                case ConnectionType.Group:
                    return typeof(DashboardGroupView);
                case ConnectionType.Credential:
                    return typeof(DashboardCredentialView);
                case ConnectionType.DataEntry:
                    return typeof(DashboardDataEntryView);
                default:
                    return ApplicationManager.Descriptor.IsValidConnectionType(connection.ConnectionType) ? typeof(DashboardConnectionView) : typeof(DashboardUnsupportedConnectionView);
            }
        }

        private static BaseDashboardView GetDashboardView(Type type)
        {
            if (!dashboardViews.TryGetValue(type, out var view))
            {
                view = (BaseDashboardView)Activator.CreateInstance(type);
                dashboardViews.Add(type, view);
            }

            return view;
        }

        private static Gdk.Pixbuf Snapshot(Widget widget)
        {
            var width = Math.Max(widget.AllocatedWidth, 1);
            var height = Math.Max(widget.AllocatedHeight, 1);
            using (var surface = new ImageSurface(Format.Argb32, width, height))
            {
                using (var context = new Context(surface))
                {
                    widget.Draw(context);
                }

                var scale = 240.0 / width;
                return surface.ToPixbuf(0, 0, width, height).ScaleSimple(240, Math.Max((int)(height * scale), 1), Gdk.InterpType.Bilinear);
            }
        }
    }
}
