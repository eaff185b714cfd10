using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Sessions
{
    /// <summary>
    /// The tab of a VNC or Apple Remote Desktop entry, over an ARDControl.
    /// </summary>
    public class ARDEmbeddedView : EmbeddedSessionView
    {
        private readonly ARDControl control;

        public ARDEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode)
            : this(connection, openConnectionMode, new ARDControl())
        {
        }

        private ARDEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode, ARDControl control)
            : base(connection, openConnectionMode, control)
        {
            this.control = control;
            this.control.Setup(connection);
        }

        protected override bool IsSessionRunning => this.control.IsConnected;

        public override Gdk.Pixbuf GetThumbnail(int width, int height)
        {
            return this.Started ? this.control.GetThumbnail(width, height) : null;
        }

        /// <summary>
        /// The connection being made stops at once.
        /// </summary>
        protected override void CancelConnect()
        {
            this.control.Cancel();
        }

        protected override int ConnectSession()
        {
            return this.control.Connect();
        }

        protected override void EndSession()
        {
            this.control.Disconnect();
        }

        /// <summary>
        /// The VNC session tells only that it could not connect: the server did not answer on
        /// the port, or refused the password.
        /// </summary>
        protected override string GetConnectErrorMessage(int status)
        {
            var vnc = this.Connection.VNC;
            var host = vnc.Port > 0 ? vnc.Host + ":" + vnc.Port : vnc.Host;
            return string.Format(MsgResources.UnableToConnectToXCheckTheHostThePortAndThePassword, host);
        }

        protected override void StartSession()
        {
            this.control.PerformAfterConnect();
        }
    }
}
