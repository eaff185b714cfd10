using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Opening an entry: its VPN first, then a working copy with its credentials resolved, then
    /// its session; the VPN is closed after the session.
    /// </summary>
    public static partial class ConnectionService
    {
        /// <summary>
        /// The steps before an entry's session starts, for whoever starts it: the entry's message
        /// before connecting is confirmed (with its pass code), then the VPN of the entry
        /// (VPN mode Enabled) is opened, asking whether to go on when it does not come up, then
        /// the working copy to open is prepared (Prepare: credentials resolved, prompts allowed).
        /// Gives the copy with the VPN opened for it (EndOpenConnection takes it back), or null
        /// when the entry is not to be opened (the user stopped it).
        /// </summary>
        public static ConnectionWatcher BeginOpenConnection(Connection connection, OpenConnectionMode mode, OpenConnectionParameter parameter = null)
        {
            if (connection == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(connection.Events?.BeforeConnectionPromptMessage) && !UIService.ShowBeforeConnectionPromptMessage(connection.Events))
            {
                return null;
            }

            // A data source that asks for a comment on each opening asks it next; cancelling
            // stops the opening.
            var settings = DataSourceService.DataSourceSettings;
            string comment = null;
            if (settings.PromptForOpenConnectionComment && (comment = UIService.ShowOpenConnectionComment(connection.Name, settings.OpenConnectionCommentRequired)) == null)
            {
                return null;
            }

            var working = connection.Copy();
            VpnResult vpnResult = null;
            try
            {
                if (working.VPN != null && working.VPN.Mode == VPNMode.Enabled)
                {
                    vpnResult = VPNService.OpenVPN(working, parameter ?? new OpenConnectionParameter(mode));
                    if ((vpnResult == null || !vpnResult.Opened)
                        && UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.UnableToOpenTheVPNOfXDoYouWantToContinue, connection.Name)) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return null;
                    }
                }

                working = Prepare(working, throwExceptions: false, credentialResolveMode: CredentialResolveMode.External);
            }
            catch (UserCancelConnectionException)
            {
                CloseOpenedVPN(vpnResult);
                return null;
            }

            return new ConnectionWatcher(working, null, vpnResult) { Comment = comment };
        }

        /// <summary>
        /// Tells how the session of a BeginOpenConnection went: with a result the entry is
        /// watched as opened (its VPN closed after it, see OpenedConnectionService.Closed);
        /// without, the VPN opened for it is closed now.
        /// </summary>
        public static void EndOpenConnection(ConnectionWatcher opening, ConnectionResult result)
        {
            if (opening == null)
            {
                return;
            }

            if (result == null)
            {
                CloseOpenedVPN(opening.VpnResult);
                return;
            }

            OpenedConnectionService.Add(opening.Connection, result, opening.VpnResult);
            ConnectionLogManager.LogOpenConnection(opening.Connection, result is EmbeddedConnectionResult ? OpenConnectionMode.Embedded : OpenConnectionMode.External, result is EmbeddedConnectionResult, opening.Comment);
        }

        /// <summary>
        /// Opens the entry (BeginOpenConnection, then the connector its type makes for the
        /// mode); null when it was not opened.
        /// </summary>
        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode, OpenConnectionParameter parameter = null)
        {
            var opening = BeginOpenConnection(connection, mode, parameter);
            if (opening == null)
            {
                return null;
            }

            ConnectionResult result = null;
            try
            {
                var connector = ConnectionTypeManager.FindConnector(opening.Connection)?.CreateConnector(opening.Connection, mode);
                result = connector?.Connect(opening.Connection);
                if (result == null)
                {
                    LogManager.LogError("The entry " + connection.Name + " could not be opened.");
                }
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
            }

            EndOpenConnection(opening, result);
            return result;
        }

        private static void CloseOpenedVPN(VpnResult vpnResult)
        {
            if (vpnResult != null && vpnResult.Opened && vpnResult.CloseMode == VPNCloseMode.Close)
            {
                VPNService.CloseVPN(vpnResult);
            }
        }
    }
}
