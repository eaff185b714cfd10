using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a server management board (iLO) entry: the address of its web console and
    /// the credentials that sign in to it.
    /// </summary>
    [Serializable]
    public class ILOConnection
    {
        public string Password { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }

        public ILOConnection Clone()
        {
            return (ILOConnection)this.MemberwiseClone();
        }
    }
}
