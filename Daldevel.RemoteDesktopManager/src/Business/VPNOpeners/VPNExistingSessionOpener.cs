/*
 * Uses another saved session, referenced by ExistingSessionID, as the VPN for a connection. Open
 * works on a copy of that session and applies this connection's overrides and credentials to the
 * copy. If the session is already open and may not be opened twice, the running instance is
 * reused; otherwise the copy is opened through ConnectionService. Afterwards the target
 * connection's host and port are rewritten to go through the session, either to localhost and a
 * dynamic port or through a hidden proxy-tunnel gateway. Close closes the opened instance of the
 * referenced session.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingSessionOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingSession;

        public override bool Close(string vpnName, Connection vpn)
        {
            if (string.IsNullOrEmpty(vpn.VPN.ExistingSessionID))
            {
                return false;
            }

            // Close parses the ID as a Guid, while Open looks the same ID up by its string.
            Connection existingConnection = ConnectionService.FindConnection(new Guid(vpn.VPN.ExistingSessionID));

            if (existingConnection == null)
            {
                return false;
            }

            OpenedConnectionService.Close(existingConnection.ID);
            return true;
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            VPNConnection vpnConnection = vpn.VPN;

            if (string.IsNullOrEmpty(vpnConnection.ExistingSessionID))
            {
                return new VpnResult(vpn, vpn, string.Empty, false, null, this.Application, this.ApplicationSubType);
            }

            Connection existingConnection = ConnectionService.FindConnection(vpnConnection.ExistingSessionID);

            // Routes the target connection through the session's first port forward. For Telnet,
            // the target's own terminal gets an HTTP proxy. For other types, a hidden ProxyTunnel
            // connection is opened that listens on localhost at a random port from 49152 to 65535
            // and forwards to the target host, reusing the session's credentials. It is called
            // only after existingConnection has been replaced by the copy, so the closure reads
            // the copy.
            void SetSecureGatewayProxyInformation()
            {
                int port = PortService.RandomPort(49152, 65535, true, true, true);

                if (vpn.ConnectionType == ConnectionType.Telnet)
                {
                    vpn.Terminal.ProxyMode = ProxyMode.Proxy;
                    vpn.Terminal.ProxyType = TelnetTerminalProxyType.Http;
                    vpn.Terminal.ProxyHost = existingConnection.Terminal.PortForwards[0].Source;
                    vpn.Terminal.ProxyHostPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                }
                else
                {
                    Connection gatewayConnection = ConnectionService.CreateConnectionInstance(ConnectionType.ProxyTunnel);
                    gatewayConnection.Name = vpn.Name + " (" + UIResources.gbGateway + ")";
                    gatewayConnection.ProxyTunnel.Host = vpn.Host;
                    // A negative HostPort means no port is set, so the default port for the
                    // connection type is used.
                    gatewayConnection.ProxyTunnel.Port = vpn.HostPort < 0 ? ConnectionTypeService.GetDefaultPort(vpn) : vpn.HostPort;
                    gatewayConnection.ProxyTunnel.Username = existingConnection.HostUserName;
                    gatewayConnection.ProxyTunnel.Password = existingConnection.HostPassword;
                    gatewayConnection.CredentialConnectionID = existingConnection.CredentialConnectionID;
                    gatewayConnection.CredentialDynamicValue = existingConnection.CredentialDynamicValue;
                    gatewayConnection.CredentialPrivateVaultSearchString = existingConnection.CredentialPrivateVaultSearchString;
                    gatewayConnection.PersonalConnectionID = existingConnection.PersonalConnectionID;
                    gatewayConnection.ProxyTunnel.ProxyType = ProxyTunnelType.AlwaysLocal;
                    gatewayConnection.ProxyTunnel.LocalHost = "localhost";
                    gatewayConnection.ProxyTunnel.LocalPort = port;
                    gatewayConnection.ProxyTunnel.ProxyHost = existingConnection.Terminal.PortForwards[0].Source;
                    gatewayConnection.ProxyTunnel.ProxyPort = existingConnection.Terminal.PortForwards[0].SourcePort;
                    gatewayConnection.Visibility = DefaultBoolean.False;
                    ConnectionService.OpenConnection(gatewayConnection, OpenConnectionMode.None);

                    if (vpn.ConnectionType == ConnectionType.WebBrowser)
                    {
                        string webBrowserUrl = vpn.WebBrowserUrl;
                        string host = vpn.Host;
                        string url = webBrowserUrl.Replace(host, "localhost:" + port);
                        vpn.Host = url;
                    }
                    else
                    {
                        vpn.Host = "localhost";
                        vpn.HostPort = port;
                    }
                    // Stores the gateway's ID in the settings, along with the wait time set below.
                    vpn.VPN.SecureGatewayOpenedConnectionID = gatewayConnection.ID.ToString();
                }

                vpn.VPN.ExistingSessionWaitTime = -2;
            }

            if (existingConnection == null)
            {
                // The result has no session connection, only the target.
                return new VpnResult(null, vpn, string.Empty, false, null, this.Application, this.ApplicationSubType);
            }

            // Works on a copy, so none of the changes below affect the saved session.
            existingConnection = existingConnection.Copy();

            if (vpnConnection.OverrideVisibility)
            {
                existingConnection.Visibility = vpnConnection.Visibility;
            }

            if (vpnConnection.OverrideParent)
            {
                existingConnection.Parent = vpn;
            }

            if (vpnConnection.ForceAllowMultipleConnections)
            {
                existingConnection.MetaInformation.AllowMultipleConnections = DefaultBoolean.True;
            }

            existingConnection.VPN.ForceLocalhostWithDynamicPort = vpnConnection.ForceLocalhostWithDynamicPort;

            // VNC and ProxyTunnel sessions are opened as SSH, each tagged with its own
            // application, and take the dynamic-port setting of this connection.
            if (existingConnection.ConnectionType == ConnectionType.VNC)
            {
                existingConnection.ConnectionType = ConnectionType.SSH;
                existingConnection.VPN.Application = VPNApplication.ExistingSSHSession;
                existingConnection.VPN.UseDynamicPort = vpnConnection.UseDynamicPort;
            }

            if (existingConnection.ConnectionType == ConnectionType.ProxyTunnel)
            {
                existingConnection.ConnectionType = ConnectionType.SSH;
                existingConnection.VPN.Application = VPNApplication.ExistingProxyTunnelSession;
                existingConnection.VPN.UseDynamicPort = vpnConnection.UseDynamicPort;
            }

            // For sessions that were already SSH with one of these two applications, the OR turns
            // on the dynamic port if either side asks for it. For the two converted types the OR
            // changes nothing.
            if (existingConnection.ConnectionType == ConnectionType.SSH && existingConnection.VPN != null)
            {
                if (existingConnection.VPN.Application == VPNApplication.ExistingSSHSession || existingConnection.VPN.Application == VPNApplication.ExistingProxyTunnelSession)
                {
                    existingConnection.VPN.UseDynamicPort |= vpnConnection.UseDynamicPort;
                }
            }

            var watcher = OpenedConnectionService.Find(existingConnection.ID);
            Process existingConnectionProcess = null;

            // Reuses the running instance only when the session is already open and multiple
            // connections are not allowed.
            if (watcher != null && !OpenedConnectionService.AllowMultipleConnection(existingConnection))
            {
                // Because && binds tighter than ||, RDP always takes the secure gateway, but
                // WebBrowser and Telnet take it only when they open embedded and are not forced
                // external.
                bool inNewWindowOnly = !vpn.OpenEmbedded || (parameter != null && parameter.Mode == OpenConnectionMode.ForceExternal);
                if (vpn.VPN.UseOverSecureGateway)
                {
                    if (vpn.ConnectionType == ConnectionType.RDP ||
                        (vpn.ConnectionType == ConnectionType.WebBrowser || vpn.ConnectionType == ConnectionType.Telnet) && !inNewWindowOnly)
                    {
                        SetSecureGatewayProxyInformation();
                    }
                }

                // A stored VpnResult on the running instance is returned as it is. OneDrive, VNC
                // and ProxyTunnel instances are returned without the extra true argument that the
                // final return passes.
                if (watcher.VpnResult != null)
                {
                    return watcher.VpnResult;
                }
                else if (watcher.ConnectionResult != null)
                {
                    existingConnectionProcess = watcher.ConnectionResult.Process;
                    if (watcher.ConnectionResult.ConnectionType == ConnectionType.OneDrive ||
                        watcher.ConnectionResult.ConnectionType == ConnectionType.VNC ||
                        watcher.ConnectionResult.ConnectionType == ConnectionType.ProxyTunnel)
                    {
                        return new VpnResult(existingConnection, vpn, existingConnection.Name, true, existingConnectionProcess, this.Application, this.ApplicationSubType);
                    }
                }

                return new VpnResult(existingConnection, vpn, existingConnection.Name, true, existingConnectionProcess, this.Application, this.ApplicationSubType, true);
            }

            // A VPN credential entry is copied into the copy's VPN settings. Otherwise, if any of
            // user, domain or password is set, the copy's credential link is cleared and those
            // values become its host credentials. With all of them empty, the copy keeps its own
            // credentials.
            if (!String.IsNullOrEmpty(vpnConnection.VPNCredentialConnectionID))
            {
                existingConnection.VPN.VPNCredentialConnectionID = vpnConnection.VPNCredentialConnectionID;
                existingConnection.VPN.CredentialConnectionGroup = vpnConnection.CredentialConnectionGroup;
                existingConnection.VPN.CredentialDynamicDescription = vpnConnection.CredentialDynamicDescription;
                existingConnection.VPN.CredentialDynamicValue = vpnConnection.CredentialDynamicValue;
                existingConnection.VPN.PrivateVaultSearchString = vpnConnection.PrivateVaultSearchString;
            }
            else if (!String.IsNullOrEmpty(vpnConnection.UserName) || !String.IsNullOrEmpty(vpnConnection.Domain) || !String.IsNullOrEmpty(vpnConnection.Password))
            {
                existingConnection.CredentialConnectionID = string.Empty;
                existingConnection.HostUserName = vpnConnection.UserName;
                existingConnection.HostDomain = vpnConnection.Domain;
                existingConnection.HostPassword = vpnConnection.Password;
            }

            ConnectionOverrideService.ApplyOverride(existingConnection, OverrideMode.ExistingSession);
            var connectionResult = ConnectionService.OpenConnection(existingConnection, OpenConnectionMode.None);

            if (connectionResult != null)
            {
                bool inNewWindowOnly = !vpn.OpenEmbedded || (parameter != null && parameter.Mode == OpenConnectionMode.ForceExternal);
                if (vpn.VPN.UseOverSecureGateway &&
                    (vpn.ConnectionType == ConnectionType.RDP ||
                    (vpn.ConnectionType == ConnectionType.WebBrowser || vpn.ConnectionType == ConnectionType.Telnet) && !inNewWindowOnly))
                {
                    SetSecureGatewayProxyInformation();
                }
                else
                {
                    // Host becomes localhost when the result forces it, or when the result leaves
                    // it undefined and the global option forces it. A dynamic port of 0 or less
                    // leaves HostPort unchanged.
                    if (connectionResult.ForceLocalhost == DefaultBoolean.True ||
                    (connectionResult.ForceLocalhost == DefaultBoolean.Undefined && OptionService.Options.ForceLocalhostWithDynamicPort == DefaultBoolean.True))
                    {
                        vpn.Host = "localhost";
                    }

                    if (connectionResult.VpnDynamicPort > 0)
                    {
                        vpn.HostPort = connectionResult.VpnDynamicPort;
                    }
                }

                existingConnectionProcess = connectionResult.Process;
            }

            // Reported as opened only when OpenConnection returned a result.
            return new VpnResult(existingConnection, vpn, existingConnection.Name, connectionResult != null, existingConnectionProcess, this.Application, this.ApplicationSubType);
        }
    }
}
