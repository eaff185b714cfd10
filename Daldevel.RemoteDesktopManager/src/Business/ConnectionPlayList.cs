using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A named list of entries opened together, the entries named by their IDs.
    /// </summary>
    [Serializable]
    public class ConnectionPlayList
    {
        public string Name { get; set; }

        public List<Guid> ConnectionIDs { get; set; } = new List<Guid>();
    }
}
