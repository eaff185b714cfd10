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
        private ConnectionDisplayMode? displayMode;

        private List<Connection> children = new List<Connection>();

        public Connection()
        {
            this.ID = Guid.NewGuid();
        }

        public AddOnConnection AddOn { get; set; } = new AddOnConnection();

        public bool AllowPasswordVariable { get; set; } = true;

        /// <summary>
        /// Other names of the entry's host (aliases, addresses) shown beside it and matched by the
        /// search.
        /// </summary>
        public string[] AlternateHostList { get; set; } = new string[0];

        public BeyondTrustPasswordSafeConsoleConnection BeyondTrustPasswordSafeConsole { get; set; } = new BeyondTrustPasswordSafeConsoleConnection();

        [XmlIgnore]
        public List<Connection> Children
        {
            get { return this.children; }
            set { this.children = value ?? new List<Connection>(); }
        }

        /// <summary>
        /// The sub-entries as the data source keeps them, inside their parent entry; reading them
        /// back makes this entry their Parent.
        /// </summary>
        [XmlArray("SubConnections")]
        [XmlArrayItem("Connection")]
        public Connection[] SubConnections
        {
            get { return this.children.ToArray(); }
            set
            {
                this.children = new List<Connection>(value ?? new Connection[0]);
                foreach (var child in this.children)
                {
                    child.Parent = this;
                }
            }
        }

        public bool ShouldSerializeSubConnections()
        {
            return this.children.Count > 0;
        }

        public CitrixConnection Citrix { get; set; } = new CitrixConnection();

        public CmdConnection Cmd { get; set; } = new CmdConnection();

        /// <summary>
        /// The command a command line entry runs.
        /// </summary>
        public string CommandLine { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The variant of the entry type (e.g. the browser of a web entry); empty for most types.
        /// </summary>
        public string ConnectionSubType { get; set; }

        /// <summary>
        /// Whether the session opens in administration (console) mode.
        /// </summary>
        public bool Console { get; set; }

        /// <summary>
        /// The ID of the entry (or the fixed ID of a special choice) the credentials are taken from.
        /// </summary>
        public string CredentialConnectionID { get; set; }

        /// <summary>
        /// The full name (see NameFull) of the entry the credentials are taken from, when
        /// CredentialConnectionID links to another entry; it finds that entry again in the
        /// settings.
        /// </summary>
        public string CredentialConnectionSavedPath { get; set; }

        /// <summary>
        /// The folder the credential picker lists, when the credential is chosen at connect time.
        /// </summary>
        public string CredentialConnectionGroup { get; set; }

        /// <summary>
        /// The text shown for CredentialDynamicValue (e.g. the name of the chosen vault item).
        /// </summary>
        public string CredentialDynamicDescription { get; set; }

        /// <summary>
        /// The name searched in the private vault for the entry's credentials.
        /// </summary>
        public string CredentialPrivateVaultSearchString { get; set; }

        /// <summary>
        /// The value that picks the credentials within CredentialConnectionID (e.g. an entry name).
        /// </summary>
        public string CredentialDynamicValue { get; set; }

        /// <summary>
        /// When the entry was created; null when the data source does not say.
        /// </summary>
        public DateTime? CreationDateTime { get; set; }

        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        public DamewareConnection Dameware { get; set; } = new DamewareConnection();

        /// <summary>
        /// The session file the entry is started from, when it is kept in the data source.
        /// </summary>
        public string DataFileName { get; set; }

        /// <summary>
        /// The section shared by database and data report entries.
        /// </summary>
        public DataReportConnection DataReport { get; set; } = new DataReportConnection();

        public Guid DataSourceID { get; set; }

        /// <summary>
        /// The description as plain text (DescriptionMode Default).
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Which of Description, DescriptionRtf and DescriptionUrl holds the description.
        /// </summary>
        public DescriptionMode DescriptionMode { get; set; }

        /// <summary>
        /// The description as formatted (RTF) text (DescriptionMode Rtf).
        /// </summary>
        public string DescriptionRtf { get; set; }

        /// <summary>
        /// The address of a page that describes the entry (DescriptionMode Url).
        /// </summary>
        public string DescriptionUrl { get; set; }

        /// <summary>
        /// DescriptionUrl ready to be opened as a link: trimmed, with "http://" in front when it
        /// names no scheme; empty when there is none.
        /// </summary>
        [XmlIgnore]
        public string DescriptionUrlFormatted
        {
            get
            {
                var url = this.DescriptionUrl?.Trim();
                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }

                return url.Contains("://") || url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url : "http://" + url;
            }
        }

        public DeskRollConnection DeskRoll { get; set; } = new DeskRollConnection();

        /// <summary>
        /// The domain kept by entry types that have no section of their own for it (see
        /// ConnectionTypeDescriptor.GetHostDomain); read it through HostDomain. It is the domain
        /// of the entry's Credentials section, so a credential entry keeps it there too.
        /// </summary>
        [XmlIgnore]
        public string Domain
        {
            get { return this.Credentials?.Domain; }
            set { this.EnsureCredentials().Domain = value; }
        }

        /// <summary>
        /// Where the session shows. Setting it decides OpenEmbedded (Static and Undocked open the
        /// session inside the program); an entry that never set it reads it from OpenEmbedded.
        /// </summary>
        public ConnectionDisplayMode DisplayMode
        {
            get { return this.displayMode ?? (this.OpenEmbedded ? ConnectionDisplayMode.Static : ConnectionDisplayMode.External); }
            set
            {
                this.displayMode = value;
                this.OpenEmbedded = value == ConnectionDisplayMode.Static || value == ConnectionDisplayMode.Undocked;
            }
        }

        /// <summary>
        /// The monitor a session in a window of its own is shown on.
        /// </summary>
        public DisplayMonitor DisplayMonitor { get; set; }

        public DocumentConnection Document { get; set; } = new DocumentConnection();

        public DropBoxConnection DropBox { get; set; } = new DropBoxConnection();

        public S3Connection S3 { get; set; } = new S3Connection();

        public ConnectionEvents Events { get; set; } = new ConnectionEvents();

        public FtpConnection Ftp { get; set; } = new FtpConnection();

        /// <summary>
        /// The section of Google Drive and Google Cloud entries.
        /// </summary>
        public GoogleDriveConnection GoogleDrive { get; set; } = new GoogleDriveConnection();

        public GotoAssistConnection GotoAssist { get; set; } = new GotoAssistConnection();

        /// <summary>
        /// Full backslash-separated path of the folder that holds the entry; for a group, its own
        /// path.
        /// </summary>
        public string Group { get; set; } = string.Empty;

        /// <summary>
        /// The folder section: the computer a folder stands for, its connection string, ...
        /// </summary>
        public GroupDetailsConnection GroupDetails { get; set; } = new GroupDetailsConnection();

        public string GroupMain => this.Group ?? string.Empty;

        /// <summary>
        /// The folders the entry is in: its folder, or none at the root.
        /// </summary>
        [XmlIgnore]
        public string[] Groups => string.IsNullOrEmpty(this.Group) ? new string[0] : new[] { this.Group };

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

        /// <summary>
        /// Whether the entry has an image of its own (kept by the data source, identified by
        /// ImageMD5) rather than the icon of its type.
        /// </summary>
        public bool HasImage { get; set; }

        public HostDetailsConnection HostDetails { get; set; } = new HostDetailsConnection();

        [XmlIgnore]
        public string HostDomain
        {
            get { return ConnectionTypeManager.GetHostDomain(this); }
            set { ConnectionTypeManager.SetHostDomain(this, value); }
        }

        /// <summary>
        /// The IP address of the host: the host itself when it is one, else what it resolves to;
        /// empty when there is no host or it does not resolve.
        /// </summary>
        [XmlIgnore]
        public string HostIP
        {
            get
            {
                var host = this.Host;
                if (string.IsNullOrEmpty(host))
                {
                    return string.Empty;
                }

                return Kernel.PingService.ResolveHostIP(host) ?? string.Empty;
            }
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

        /// <summary>
        /// The host with its port, as its type descriptor gives it.
        /// </summary>
        [XmlIgnore]
        public string HostWithPort => ConnectionTypeManager.GetHostWithPort(this);

        public string GetHostDomain(bool resolving) => ConnectionTypeManager.GetHostDomain(this, resolving);

        public string GetHostPassword(bool resolving) => ConnectionTypeManager.GetHostPassword(this, resolving);

        public string GetHostUserName(bool resolving) => ConnectionTypeManager.GetHostUserName(this, resolving);

        public HpRGSConnection HpRGS { get; set; } = new HpRGSConnection();

        public HyperVConnection HyperV { get; set; } = new HyperVConnection();

        public IDracConnection IDrac { get; set; } = new IDracConnection();

        public ILOConnection ILO { get; set; } = new ILOConnection();

        /// <summary>
        /// The MD5 hash of the entry's own image (see HasImage); empty when it has none.
        /// </summary>
        public string ImageMD5 { get; set; }

        /// <summary>
        /// The name of the library image the entry shows instead of its type's icon (e.g.
        /// "ServerBlue", see CustomImageManager); empty for the type's icon.
        /// </summary>
        public string ImageName { get; set; }

        public Guid ID { get; set; }

        public IntelConnection Intel { get; set; } = new IntelConnection();

        public InventoryReportConnection InventoryReport { get; set; } = new InventoryReportConnection();

        public bool IsChild => this.Parent != null;

        /// <summary>
        /// Whether the entry belongs to the user's private vault rather than to the shared data
        /// source; set when the private vault loads it.
        /// </summary>
        [XmlIgnore]
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Whether the entry's expiration date (MetaInformation.Expiration) has passed.
        /// </summary>
        [XmlIgnore]
        public bool IsExpired => this.MetaInformation?.Expiration != null && this.MetaInformation.Expiration.Value < DateTime.Now;

        /// <summary>
        /// Whether the renewal date of the software licence the entry holds
        /// (DataEntry.SoftwareExpiration) has passed.
        /// </summary>
        [XmlIgnore]
        public bool IsExpiredSoftwareRenewal => this.DataEntry?.SoftwareExpiration != null && this.DataEntry.SoftwareExpiration.Value < DateTime.Now;

        /// <summary>
        /// Whether the hardware warranty of the machine the entry stands for
        /// (MetaInformation.Warranty) has ended.
        /// </summary>
        [XmlIgnore]
        public bool IsExpiredWarranty => this.MetaInformation?.Warranty != null && this.MetaInformation.Warranty.Value < DateTime.Now;

        /// <summary>
        /// Whether and through which jump entry the entry reaches its host.
        /// </summary>
        public JumpConnection Jump { get; set; } = new JumpConnection();

        public JumpCommandConnection JumpCommand { get; set; } = new JumpCommandConnection();

        [XmlIgnore]
        public IImage LargeImage => ImageManager.GetLargeImage(ImageManager.GetImageIndex(this));

        /// <summary>
        /// Facts about the account and the machine the entry stands for (e-mail, UPN, ...).
        /// </summary>
        public ConnectionMetaInformation MetaInformation { get; set; } = new ConnectionMetaInformation();

        public string Name { get; set; }

        /// <summary>
        /// The entry's full name: its folder path and its name ("Servers\Web\Build box"); a folder's
        /// own path.
        /// </summary>
        [XmlIgnore]
        public string NameFull
        {
            get
            {
                if (this.ConnectionType == ConnectionType.Group || this.ConnectionType == ConnectionType.Container)
                {
                    return string.IsNullOrEmpty(this.Group) ? this.Name : this.Group;
                }

                return string.IsNullOrEmpty(this.Group) ? this.Name : this.Group + "\\" + this.Name;
            }
        }

        /// <summary>
        /// The private vault entry the credentials come from (for the fixed IDs of the private
        /// vault choices in CredentialConnectionID).
        /// </summary>
        public string PersonalConnectionID { get; set; }

        /// <summary>
        /// The name with its $VARIABLES$ resolved against the entry (passwords left as they are),
        /// as the name is shown.
        /// </summary>
        [XmlIgnore]
        public string NameExpanded => VariableManager.ReplaceVariables(this.Name, this, 0, false);

        /// <summary>
        /// The name shown for the entry in lists: a sub-entry is shown under its parent
        /// ("Parent\Child").
        /// </summary>
        [XmlIgnore]
        public string NameFormatted => this.Parent != null ? this.Parent.Name + "\\" + this.Name : this.Name;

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
        /// ConnectionTypeDescriptor.GetHostPassword); read it through HostPassword. It is the
        /// password of the entry's Credentials section, so a credential entry keeps it there too.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return this.Credentials?.Password; }
            set { this.EnsureCredentials().Password = value; }
        }

        /// <summary>
        /// The ID of the entry the private key is taken from (see the key type of the entry's
        /// section).
        /// </summary>
        public string PrivateKeyConnectionID { get; set; }

        public PuttyConnection Putty { get; set; } = new PuttyConnection();

        /// <summary>
        /// The proxy tunnel an entry of type ProxyTunnel opens.
        /// </summary>
        public ProxyTunnelConnection ProxyTunnel { get; set; } = new ProxyTunnelConnection();

        public ProxyServerConnection ProxyServer { get; set; } = new ProxyServerConnection();

        /// <summary>
        /// The text typed in the quick connect box that opened the entry ($QUICK_CONNECT$); not
        /// kept.
        /// </summary>
        [XmlIgnore]
        public string QuickConnectValue { get; set; }

        public RadminConnection Radmin { get; set; } = new RadminConnection();

        public RDPConnection RDP { get; set; } = new RDPConnection();

        /// <summary>
        /// The program an RDP session starts instead of the remote desktop's shell; empty for
        /// the desktop.
        /// </summary>
        public string AlternateShell { get; set; }

        /// <summary>
        /// What an RDP session does with a server certificate it can't verify.
        /// </summary>
        public AuthentificationLevel AuthentificationLevel { get; set; }

        /// <summary>
        /// Whether an embedded session reconnects by itself after it was cut off.
        /// </summary>
        public bool AutoReconnection { get; set; }

        /// <summary>
        /// Whether the RDP session keeps the remote desktop's composition (transparency,
        /// animations).
        /// </summary>
        public bool DesktopComposition { get; set; }

        public bool DisableBitmapCache { get; set; }

        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnims { get; set; }

        public bool DisableThemes { get; set; }

        public bool DisableWallpaper { get; set; }

        /// <summary>
        /// Whether the RDP session smooths the remote desktop's fonts.
        /// </summary>
        public bool FontSmoothing { get; set; }

        /// <summary>
        /// Whether the RDP session asks for the credentials each time it opens.
        /// </summary>
        public bool PromptCredentials { get; set; }

        /// <summary>
        /// The height of the remote desktop when the entry's ScreenSize is Inherited.
        /// </summary>
        public int RdpScreenHeight { get; set; } = 768;

        /// <summary>
        /// The width of the remote desktop when the entry's ScreenSize is Inherited.
        /// </summary>
        public int RdpScreenWidth { get; set; } = 1024;

        /// <summary>
        /// The colour depth of the RDP session.
        /// </summary>
        public ScreenColor ScreenColor { get; set; }

        /// <summary>
        /// The size of the remote desktop the RDP session asks for.
        /// </summary>
        public ScreenSize ScreenSize { get; set; }

        /// <summary>
        /// The folder AlternateShell starts in.
        /// </summary>
        public string ShellWorkingDirectory { get; set; }

        /// <summary>
        /// Where the sound of the RDP session plays.
        /// </summary>
        public SoundHook SoundHook { get; set; }

        /// <summary>
        /// Whether the clipboard is shared with the remote computer.
        /// </summary>
        public bool UsesClipboard { get; set; } = true;

        /// <summary>
        /// Whether local drives are redirected (see RDPConnection.RedirectRootMac and the like).
        /// </summary>
        public bool UsesHardDrives { get; set; }

        public bool UsesPrinters { get; set; }

        public bool UsesSerialPorts { get; set; }

        public bool UsesSmartDevices { get; set; }

        /// <summary>
        /// The .rdp file the entry is started from, when it links to one.
        /// </summary>
        public string RDPFileName { get; set; }

        public RemoteCommandConnection RemoteCommand { get; set; } = new RemoteCommandConnection();

        public RemoteAssistanceConnection RemoteAssistance { get; set; } = new RemoteAssistanceConnection();

        public RootConnection Root { get; set; } = new RootConnection();

        public ScreenConnectConnection ScreenConnect { get; set; } = new ScreenConnectConnection();

        [XmlIgnore]
        public IImage SmallImage => ImageManager.GetSmallImage(ImageManager.GetImageIndex(this));

        public SpiceworksConnection Spiceworks { get; set; } = new SpiceworksConnection();

        public SplunkConnection Splunk { get; set; } = new SplunkConnection();

        /// <summary>
        /// The index of the way the entry type opens, among those its descriptor lists
        /// (ConnectionTypeDescriptor.GetSubModes).
        /// </summary>
        public int SubMode { get; set; }

        /// <summary>
        /// How the user name is written when it is sent.
        /// </summary>
        public ConnectionUserNameFormat UserNameFormat { get; set; }

        /// <summary>
        /// The name of the entry's SVG icon: the library image it picked (ImageName), else the
        /// icon of its entry type; empty when neither is known.
        /// </summary>
        [XmlIgnore]
        public string SvgName => !string.IsNullOrEmpty(this.ImageName) ? this.ImageName : ConnectionTypeManager.GetDescriptor(this)?.SvgName ?? string.Empty;

        public SyncConnection Sync { get; set; } = new SyncConnection();

        public TeamViewerConsoleConnection TeamViewerConsole { get; set; } = new TeamViewerConsoleConnection();

        public TerminalConnection Terminal { get; set; } = new TerminalConnection();

        /// <summary>
        /// The credentials the entry's tools run with.
        /// </summary>
        public ToolsConnection Tools { get; set; } = new ToolsConnection();

        /// <summary>
        /// Whether an embedded session shows in a window of its own, out of the tabs.
        /// </summary>
        public bool Undocked { get; set; }

        /// <summary>
        /// When the entry was last saved; null when the data source does not say.
        /// </summary>
        public DateTime? UpdateDateTime { get; set; }

        /// <summary>
        /// The host, with its port, kept by entry types that have no section of their own for it
        /// (see ConnectionTypeDescriptor.GetHost); read it through Host.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The user name kept by entry types that have no section of their own for it (see
        /// ConnectionTypeDescriptor.GetHostUserName); read it through HostUserName. It is the user
        /// name of the entry's Credentials section, so a credential entry keeps it there too.
        /// </summary>
        [XmlIgnore]
        public string UserName
        {
            get { return this.Credentials?.UserName; }
            set { this.EnsureCredentials().UserName = value; }
        }

        public VMRCConnection VMRC { get; set; } = new VMRCConnection();

        public VNCConnection VNC { get; set; } = new VNCConnection();

        /// <summary>
        /// The VPN opened before the entry and the credentials it signs in with.
        /// </summary>
        public VPNConnection VPN { get; set; } = new VPNConnection();

        /// <summary>
        /// The broadcast address the Wake-on-LAN packet of the entry's computer is sent to; empty
        /// for the default one.
        /// </summary>
        public string WakeOnLANBroadcastIPAddress { get; set; } = string.Empty;

        /// <summary>
        /// The UDP port the Wake-on-LAN packet is sent to (7, echo, by default).
        /// </summary>
        public int WakeOnLANPort { get; set; } = 7;

        /// <summary>
        /// Whether the entry's session is shown (False: a tunnel opened in the background for
        /// another entry); Default shows it.
        /// </summary>
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;

        public WebConnection Web { get; set; } = new WebConnection();

        /// <summary>
        /// The address a web entry opens; the web type descriptor reads its host and port from it.
        /// </summary>
        public string WebBrowserUrl { get; set; }

        public string WebBrowserUrlMain => this.WebBrowserUrl ?? string.Empty;

        public WebDavConnection WebDav { get; set; } = new WebDavConnection();

        public WindowsVirtualPCConnection WindowsVirtualPC { get; set; } = new WindowsVirtualPCConnection();

        public XenServerConnection XenServer { get; set; } = new XenServerConnection();

        public XWindowConnection XWindow { get; set; } = new XWindowConnection();

        /// <summary>
        /// The entry's web side as one web section: a web data entry's own web fields (credentials,
        /// equivalent addresses) with the one-time code settings of its Web section; the Web
        /// section itself for the other entries.
        /// </summary>
        public WebConnection AsWebConnection()
        {
            var web = this.Web ?? new WebConnection();
            if (this.ConnectionType != ConnectionType.DataEntry || this.DataEntry == null)
            {
                return web;
            }

            var view = web.Clone();
            view.UserName = this.DataEntry.WebUserName;
            view.Password = this.DataEntry.WebPassword;
            view.Domain = this.DataEntry.WebDomain;
            view.EquivalentUrlItems = this.DataEntry.EquivalentUrlItems;
            return view;
        }

        /// <summary>
        /// The entry's type as the user reads it (its descriptor's name).
        /// </summary>
        [XmlIgnore]
        public string ConnectionTypeName => Kernel.ConnectionTypeService.GetTypeName(this);

        /// <summary>
        /// The host the entry opens, as its type gives it.
        /// </summary>
        [XmlIgnore]
        public string HostExpanded => Kernel.ConnectionTypeService.GetHost(this);

        /// <summary>
        /// What a data source's incremental load does with the entry read (a deletion).
        /// </summary>
        [XmlIgnore]
        public IntelligentCacheAction IntelligentCacheAction { get; set; }

        /// <summary>
        /// Whether the entry was read from a vault other than the one shown of the current data
        /// source (e.g. found by a search across vaults).
        /// </summary>
        [XmlIgnore]
        public bool IsExternalRepository => !string.IsNullOrEmpty(this.RepositoryID) && !RepositoryManager.IsCurrentRepository(Kernel.DataSourceService.DataSource?.ID ?? Guid.Empty, this.RepositoryID);

        /// <summary>
        /// Whether the entry is a folder closed to all but the members of its security group.
        /// </summary>
        [XmlIgnore]
        public bool IsSecureGroup => (this.ConnectionType == ConnectionType.Group || this.ConnectionType == ConnectionType.Container) && this.SecurityGroup != Guid.Empty;

        /// <summary>
        /// Whether the entry is a template to make entries from.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsTemplate { get; set; }

        /// <summary>
        /// Whether the entry's permissions changed since it was read (a database data source
        /// then tells the other users).
        /// </summary>
        [XmlIgnore]
        public bool PermissionChanged { get; set; }

        /// <summary>
        /// The vault the entry was read from, when the data source has vaults.
        /// </summary>
        [XmlIgnore]
        public string RepositoryID { get; set; }

        public ConnectionSecurity Security { get; set; } = new ConnectionSecurity();

        /// <summary>
        /// The security group the entry belongs to; empty for none.
        /// </summary>
        public Guid SecurityGroup { get; set; }

        /// <summary>
        /// The XML form the entry is written in.
        /// </summary>
        [XmlIgnore]
        public SerializationMode SerializationMode { get; set; }

        /// <summary>
        /// Whether the entry is a template shared by all vaults.
        /// </summary>
        [XmlIgnore]
        public bool SharedTemplate { get; set; }

        /// <summary>
        /// A new root entry of a data source (the entry that holds the settings of the whole
        /// tree).
        /// </summary>
        public static Connection CreateRoot()
        {
            return new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.MetaSafeRoot, Name = RootConnectionManager.DEFAULT_ROOT_NAME };
        }

        public bool ShouldSerializeSecurity()
        {
            return this.Security != null && this.Security.RoleOverride != SecurityRoleOverride.Default;
        }

        public bool ShouldSerializeSecurityGroup()
        {
            return this.SecurityGroup != Guid.Empty;
        }

        /// <summary>
        /// A copy of the entry; the children are copied too when asked.
        /// </summary>
        public Connection Clone(bool cloneChildren = false, bool keepParent = false)
        {
            var clone = (Connection)this.MemberwiseClone();
            clone.AlternateHostList = (string[])this.AlternateHostList?.Clone();
            clone.AddOn = this.AddOn?.Clone();
            clone.BeyondTrustPasswordSafeConsole = this.BeyondTrustPasswordSafeConsole?.Clone();
            clone.Citrix = this.Citrix?.Clone();
            clone.Cmd = this.Cmd?.Clone();
            clone.Credentials = this.Credentials?.Clone();
            clone.Dameware = this.Dameware?.Clone();
            clone.DataEntry = this.DataEntry?.Clone();
            clone.DataReport = this.DataReport?.Clone();
            clone.DeskRoll = this.DeskRoll?.Clone();
            clone.Document = this.Document?.Clone();
            clone.DropBox = this.DropBox?.Clone();
            clone.S3 = this.S3?.Clone();
            clone.Events = this.Events?.Clone();
            clone.Ftp = this.Ftp?.Clone();
            clone.GoogleDrive = this.GoogleDrive?.Clone();
            clone.GotoAssist = this.GotoAssist?.Clone();
            clone.GroupDetails = this.GroupDetails?.Clone();
            clone.HostDetails = this.HostDetails?.Clone();
            clone.HpRGS = this.HpRGS?.Clone();
            clone.HyperV = this.HyperV?.Clone();
            clone.IDrac = this.IDrac?.Clone();
            clone.ILO = this.ILO?.Clone();
            clone.Intel = this.Intel?.Clone();
            clone.InventoryReport = this.InventoryReport?.Clone();
            clone.Jump = this.Jump?.Clone();
            clone.JumpCommand = this.JumpCommand?.Clone();
            clone.MetaInformation = this.MetaInformation?.Clone();
            clone.Putty = this.Putty?.Clone();
            clone.ProxyServer = this.ProxyServer?.Clone();
            clone.Radmin = this.Radmin?.Clone();
            clone.RDP = this.RDP?.Clone();
            clone.RemoteCommand = this.RemoteCommand?.Clone();
            clone.RemoteAssistance = this.RemoteAssistance?.Clone();
            clone.Root = this.Root?.Clone();
            clone.ScreenConnect = this.ScreenConnect?.Clone();
            clone.Spiceworks = this.Spiceworks?.Clone();
            clone.Splunk = this.Splunk?.Clone();
            clone.Sync = this.Sync?.Clone();
            clone.TeamViewerConsole = this.TeamViewerConsole?.Clone();
            clone.Terminal = this.Terminal?.Clone();
            clone.Tools = this.Tools?.Clone();
            clone.VMRC = this.VMRC?.Clone();
            clone.VNC = this.VNC?.Clone();
            clone.VPN = this.VPN?.Clone();
            clone.ProxyTunnel = this.ProxyTunnel?.Clone();
            clone.Web = this.Web?.Clone();
            clone.WebDav = this.WebDav?.Clone();
            clone.WindowsVirtualPC = this.WindowsVirtualPC?.Clone();
            clone.XenServer = this.XenServer?.Clone();
            clone.XWindow = this.XWindow?.Clone();
            clone.children = cloneChildren ? this.children.Select(c => c.Clone(true)).ToList() : new List<Connection>(this.children);
            clone.Parent = keepParent ? this.Parent : null;
            return clone;
        }

        /// <summary>
        /// Removes every credential of the entry: its link to a credential entry (and the item
        /// chosen in it), its private vault link and the credentials it keeps itself.
        /// </summary>
        public void ClearCredential()
        {
            this.CredentialConnectionID = string.Empty;
            this.CredentialDynamicValue = string.Empty;
            this.CredentialDynamicDescription = string.Empty;
            this.PersonalConnectionID = string.Empty;
            this.HostUserName = string.Empty;
            this.HostDomain = string.Empty;
            this.HostPassword = string.Empty;
            this.Credentials = new CredentialsConnection();
        }

        /// <summary>
        /// A working copy of the entry: same ID and parent, its sections copied, so it can be
        /// changed (overrides applied, credentials prepared) without touching the stored entry.
        /// </summary>
        /// <summary>
        /// Whether the server the entry opens has the role: a Hyper-V host is an RDP entry of the
        /// Hyper-V kind.
        /// </summary>
        public bool IsOfServerRole(ServerFeatureRole role)
        {
            switch (role)
            {
                case ServerFeatureRole.HyperV:
                    return this.ConnectionType == ConnectionType.RDPConfigured && this.RDP?.RDPType == RDPType.HyperV;
                default:
                    return false;
            }
        }

        public Connection Copy()
        {
            return this.Clone(false, true);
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

        private CredentialsConnection EnsureCredentials()
        {
            return this.Credentials ?? (this.Credentials = new CredentialsConnection());
        }
    }
}
