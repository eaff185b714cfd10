namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A control whose selection the actions work on.
    /// </summary>
    public interface IConnectionSource
    {
        Connection CurrentConnection { get; }

        Connection[] CurrentConnections { get; }

        Connection[] CurrentConnectionsWithGroups { get; }

        Connection CurrentConnectionWithGroup { get; }

        string CurrentGroup { get; }

        Connection CurrentGroupConnection { get; }

        bool IsConnectionRootSelected { get; }

        bool IsGroupSelected { get; }

        /// <summary>
        /// Reads the entries again and shows them, keeping the selection.
        /// </summary>
        void RefreshView(bool checkOnline);
    }
}
