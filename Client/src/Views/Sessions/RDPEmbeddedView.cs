using System.Threading.Tasks;
using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Sessions
{
    /// <summary>
    /// The tab of an RDP entry, over an RDPControl. A session cut off by a connection error
    /// connects again while the entry allows it, and one in smart sizing mode connects again at
    /// the tab's new size when the tab is resized.
    /// </summary>
    public class RDPEmbeddedView : EmbeddedSessionView
    {
        private const string LogOffCommand = "LogOff";

        private readonly RDPControl control;

        private Gdk.Rectangle connectedAllocation;

        /// <summary>
        /// The error the running session reported, or its last connect gave (FreeRDP's code); 0
        /// for none.
        /// </summary>
        private volatile int sessionError;

        private uint smartReconnectTimer;

        public RDPEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode)
            : this(connection, openConnectionMode, new RDPControl())
        {
        }

        private RDPEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode, RDPControl control)
            : base(connection, openConnectionMode, control)
        {
            this.control = control;
            this.control.ErrorCodeReceived = code => this.sessionError = code;
            this.control.Setup(connection, openConnectionMode);
            this.control.SizeAllocated += this.OnSizeAllocated;
        }

        protected override bool IsSessionRunning => this.control.IsConnected;

        public override void ExecuteSpecialCommand(string name)
        {
            if (name == LogOffCommand && this.control.IsConnected)
            {
                // The macro types with pauses between the keys.
                Task.Run(() => this.control.LogOffMacro());
            }
        }

        public override MenuItem[] GetSpecialCommands()
        {
            return new[] { new MenuItem(UIResources.lblLogOff) { Name = LogOffCommand } };
        }

        public override Gdk.Pixbuf GetThumbnail(int width, int height)
        {
            return this.Started ? this.control.GetThumbnail(width, height) : null;
        }

        protected override int ConnectSession()
        {
            // A failed connect's error decides whether a reconnect tries again (PrepareReconnect).
            return this.sessionError = this.control.Connect();
        }

        protected override void EndSession()
        {
            this.control.Disconnect();
        }

        protected override string GetConnectErrorMessage(int status)
        {
            // -1: the credentials prompt was cancelled (RDPControl.Connect).
            if (status == -1)
            {
                return null;
            }

            var host = this.Connection.HostWithPort;
            switch (RDPHelper.GetConnectError(status))
            {
                case ConnectError.AUTHENTICATION_FAILED:
                    return string.Format(MsgResources.UnableToConnectToXTheUserNameOrPasswordIsIncorrect, host);
                case ConnectError.CONNECT_FAILED:
                    return string.Format(MsgResources.UnableToConnectToXTheComputerCannotBeReached, host);
                case ConnectError.DNS_NAME_NOT_FOUND:
                    return string.Format(MsgResources.UnableToConnectToXTheHostCannotBeFound, host);
                default:
                    return string.Format(MsgResources.UnableToConnectToXErrorY, host, status);
            }
        }

        /// <summary>
        /// A session cut off by a connection error (the network, the server going away) is
        /// reported; one the server or the user ended is not.
        /// </summary>
        protected override string GetSessionEndedMessage()
        {
            var error = this.sessionError;
            return RDPHelper.GetConnectError(error) == ConnectError.UNKNOWN || RDPHelper.GetConnectError(error) == ConnectError.None
                ? null
                : string.Format(MsgResources.TheSessionToXEndedErrorY, this.Connection.Name, error);
        }

        protected override void OnStarted()
        {
            this.connectedAllocation = this.control.Allocation;
            this.control.AttemptingToReconnect = false;
            this.control.SmartReconnecting = false;
            this.control.ResetReconnectAttemps();
        }

        /// <summary>
        /// After a connection error, while the entry reconnects by itself and attempts are left.
        /// </summary>
        protected override bool PrepareReconnect()
        {
            var error = RDPHelper.GetConnectError(this.sessionError);
            if (!this.control.AutoReconnectEnabled || this.control.AutoReconnectionAttemps <= 0 || error == ConnectError.None || error == ConnectError.UNKNOWN)
            {
                return false;
            }

            this.control.AttemptingToReconnect = true;
            this.control.AutoReconnectionAttemps--;
            this.SetupAgain();
            return true;
        }

        protected override void StartSession()
        {
            this.control.PerformAfterConnect();
        }

        /// <summary>
        /// A new session of the entry in the control, in place of the one that ended.
        /// </summary>
        private void SetupAgain()
        {
            var oldView = this.control.SessionView;
            if (oldView != null)
            {
                this.control.Remove(oldView);
                oldView.Destroy();
            }

            this.control.Setup(this.Connection, this.OpenConnectionMode);
            this.control.Add(this.control.SessionView);
            this.control.ShowAll();
        }

        private void OnSizeAllocated(object sender, SizeAllocatedArgs args)
        {
            if (!this.Started || !this.control.SmartReconnectActivated || !this.control.SmartResolution)
            {
                return;
            }

            if (this.smartReconnectTimer != 0)
            {
                GLib.Source.Remove(this.smartReconnectTimer);
            }

            // The size settles first: a resize by dragging gives many allocations.
            this.smartReconnectTimer = GLib.Timeout.Add(750, () =>
            {
                this.smartReconnectTimer = 0;
                var allocation = this.control.Allocation;
                if (this.Started && this.control.IsConnected && !allocation.Equals(this.connectedAllocation) && this.control.CheckForSmartReconnect(allocation))
                {
                    this.control.SmartReconnecting = true;
                    this.control.Disconnect();
                    this.SetupAgain();
                    this.Reconnect();
                }

                return false;
            });
        }

        private void Reconnect()
        {
            this.Connect(UIResources.lblReconnectingToX);
        }
    }
}
