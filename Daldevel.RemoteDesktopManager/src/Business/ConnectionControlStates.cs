using System.Linq;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A snapshot of a selection that the action buttons judge their states by.
    /// </summary>
    public class ConnectionControlStates
    {
        public ConnectionControlStates(IConnectionSource source)
        {
            this.Connection = source?.CurrentConnection;
            this.Connections = source?.CurrentConnections ?? new Connection[0];
            this.IsGroupSelected = source?.IsGroupSelected ?? false;
            this.IsRootSelected = source?.IsConnectionRootSelected ?? false;
            this.IsDataSourceReady = DataSourceService.DataSource != null && ConnectionService.IsReady;
            this.IsReadOnly = DataSourceService.DataSource?.IsReadOnly ?? true;
        }

        /// <summary>
        /// The first selected entry; null when none.
        /// </summary>
        public Connection Connection { get; }

        public Connection[] Connections { get; }

        public bool HasSingleConnection => this.Connections.Length == 1 && !this.IsGroupSelected;

        public bool IsDataSourceReady { get; }

        public bool IsGroupSelected { get; }

        /// <summary>
        /// Whether entries may be added, changed or deleted in the current data source.
        /// </summary>
        public bool IsEditable => this.IsDataSourceReady && !this.IsReadOnly;

        public bool IsReadOnly { get; }

        public bool IsRootSelected { get; }

        public bool HasSelection => this.Connections.Any() || this.IsGroupSelected;
    }
}
