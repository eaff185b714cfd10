/*
 * Declares a service over embedded views. It exposes the connection count, the current connection
 * and whether the dashboard is current, looks views up from a Connection or an
 * EmbeddedConnectionResult, and focuses or closes IForm children. Each open embedded connection is
 * reported as an IEmbeddedConnectionConnected, a set of read-only values.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;

using Daldevel.RemoteDesktopManager.Forms;

using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IEmbeddedViewService  : IService
    {
        int ConnectionCount { get; }

        Connection CurrentConnection { get; }

        /// <summary>
        /// Returned as an array, and each element carries its own Index, Title, StartTime and
        /// connection state.
        /// </summary>
        IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected { get; }

        bool IsDashboardCurrent { get; }

        void Close(IForm childForm);

        /// <summary>
        /// Brings the tab of the view to the front.
        /// </summary>
        void Focus(IForm childForm);

        void FocusDashboard();

        /// <summary>
        /// The two overloads let a caller reach a view from either the Connection itself or an
        /// EmbeddedConnectionResult.
        /// </summary>
        IBaseEmbeddedView GetEmbeddedView(Connection connection);

        IBaseEmbeddedView GetEmbeddedView(EmbeddedConnectionResult embeddedConnectionResult);

        bool HasOpenedConnections();

        void OpenReportViewer(ReportDescriptor descriptor, ReportResult reportResult, IImage image);

        void ReloadSessionTools();

        void Tick();
    }

    public interface IEmbeddedConnectionConnected
    {
        Connection Connection { get; }

        bool HasEmbeddedView { get; }

        int Index { get; }

        bool IsConnected { get; }

        OpenConnectionMode OpenConnectionMode { get; }

        DateTime StartTime { get; }

        string Title { get; }
    }

  
}
