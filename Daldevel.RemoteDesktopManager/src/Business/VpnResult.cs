/*
 * Records the outcome of opening a VPN for a connection: the owning connection, the VPN
 * connection, whether it opened, the process and application involved, and readiness. The
 * constructor fixes most values, while DynamicPort and ForceLocalhost stay settable afterwards.
 */
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VpnResult
    {
        public VpnResult(Connection owner, Connection vpnConnection, string name, bool opened, Process process, VPNApplication application, string applicationSubType, bool ready = false)
        {
            this.VPNConnection = vpnConnection;
            this.Owner = owner;
            this.Name = name;
            this.Opened = opened;
            this.Application = application;
            this.ApplicationSubType = applicationSubType;
            this.Process = process;
            this.Ready = ready;
        }

        public VPNApplication Application { get; private set; }
        public string ApplicationSubType { get; private set; }
        public VPNCloseMode CloseMode
        {
            get
            {
                // With no VPN connection the result reports LeaveOpen. Otherwise the mode is read
                // from that connection's VPN settings.
                if (this.VPNConnection == null)
                {
                    return VPNCloseMode.LeaveOpen;
                }

                return this.VPNConnection.VPN.CloseMode;
            }
        }

        public int DynamicPort { set; get; }
        public DefaultBoolean ForceLocalhost { set; get; }
        public string Name { get; private set; }
        public bool Opened { get; private set; }
        public Connection Owner { get; private set; }
        public Process Process { get; private set; }
        public bool Ready { get; private set; }
        public Connection VPNConnection { get; private set; }
    }
}
