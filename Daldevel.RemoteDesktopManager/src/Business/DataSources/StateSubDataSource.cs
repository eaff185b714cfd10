using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The part of a data source that keeps the shared states of its entries (checked out,
    /// being edited). The base keeps none: data sources that share states with other users
    /// give their own.
    /// </summary>
    public class StateSubDataSource : SubDataSource
    {
        /// <summary>
        /// Whether the sessions that the log still shows as running may be marked as closed by
        /// hand (see LogSubDataSource.LogConnectionClosed).
        /// </summary>
        public virtual bool IsSupportedMarkAsClosedRunnings => false;

        /// <summary>
        /// The check-out of the entry with that ID (read again from the store when refresh is
        /// set); null when it is not checked out, as in a data source that keeps no states.
        /// </summary>
        public virtual ConnectionStateInformation GetCheckOut(string connectionID, bool refresh)
        {
            return null;
        }

        /// <summary>
        /// The states of all the entries that have one; none in a data source that keeps no
        /// states.
        /// </summary>
        public virtual ConnectionStateInformation[] GetConnectionStates()
        {
            return Array.Empty<ConnectionStateInformation>();
        }
    }
}
