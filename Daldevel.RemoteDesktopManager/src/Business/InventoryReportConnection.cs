using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of an inventory report entry: the computer the report is made for and the
    /// credentials that read it.
    /// </summary>
    [Serializable]
    public class InventoryReportConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public InventoryReportConnection Clone()
        {
            return (InventoryReportConnection)this.MemberwiseClone();
        }
    }
}
