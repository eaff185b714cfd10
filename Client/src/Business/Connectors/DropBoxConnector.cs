using Client.Views.Login;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Client.Business.Connectors
{
    /// <summary>
    /// Opens a Dropbox entry: its account signs in (DropboxValidationView) and hands back the
    /// account's access token (Token); nothing opens when the sign-in is cancelled.
    /// </summary>
    public class DropBoxConnector : BaseConnector
    {
        /// <summary>
        /// The program's app key at Dropbox.
        /// </summary>
        private const string AppKey = "rdm-linux-client";

        public DropBoxConnector(ConnectionTypeDescriptor descriptor) : base(descriptor, true)
        {
        }

        public string Token { get; private set; }

        public override ConnectionResult Connect(Connection connection)
        {
            var view = new DropboxValidationView(AppKey);
            view.Run();
            view.Destroy();
            this.Token = view.Token;
            return string.IsNullOrEmpty(this.Token) ? null : new ConnectionResult(connection);
        }
    }
}
