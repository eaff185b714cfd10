using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The add-on section of an entry: the settings of the add-on that handles it, kept as the
    /// add-on's own text.
    /// </summary>
    [Serializable]
    public class AddOnConnection
    {
        /// <summary>
        /// The add-on's settings for the entry, as the add-on wrote them; never null.
        /// </summary>
        public string Properties { get; set; } = string.Empty;

        public AddOnConnection Clone()
        {
            return (AddOnConnection)this.MemberwiseClone();
        }
    }
}
