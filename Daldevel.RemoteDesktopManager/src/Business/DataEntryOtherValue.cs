using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One name/value pair of a custom ("Other") data entry; a protected value is masked when
    /// shown or exported to HTML.
    /// </summary>
    [Serializable]
    public class DataEntryOtherValue
    {
        public bool IsProtected { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public DataEntryOtherValue Clone()
        {
            return (DataEntryOtherValue)this.MemberwiseClone();
        }
    }
}
