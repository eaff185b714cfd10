using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a Splunk entry: the credentials that sign in to the dashboard.
    /// </summary>
    [Serializable]
    public class SplunkConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }

        public SplunkConnection Clone()
        {
            return (SplunkConnection)this.MemberwiseClone();
        }
    }
}
