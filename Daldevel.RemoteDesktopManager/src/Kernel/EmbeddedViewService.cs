using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The tabs of the main window that show opened entries, through the registered
    /// IEmbeddedViewService; without a user interface there are none.
    /// </summary>
    public static class EmbeddedViewService
    {
        private static IEmbeddedViewService Service => ServiceLocator.TryGet<IEmbeddedViewService>();

        /// <summary>
        /// The opened entries shown in tabs, in the order of the tabs.
        /// </summary>
        public static IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected => Service?.EmbeddedConnectionsConnected ?? new IEmbeddedConnectionConnected[0];

        /// <summary>
        /// Closes the tab, ending its session.
        /// </summary>
        public static void Close(IForm childForm)
        {
            Service?.Close(childForm);
        }

        /// <summary>
        /// Brings the tab to the front.
        /// </summary>
        public static void Focus(IForm childForm)
        {
            Service?.Focus(childForm);
        }

        /// <summary>
        /// The view of the tab that shows the entry; null when none does.
        /// </summary>
        public static IBaseEmbeddedView GetEmbeddedView(Connection connection)
        {
            return connection == null ? null : Service?.GetEmbeddedView(connection);
        }
    }
}
