using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The criteria of a search for session recordings.
    /// </summary>
    public class SessionRecordingFilter
    {
        public Guid? ConnectionID { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? StartDate { get; set; }
    }
}
