using System;
using System.Diagnostics;
using System.Linq;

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

        /// <summary>
        /// Ends the session: closes the tab that shows the entry, or asks the external client's
        /// process to close its window.
        /// </summary>
        public void Close()
        {
            var connection = this.ConnectionID == Guid.Empty ? null : Managers.OpenedConnectionManager.Connections.FirstOrDefault(c => c.ID == this.ConnectionID);
            if (Kernel.EmbeddedViewService.GetEmbeddedView(connection) is Forms.IForm form)
            {
                Kernel.EmbeddedViewService.Close(form);
                return;
            }

            if (this.ProcessID <= 0)
            {
                return;
            }

            try
            {
                using (var process = Process.GetProcessById(this.ProcessID))
                {
                    process.CloseMainWindow();
                }
            }
            catch (ArgumentException)
            {
                // The process has already ended.
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
