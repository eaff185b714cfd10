using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data entry section of an entry.
    /// </summary>
    [Serializable]
    public class DataEntryConnection
    {
        public List<DataEntryConnectionTypeInfo> ConnectionTypes { get; set; } = new List<DataEntryConnectionTypeInfo>();

        public SecureNoteType SecureNoteType { get; set; }

        public DataEntryConnection Clone()
        {
            var clone = (DataEntryConnection)this.MemberwiseClone();
            clone.ConnectionTypes = this.ConnectionTypes.ToList();
            return clone;
        }
    }
}
