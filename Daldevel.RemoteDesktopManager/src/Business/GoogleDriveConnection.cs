using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a Google Drive (and Google Cloud) entry: its account, unless it is anonymous.
    /// </summary>
    [Serializable]
    public class GoogleDriveConnection
    {
        public bool Anonymous { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public GoogleDriveConnection Clone()
        {
            return (GoogleDriveConnection)this.MemberwiseClone();
        }
    }
}
