using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One kind of data that a data entry holds.
    /// </summary>
    [Serializable]
    public class DataEntryConnectionTypeInfo
    {
        public DataEntryConnectionType DataEntryConnectionType { get; set; }
    }
}
