using System;
using System.Data;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The recording of one logged session: its segments summed into one episode.
    /// </summary>
    public class SessionRecordingEpisodeEntity
    {
        public Guid ConnectionID { get; set; }

        public Guid ConnectionLogID { get; set; }

        public DateTime? CreationDate { get; set; }

        /// <summary>
        /// The sum of the segments' durations.
        /// </summary>
        public long Duration { get; set; }

        public int RecordingType { get; set; }

        public void FromDataRow(DataRow row)
        {
            this.ConnectionID = row.GetGuidField("ConnectionID");
            this.ConnectionLogID = row.GetGuidField("ConnectionLogID");
            this.RecordingType = row.GetIntField("RecordingType");
            this.CreationDate = row.GetDateTimeField("CreationDate");
            var duration = row.GetField("Duration");
            this.Duration = duration == null ? 0 : Convert.ToInt64(duration);
        }
    }
}
