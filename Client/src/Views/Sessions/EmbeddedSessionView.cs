using System;
using System.Threading;
using Client.Model;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Sessions
{
    /// <summary>
    /// A tab of the main window that shows a remote session of an entry: it connects the
    /// session control once the control has its size (the connection itself runs on a thread of
    /// its own), shows the session, tells the user why a connection failed, and ends the
    /// session when the tab closes.
    /// </summary>
    public abstract class EmbeddedSessionView : Overlay, IFormConnectionContainer, IEmbeddedView
    {
        private readonly Label lblStatus;

        private bool closed;

        private bool connecting;

        private bool connectPending;

        /// <summary>
        /// Whether the connection being made reconnects a session that ended by itself.
        /// </summary>
        private bool reconnecting;

        /// <summary>
        /// The window that shows the session over the whole screen; null while it is in its tab.
        /// </summary>
        private Window fullscreenWindow;

        protected EmbeddedSessionView(Connection connection, OpenConnectionMode openConnectionMode, Widget control)
        {
            this.Connection = connection;
            this.OpenConnectionMode = openConnectionMode;
            this.Control = control;
            this.StartTime = DateTime.Now;

            var scrolled = new ScrolledWindow { Hexpand = true, Vexpand = true };
            scrolled.Add(control);
            this.Add(scrolled);

            this.lblStatus = new Label(string.Format(UIResources.lblConnectingToX, this.Title)) { Halign = Align.Center, Valign = Align.Center };
            this.AddOverlay(this.lblStatus);

            control.SizeAllocated += this.OnControlSizeAllocated;
        }

        public Connection Connection { get; }

        /// <summary>
        /// Whether the session is connected now.
        /// </summary>
        public bool IsConnected => this.Started && this.IsSessionRunning;

        public OpenConnectionMode OpenConnectionMode { get; }

        public DateTime StartTime { get; }

        /// <summary>
        /// The text of the tab: the entry's name.
        /// </summary>
        public string Title => this.Connection.Name;

        IBaseEmbeddedView IFormConnectionContainer.EmbeddedView => this;

        /// <summary>
        /// The widget of the session.
        /// </summary>
        protected Widget Control { get; }

        /// <summary>
        /// Whether the session has been connected and shown.
        /// </summary>
        protected bool Started { get; private set; }

        /// <summary>
        /// Whether the session's connection is running.
        /// </summary>
        protected abstract bool IsSessionRunning { get; }

        /// <summary>
        /// Ends the session and removes the tab. A connection still being made is stopped (or
        /// ended as soon as it is made).
        /// </summary>
        public void Close()
        {
            if (this.closed)
            {
                return;
            }

            this.closed = true;
            this.LeaveFullscreen();
            OpenedConnectionManager.Remove(this.Connection);
            (this.Parent as Container)?.Remove(this);
            (UIManager.FrmMain as MainWindow)?.UpdateDisconnectedConnection(this.Connection.ID, this.Connection.GroupMain, null);

            if (this.connecting)
            {
                this.CancelConnect();
            }
            else
            {
                if (this.Started)
                {
                    this.EndSession();
                }

                this.Destroy();
            }

            UIManager.FrmMain?.SetControlStates();
        }

        /// <summary>
        /// Shows the session over the whole screen, in a window of its own, as its control's
        /// display style sizes it; Ctrl+Alt+Enter or closing that window puts it back in its tab.
        /// </summary>
        public void ShowFullscreen()
        {
            if (this.fullscreenWindow != null)
            {
                return;
            }

            var scrolled = this.Child;
            this.Remove(scrolled);
            this.fullscreenWindow = new Window(this.Title) { scrolled };
            this.fullscreenWindow.KeyPressEvent += this.OnFullscreenKeyPress;
            this.fullscreenWindow.DeleteEvent += (sender, args) =>
            {
                args.RetVal = true;
                this.LeaveFullscreen();
            };
            this.fullscreenWindow.SetDefaultSize(this.Screen.Width, this.Screen.Height);
            this.fullscreenWindow.ShowAll();
            this.fullscreenWindow.Fullscreen();
            this.Control.GrabFocus();
        }

        /// <summary>
        /// Puts the session shown over the whole screen back in its tab.
        /// </summary>
        public void LeaveFullscreen()
        {
            if (this.fullscreenWindow == null)
            {
                return;
            }

            var scrolled = this.fullscreenWindow.Child;
            this.fullscreenWindow.Remove(scrolled);
            this.Add(scrolled);
            this.fullscreenWindow.Destroy();
            this.fullscreenWindow = null;
            EmbeddedViewManager.Focus(this);
            this.Control.GrabFocus();
        }

        public virtual void ExecuteSpecialCommand(string name)
        {
        }

        public virtual MenuItem[] GetSpecialCommands()
        {
            return new MenuItem[0];
        }

        /// <summary>
        /// A picture of the remote desktop of at most the size given; null before it shows.
        /// </summary>
        public abstract Gdk.Pixbuf GetThumbnail(int width, int height);

        /// <summary>
        /// Checks that the session still runs; one that ended by itself closes its tab, or
        /// connects again when it may. Called on the UI thread (EmbeddedViewService.Tick).
        /// </summary>
        public void Tick()
        {
            if (this.closed || this.connecting || !this.Started || this.IsSessionRunning)
            {
                return;
            }

            this.Started = false;
            if (this.PrepareReconnect())
            {
                this.reconnecting = true;
                this.Connect(UIResources.lblReconnectingToX);
                return;
            }

            var message = this.GetSessionEndedMessage();
            this.Close();
            if (!string.IsNullOrEmpty(message))
            {
                // After the tick: a modal message inside it would hold the other tabs' ticks.
                Application.Invoke((sender, args) => UIService.ShowErrorMessage(message));
            }
        }

        /// <summary>
        /// Stops a connection being made; by default it is left to end, and then ended.
        /// </summary>
        protected virtual void CancelConnect()
        {
        }

        /// <summary>
        /// Connects the session; 0 when it is connected. Runs on a thread of its own.
        /// </summary>
        protected abstract int ConnectSession();

        /// <summary>
        /// Connects again with the text given on the tab (a format with the entry's name).
        /// </summary>
        protected void Connect(string statusFormat)
        {
            this.lblStatus.Text = string.Format(statusFormat, this.Title);
            this.lblStatus.Show();
            this.connecting = true;

            new Thread(() =>
            {
                int status;
                try
                {
                    status = this.ConnectSession();
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex);
                    status = int.MaxValue;
                }

                Application.Invoke((sender, args) => this.EndConnect(status));
            })
            { IsBackground = true, Name = "Connect " + this.Title }.Start();
        }

        /// <summary>
        /// Ends the running session.
        /// </summary>
        protected abstract void EndSession();

        /// <summary>
        /// What the user is told when the connection failed with the status; null when the user
        /// cancelled it, and the tab closes quietly.
        /// </summary>
        protected abstract string GetConnectErrorMessage(int status);

        /// <summary>
        /// What the user is told when the session ended by itself; null for nothing.
        /// </summary>
        protected virtual string GetSessionEndedMessage()
        {
            return null;
        }

        /// <summary>
        /// Gets the session ready to connect again after it ended by itself; false when it must
        /// not.
        /// </summary>
        protected virtual bool PrepareReconnect()
        {
            return false;
        }

        /// <summary>
        /// Shows the connected session (on the UI thread).
        /// </summary>
        protected abstract void StartSession();

        /// <summary>
        /// Called once the session shows, on the UI thread.
        /// </summary>
        protected virtual void OnStarted()
        {
        }

        private void EndConnect(int status)
        {
            this.connecting = false;

            if (this.closed)
            {
                // The tab was closed while connecting: a session made all the same is ended.
                if (status == 0)
                {
                    this.StartSession();
                    this.EndSession();
                }

                this.Destroy();
                return;
            }

            if (status != 0)
            {
                // A failed reconnect tries again a second later, while the session allows it, so
                // that a server back within seconds is reached.
                if (this.reconnecting && this.PrepareReconnect())
                {
                    GLib.Timeout.Add(1000, () =>
                    {
                        if (!this.closed)
                        {
                            this.Connect(UIResources.lblReconnectingToX);
                        }

                        return false;
                    });
                    return;
                }

                var message = this.GetConnectErrorMessage(status);
                this.Close();
                if (message != null)
                {
                    LogManager.LogError(message);
                    UIService.ShowErrorMessage(message);
                }

                return;
            }

            this.StartSession();
            this.Started = true;
            this.reconnecting = false;
            this.lblStatus.Hide();
            this.Control.GrabFocus();
            this.OnStarted();
            (UIManager.FrmMain as MainWindow)?.UpdateConnectedConnection(this.Connection.ID, this.Connection.GroupMain, null);
            UIManager.FrmMain?.SetControlStates();
        }

        [GLib.ConnectBefore]
        private void OnFullscreenKeyPress(object sender, KeyPressEventArgs args)
        {
            var modifiers = Gdk.ModifierType.ControlMask | Gdk.ModifierType.Mod1Mask;
            if ((args.Event.State & modifiers) == modifiers && (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter))
            {
                args.RetVal = true;
                this.LeaveFullscreen();
            }
        }

        /// <summary>
        /// The session connects at the size the control got in its tab, so it waits for the
        /// first allocation.
        /// </summary>
        private void OnControlSizeAllocated(object sender, SizeAllocatedArgs args)
        {
            if (this.connectPending || this.closed || args.Allocation.Width <= 1 || args.Allocation.Height <= 1)
            {
                return;
            }

            this.connectPending = true;
            this.Control.SizeAllocated -= this.OnControlSizeAllocated;
            GLib.Idle.Add(() =>
            {
                if (!this.closed)
                {
                    this.Connect(UIResources.lblConnectingToX);
                }

                return false;
            });
        }
    }
}
