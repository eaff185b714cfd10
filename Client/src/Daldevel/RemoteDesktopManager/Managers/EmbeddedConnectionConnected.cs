using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// An immutable snapshot of a session opened in the application's window; every value is fixed
    /// by the constructor.
    /// </summary>
    public class EmbeddedConnectionConnected : IEmbeddedConnectionConnected
    {
        public EmbeddedConnectionConnected(Connection connection, bool isConnected, DateTime startTime, string title,OpenConnectionMode openConnectionMode)
        {
            this.Connection = connection;
            this.IsConnected = isConnected;
            this.StartTime = startTime;
            this.Title = title;
            this.OpenConnectionMode = openConnectionMode;
            // -1 marks that the session has no list position yet; every instance starts with it
            // and the getter-only property means it never changes after construction.
            this.Index = -1;
            // Always true here, so code reading IEmbeddedConnectionConnected can rely on an
            // embedded view existing.
            this.HasEmbeddedView = true;
        }

        public Connection Connection { get; }

        public bool HasEmbeddedView { get; }

        public int Index { get; }

        public bool IsConnected { get; }

        public OpenConnectionMode OpenConnectionMode { get; }

        public DateTime StartTime { get; }

        public string Title { get; }
     }
} 
