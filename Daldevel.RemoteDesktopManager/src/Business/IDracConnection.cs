using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a server management board (iDRAC) entry: the address of its web console
    /// and the credentials that sign in to it.
    /// </summary>
    [Serializable]
    public class IDracConnection
    {
        public string Password { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }

        public IDracConnection Clone()
        {
            return (IDracConnection)this.MemberwiseClone();
        }
    }
}
