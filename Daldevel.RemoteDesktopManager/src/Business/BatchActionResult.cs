using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The outcome of a batch action on one entry.
    /// </summary>
    public class BatchActionResult
    {
        public Guid ConnectionId { get; set; }

        public BatchActionResultStatus Status { get; set; }
    }
}
