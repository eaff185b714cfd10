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

        /// <summary>
        /// The variant of the entry type (e.g. the browser of a web entry); empty for most types.
        /// </summary>
        public string ConnectionSubType { get; set; }

        /// <summary>
        /// Whether the session opens in administration (console) mode.
        /// </summary>
        public bool Console { get; set; }

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        /// <summary>
        /// The session file the entry is started from, when it is kept in the data source.
        /// </summary>
        public string DataFileName { get; set; }

        public Guid DataSourceID { get; set; }

        /// <summary>
        /// The domain kept by entry types that have no section of their own for it (see
        /// ConnectionTypeDescriptor.GetHostDomain); read it through HostDomain.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Full backslash-separated path of the folder that holds the entry; for a group, its own
        /// path.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// The folder section: the computer a folder stands for, its connection string, ...
        /// </summary>
        public GroupDetailsConnection GroupDetails { get; set; } = new GroupDetailsConnection();

        public string GroupMain => this.Group ?? string.Empty;

        /// <summary>
        /// The text shown for a group: its own name rather than its full path.
        /// </summary>
        public string GroupNameFormatted => this.ConnectionType == ConnectionType.Container ? this.Name : this.GroupMain;

        /// <summary>
        /// The host of the entry, as its type descriptor reads and writes it.
        /// </summary>
        [XmlIgnore]
        public string Host
        {
            get { return ConnectionTypeManager.GetHost(this); }
            set { ConnectionTypeManager.SetHost(this, value); }
        }

        [XmlIgnore]
        public string HostDomain
        {
            get { return ConnectionTypeManager.GetHostDomain(this); }
            set { ConnectionTypeManager.SetHostDomain(this, value); }
        }

        [XmlIgnore]
        public string HostPassword
        {
            get { return ConnectionTypeManager.GetHostPassword(this); }
            set { ConnectionTypeManager.SetHostPassword(this, value); }
        }

        /// <summary>
        /// The port of the host; -1 or 0 when the entry names none.
        /// </summary>
        [XmlIgnore]
        public int HostPort
        {
            get { return ConnectionTypeManager.GetHostPort(this); }
            set { ConnectionTypeManager.SetHostPort(this, value); }
        }

        [XmlIgnore]
        public string HostUserName
        {
            get { return ConnectionTypeManager.GetHostUserName(this); }
            set { ConnectionTypeManager.SetHostUserName(this, value); }
        }

        public Guid ID { get; set; }

        public bool IsChild => this.Parent != null;

        [XmlIgnore]
        public IImage LargeImage => ImageManager.GetLargeImage(ImageManager.GetImageIndex(this));

        public string Name { get; set; }

        /// <summary>
        /// Whether the session opens in a tab of the main window rather than in its own window.
        /// </summary>
        public bool OpenEmbedded { get; set; }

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

        /// <summary>
        /// The password kept by entry types that have no section of their own for it (see
        /// ConnectionTypeDescriptor.GetHostPassword); read it through HostPassword.
        /// </summary>
        public string Password { get; set; }

        public RDPConnection RDP { get; set; } = new RDPConnection();

        /// <summary>
        /// The .rdp file the entry is started from, when it links to one.
        /// </summary>
        public string RDPFileName { get; set; }

        public RootConnection Root { get; set; } = new RootConnection();

        [XmlIgnore]
        public IImage SmallImage => ImageManager.GetSmallImage(ImageManager.GetImageIndex(this));

        /// <summary>
        /// The index of the way the entry type opens, among those its descriptor lists
        /// (ConnectionTypeDescriptor.GetSubModes).
        /// </summary>
        public int SubMode { get; set; }

        /// <summary>
        /// The host, with its port, kept by entry types that have no section of their own for it
        /// (see ConnectionTypeDescriptor.GetHost); read it through Host.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The user name kept by entry types that have no section of their own for it (see
        /// ConnectionTypeDescriptor.GetHostUserName); read it through HostUserName.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// A copy of the entry; the children are copied too when asked.
        /// </summary>
        public Connection Clone(bool cloneChildren = false, bool keepParent = false)
        {
            var clone = (Connection)this.MemberwiseClone();
            clone.DataEntry = this.DataEntry?.Clone();
            clone.GroupDetails = this.GroupDetails?.Clone();
            clone.RDP = this.RDP?.Clone();
            clone.Root = this.Root?.Clone();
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
