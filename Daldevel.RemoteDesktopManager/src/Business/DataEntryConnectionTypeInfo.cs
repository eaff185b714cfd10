using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One kind of data that a data entry holds: its data entry type and, for types that have
    /// variants, the sub-type.
    /// </summary>
    [Serializable]
    public class DataEntryConnectionTypeInfo
    {
        public DataEntryConnectionTypeInfo()
        {
        }

        public DataEntryConnectionTypeInfo(DataEntryConnectionType dataEntryConnectionType, string subConnectionType = null)
        {
            this.DataEntryConnectionType = dataEntryConnectionType;
            this.SubConnectionType = subConnectionType;
        }

        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        /// <summary>
        /// The variant of the data entry type; null or empty for types without variants.
        /// </summary>
        public string SubConnectionType { get; set; }

        public DataEntryConnectionTypeInfo Clone()
        {
            return (DataEntryConnectionTypeInfo)this.MemberwiseClone();
        }
    }
}
