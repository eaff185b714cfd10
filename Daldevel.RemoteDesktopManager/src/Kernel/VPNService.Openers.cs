using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Opening and closing an entry's VPN: the opener of its VPN application does the work
    /// (VPNOpeners), after the VPN's credentials are resolved.
    /// </summary>
    public static partial class VPNService
    {
        private static readonly List<VPNOpener> openers = new List<VPNOpener>
        {
            new VPNCustomOpener(),
            new VPNLinkOpener(),
            new VPNAppleOpener(),
            new VPNProxyTunnelOpener(),
            new VPNExistingSessionOpener(),
            new VPNExistingSSHSessionOpener(),
            new VPNExistingProxyTunnelSessionOpener(),
            new VPNExistingGatewayOpener(),
        };

        /// <summary>
        /// The openers: the program's own, then those of the VPN add-ons.
        /// </summary>
        public static VPNOpener[] Openers
        {
            get
            {
                lock (openers)
                {
                    return openers.ToArray();
                }
            }
        }

        /// <summary>
        /// Closes the VPN of the entry (its VPN settings), whatever opened it. With
        /// respectCloseMode a VPN to be left open stays open. False when it could not be closed.
        /// </summary>
        public static bool CloseVPN(Connection connection, bool respectCloseMode)
        {
            if (connection?.VPN == null)
            {
                return false;
            }

            if (respectCloseMode && connection.VPN.CloseMode == VPNCloseMode.LeaveOpen)
            {
                return false;
            }

            var opener = FindOpener(connection.VPN.Application, connection.VPN.ApplicationSubType);
            if (opener == null)
            {
                return false;
            }

            var name = connection.VPN.Application == VPNApplication.AppleVPN ? connection.VPN.AppleVPNName : connection.VPN.Name;
            return opener.Close(string.IsNullOrEmpty(name) ? connection.Name : name, connection);
        }

        /// <summary>
        /// Closes the VPN that OpenVPN opened (by the opener of its application).
        /// </summary>
        public static bool CloseVPN(VpnResult vpnResult)
        {
            var opener = FindOpener(vpnResult.Application, vpnResult.ApplicationSubType);
            var connection = vpnResult.VPNConnection ?? vpnResult.Owner;
            if (opener == null || connection == null)
            {
                return false;
            }

            LogManager.LogInfo("Closing the VPN of " + connection.Name);
            return opener.Close(vpnResult.Name, connection);
        }

        /// <summary>
        /// The opener of the VPN application (and, for add-ons, of the add-on named by the
        /// sub-type); null when there is none.
        /// </summary>
        public static VPNOpener FindOpener(VPNApplication application, string applicationSubType)
        {
            lock (openers)
            {
                if (application == VPNApplication.AddOn)
                {
                    return openers.FirstOrDefault(o => o.Application == application && string.Equals(o.ApplicationSubType, applicationSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                }

                return openers.FirstOrDefault(o => o.Application == application);
            }
        }

        /// <summary>
        /// Opens the VPN of the entry before the entry itself: its VPN credentials are resolved
        /// into the entry's VPN settings (the entry is the working copy being opened), then the
        /// opener of its application opens it. Null when the VPN did not start.
        /// </summary>
        public static VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null)
        {
            if (connection?.VPN == null)
            {
                return null;
            }

            var opener = FindOpener(connection.VPN.Application, connection.VPN.ApplicationSubType);
            if (opener == null)
            {
                LogManager.LogError("No VPN opener for " + connection.VPN.Application + " " + connection.VPN.ApplicationSubType);
                return null;
            }

            // The existing-session openers hand the credential link on to the session they open.
            var handsOnLink = opener is VPNExistingSessionOpener || opener is VPNProxyTunnelOpener;
            if (!handsOnLink && !string.IsNullOrEmpty(connection.VPN.VPNCredentialConnectionID))
            {
                CredentialTypeManager.PrepareCredentials(connection, connection.VPN.VPNCredentialConnectionID, CredentialRepositoryDestination.VPN, connection.VPN.PrivateVaultSearchString, CredentialResolveMode.External);
            }

            LogManager.LogInfo("Opening the VPN of " + connection.Name + " (" + connection.VPN.Application + ")");
            return opener.Open(connection, parameter);
        }

        /// <summary>
        /// Makes the add-on's opener one of the openers (in place of one with the same ID).
        /// </summary>
        public static void RegisterAddOn(IVPNAddOn addOn)
        {
            lock (openers)
            {
                openers.RemoveAll(o => o is VPNAddOnOpener existing && existing.AddOn.AddOnID == addOn.AddOnID);
                openers.Add(new VPNAddOnOpener(addOn));
            }
        }

        /// <summary>
        /// Waits the milliseconds the VPN needs to come up, showing that the program waits.
        /// </summary>
        public static void ShowWaitVPN(int milliseconds)
        {
            UIService.ShowWaitProgress(MsgResources.WaitingForTheVPN, () => UIService.Sleep(milliseconds));
        }
    }
}
