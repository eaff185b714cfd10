using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a data source: a session, a group, a data entry, a credential, a document, ...
    /// Its type-specific settings live in the sections below; the entry type descriptors read and
    /// write them.
    /// </summary>
    [Serializable]
    public class Connection
    {
        private List<Connection> children = new List<Connection>();

        public Connection()
        {
            this.ID = Guid.NewGuid();
        }

        public bool AllowPasswordVariable { get; set; } = true;

        [XmlIgnore]
        public List<Connection> Children
        {
            get { return this.children; }
            set { this.children = value ?? new List<Connection>(); }
        }

        public ConnectionType ConnectionType { get; set; }

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        public Guid DataSourceID { get; set; }

        /// <summary>
        /// Full backslash-separated path of the folder that holds the entry; for a group, its own
        /// path.
        /// </summary>
        public string Group { get; set; }

        public string GroupMain => this.Group ?? string.Empty;

        /// <summary>
        /// The text shown for a group: its own name rather than its full path.
        /// </summary>
        public string GroupNameFormatted => this.ConnectionType == ConnectionType.Container ? this.Name : this.GroupMain;

        public Guid ID { get; set; }

        public bool IsChild => this.Parent != null;

        [XmlIgnore]
        public IImage LargeImage => ImageManager.GetLargeImage(ImageManager.GetImageIndex(this));

        public string Name { get; set; }

        [XmlIgnore]
        public Connection Parent { get; set; }

        /// <summary>
        /// Path of the folder above the group; empty at the root.
        /// </summary>
        public string ParentGroupName
        {
            get
            {
                var index = this.GroupMain.LastIndexOf('\\');
                return index < 0 ? string.Empty : this.GroupMain.Substring(0, index);
            }
        }

        [XmlIgnore]
        public IImage SmallImage => ImageManager.GetSmallImage(ImageManager.GetImageIndex(this));

        /// <summary>
        /// A copy of the entry; the children are copied too when asked.
        /// </summary>
        public Connection Clone(bool cloneChildren = false, bool keepParent = false)
        {
            var clone = (Connection)this.MemberwiseClone();
            clone.DataEntry = this.DataEntry?.Clone();
            clone.children = cloneChildren ? this.children.Select(c => c.Clone(true)).ToList() : new List<Connection>(this.children);
            clone.Parent = keepParent ? this.Parent : null;
            return clone;
        }

        /// <summary>
        /// Whether this entry stands for the given remote application; an empty name stands for
        /// the entry itself.
        /// </summary>
        public bool IsRemoteApp(string remoteAppName)
        {
            return string.IsNullOrEmpty(remoteAppName);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
