using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One saved segment of a session recording, as named attributes (ConnectionLogID,
    /// RecordingType, FileSize, ...).
    /// </summary>
    public class SessionRecordingInfo
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        /// <summary>
        /// The attribute's value; null when it was not set.
        /// </summary>
        public string GetAttribute(string name)
        {
            return this.attributes.TryGetValue(name, out var value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            this.attributes[name] = value;
        }
    }
}
