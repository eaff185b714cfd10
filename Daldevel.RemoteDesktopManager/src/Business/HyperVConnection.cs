using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a Hyper-V console entry: the hypervisor host, its credentials and the virtual
    /// machine (by name or ID).
    /// </summary>
    [Serializable]
    public class HyperVConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string MachineID { get; set; }

        public string MachineName { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public HyperVConnection Clone()
        {
            return (HyperVConnection)this.MemberwiseClone();
        }
    }
}
