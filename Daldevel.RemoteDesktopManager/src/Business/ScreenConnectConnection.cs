using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a ScreenConnect entry: the server and the credentials that sign in to it.
    /// </summary>
    [Serializable]
    public class ScreenConnectConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public ScreenConnectConnection Clone()
        {
            return (ScreenConnectConnection)this.MemberwiseClone();
        }
    }
}
