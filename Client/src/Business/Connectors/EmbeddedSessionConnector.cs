using System;
using Client.Views.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Business.Connectors
{
    /// <summary>
    /// Opens an entry in a new tab of the main window, in the session view its type has, and
    /// records it as opened; the view connects the session.
    /// </summary>
    public class EmbeddedSessionConnector : BaseConnector
    {
        private readonly Func<Connection, OpenConnectionMode, EmbeddedSessionView> createView;

        public EmbeddedSessionConnector(ConnectionTypeDescriptor descriptor, Func<Connection, OpenConnectionMode, EmbeddedSessionView> createView)
            : base(descriptor, true)
        {
            this.createView = createView;
        }

        /// <summary>
        /// How the entry was asked to open (the session view takes it into account).
        /// </summary>
        public OpenConnectionMode OpenConnectionMode { get; set; } = OpenConnectionMode.Embedded;

        public override ConnectionResult Connect(Connection connection)
        {
            var view = this.createView(connection, this.OpenConnectionMode);
            OpenedConnectionManager.Add(connection, true);
            EmbeddedViewManager.Open(view);
            return new EmbeddedConnectionResult(connection, view);
        }
    }
}
