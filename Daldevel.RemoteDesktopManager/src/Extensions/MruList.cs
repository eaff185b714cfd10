using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Extensions
{
    /// <summary>
    /// The last texts entered (newest first, at most 10), kept in the option extension.
    /// </summary>
    [Serializable]
    public class MruList
    {
        public List<string> Items { get; set; } = new List<string>();

        [XmlIgnore]
        public string First => this.Items.Count > 0 ? this.Items[0] : null;

        /// <summary>
        /// Puts the text first, removing its earlier place.
        /// </summary>
        public void Add(string item)
        {
            this.Items.Remove(item);
            this.Items.Insert(0, item);
            if (this.Items.Count > 10)
            {
                this.Items.RemoveAt(10);
            }
        }
    }
}
