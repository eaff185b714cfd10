namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A preset variant of an entry type, offered beside the type when a new entry is made (e.g.
    /// the native SSH shell of a terminal entry, or a given external client for FTP entries).
    /// Apply writes the preset into the new entry.
    /// </summary>
    public class ConnectionSubTemplateDescriptor
    {
        public ConnectionSubTemplateDescriptor(string subTemplateId, string name, bool isDeprecated)
        {
            this.SubTemplateId = subTemplateId;
            this.Name = name;
            this.IsDeprecated = isDeprecated;
        }

        public ConnectionSubTemplateDescriptor(string subTemplateId, string name, ConnectionSubTemplateMode mode, bool isDeprecated)
            : this(subTemplateId, name, isDeprecated)
        {
            this.Mode = mode;
        }

        /// <summary>
        /// A deprecated variant is kept for existing entries but not offered for new ones.
        /// </summary>
        public bool IsDeprecated { get; }

        /// <summary>
        /// The sub mode the variant opens with; null when it keeps the entry's.
        /// </summary>
        public ConnectionSubTemplateMode? Mode { get; }

        public string Name { get; }

        public string SubTemplateId { get; }

        /// <summary>
        /// Sets the entry's sub mode to the variant's mode, when it has one; subclasses call this
        /// first, then write their own preset values.
        /// </summary>
        public virtual void Apply(Connection connection)
        {
            if (connection == null || !this.Mode.HasValue)
            {
                return;
            }

            connection.SubMode = (int)this.Mode.Value;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
