using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A tag of entries, and whether it is set (on the entry being edited, or on the export).
    /// </summary>
    [Serializable]
    public class Keyword
    {
        public Keyword()
        {
        }

        public Keyword(string value, bool enabled)
        {
            this.Value = value;
            this.Enabled = enabled;
        }

        public bool Enabled { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
