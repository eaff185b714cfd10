using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A state that the data source keeps for an entry: who checked it out and why, or that it
    /// is being edited.
    /// </summary>
    [Serializable]
    public class ConnectionStateInformation
    {
        /// <summary>
        /// Why the entry was checked out, as its user wrote it.
        /// </summary>
        public string Comment { get; set; }

        public Guid ConnectionID { get; set; }

        public ConnectionStateType State { get; set; }

        /// <summary>
        /// The user-info ID of the user who set the state (see UserManager).
        /// </summary>
        public string UserID { get; set; }
    }
}
