using System.Diagnostics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// What a VPN add-on's Open gave: the name the VPN is closed by, whether it is up, and the
    /// process that holds it, if any.
    /// </summary>
    public class VPNAddOnResult
    {
        public VPNAddOnResult(string vpnName, bool isOpened, Process process)
        {
            this.VPNName = vpnName;
            this.IsOpened = isOpened;
            this.Process = process;
        }

        public bool IsOpened { get; }

        public Process Process { get; }

        public string VPNName { get; }
    }
}
