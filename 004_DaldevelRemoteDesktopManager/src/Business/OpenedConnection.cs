using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A session that is open now: one the program opened (ConnectionID names its entry) or a
    /// running external client found by its process (ConnectionID is empty).
    /// </summary>
    public class OpenedConnection
    {
        public Guid ConnectionID { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The entry name, or the window title of an external client.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The process of an external client; 0 when there is none.
        /// </summary>
        public int ProcessID { get; set; }

        public string ProcessName { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
