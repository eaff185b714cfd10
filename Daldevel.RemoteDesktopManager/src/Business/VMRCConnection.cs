using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a VMware remote console (VMRC) entry: the server and the credentials that
    /// sign in to it.
    /// </summary>
    [Serializable]
    public class VMRCConnection
    {
        public string Domain { get; set; }

        public string Hostname { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public VMRCConnection Clone()
        {
            return (VMRCConnection)this.MemberwiseClone();
        }
    }
}
