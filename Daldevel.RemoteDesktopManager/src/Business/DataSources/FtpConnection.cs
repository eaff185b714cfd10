/*
 * Keeps the connection list as one XML file on an FTP server (FtpConnectionDataSource) or an SFTP
 * server (SFTPConnectionDataSource). The two classes run in parallel and differ only in client
 * type and a few settings. Initialize builds and connects the client and must run before any other
 * call. Each read asks the client to list the remote file and blocks on an AutoResetEvent until
 * OnCompleted, driven by the client's Completed event, starts the download, seeds an empty file or
 * releases the wait. Each save or delete reads the whole list, edits it in memory and uploads the
 * whole file again, and shared fields carry results from the handlers back to the waiting method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Its settings are serialized as XML. The plain Password is excluded, so only SafePassword,
    /// encrypted with Key, is written.
    /// </summary>
    [Serializable]
    [XmlSerializerAssembly("Services.XmlSerializers")]
    public class FtpConnectionDataSource : BaseXmlConnectionDataSource
    {
        /// <summary>
        /// Cleared before each save or delete and set by OnCompleted when any command completes;
        /// SaveConnection and DeleteConnection return it.
        /// </summary>
        private bool canSaveConnection;
        /// <summary>
        /// Each handle is released by a handler: the connection handle by OnConnected, the list
        /// handle by Get and DeleteFile results, and the save handle by Put. An AutoResetEvent set
        /// with no waiter stays signalled until the next WaitOne, which then returns at once.
        /// </summary>
        private readonly AutoResetEvent _connectionWaitHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent _createDirectoriesWaitHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent _getConnectionsWaitHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent _saveConnectionsWaitHandle = new AutoResetEvent(false);
        private FtpClient client;
        /// <summary>
        /// The list last read from the server; a failed read keeps the earlier value, which is null
        /// before the first success.
        /// </summary>
        private Connection[] connections;
        /// <summary>
        /// The buffer the download fills, sized from the listed file size and decoded as UTF-8 by
        /// GetConnections.
        /// </summary>
        private byte[] downloadedItem;
        /// <summary>
        /// exists records that a listing has already missed the file once. prompt is set on a later
        /// miss, and from then on it makes DoGetConnections report failure, because nothing here
        /// clears it.
        /// </summary>
        private bool exists;
        private bool isConnected;
        private bool prompt;

        /// <summary>
        /// FtpConnection is created first because Port and InitializeClient read through it.
        /// </summary>
        public FtpConnectionDataSource()
        {
            FtpConnection = new FtpConnection();
        }

        public override Daldevel.RemoteDesktopManager.DataSourceCategory DataSourceCategory
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceCategory.Public; }
        }

        public override Daldevel.RemoteDesktopManager.DataSourceType DataSourceType
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceType.FTP; }
        }

        public override Daldevel.RemoteDesktopManager.DataSourceUsage DataSourceUsage
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceUsage.Document; }
        }

        public string Filename { get; set; }

        public FtpConnection FtpConnection { get; set; }

        public override IImage DashboardImageLarge
        {
            get { return ImageResources.DashboardFtpLarge; }
        }

        public override IImage ImageLarge
        {
            get { return ImageResources.DataSourceFtpLarge; }
        }

        public override IImage ImageSmall
        {
            get { return ImageResources.DataSourceFtpSmall; }
        }

        public override bool IsDeprecated
        {
            get { return true; }
        }

        /// <summary>
        /// Decrypted on read and encrypted on write with the constant Key, stored through
        /// SafePassword. An empty value stays an empty string both ways and skips the encryption
        /// calls.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(this.SafePassword))
                {
                    return string.Empty;
                }
                else
                {
                    return EncryptionManager.DecryptBasic(this.SafePassword, Key());
                }
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafePassword = string.Empty;
                }
                else
                {
                    this.SafePassword = EncryptionManager.EncryptBasic(value, Key());
                }
            }
        }

        public string Path { get; set; }

        /// <summary>
        /// Reads and writes FtpConnection.Port, so assigning a new FtpConnection changes the port
        /// too.
        /// </summary>
        public int Port
        {
            get { return this.FtpConnection.Port; }
            set { this.FtpConnection.Port = value; }
        }

        public string SafePassword { get; set; }

        public override bool SupportMasterKey
        {
            get { return true; }
        }

        public override string SvgName
        {
            get { return SvgNames.Ftp; }
        }

        public override string TypeName
        {
            get { return "FTP"; }
        }

        public string UserName { get; set; }

        /// <summary>
        /// After the base class copies its own part, copies this instance's file name, path and a
        /// clone of FtpConnection into the given data source. The clone keeps the two from sharing
        /// one settings object. Password is not copied here.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var source = dataSource as FtpConnectionDataSource;
            if (source != null)
            {
                source.Filename = this.Filename;
                source.Path = this.Path;
                source.FtpConnection = this.FtpConnection.Clone();
            }
        }

        /// <summary>
        /// Reads the current list from the server, drops the entries whose ID matches by their
        /// recorded indexes, writes the rest as XML and uploads it over the remote file.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            canSaveConnection = false;
            this.connections = GetConnections();
            List<int> idtoremove = new List<int>();
            List<Connection> objectList = this.connections.ToList();

            foreach (Connection connex in objectList)
            {
                int idx = -1;
                if (connection.ID == connex.ID)
                    idx = objectList.IndexOf(connex);

                if (idx != -1)
                {
                    idtoremove.Add(idx);
                }
            }

            for (int j = 0; j < idtoremove.Count; j++)
                objectList.RemoveAt(idtoremove[j]);

            string xmlString = WriteXml(objectList.ToArray());
            var bytes = UTF8Encoding.UTF8.GetBytes(xmlString);
            // Waits at most 5 seconds for the Put completion. The result is canSaveConnection,
            // which is true once any completion has been handled since it was cleared.
            this.client.Upload(bytes, this.Filename);
            this._saveConnectionsWaitHandle.WaitOne(5000);
            return this.canSaveConnection;
        }

        /// <summary>
        /// Asks the client to list the remote file and blocks up to 5 seconds for OnCompleted. It
        /// returns false if the list call throws or once prompt is set. A timeout still returns
        /// true, leaving downloadedItem with whatever it holds.
        /// </summary>
        public bool DoGetConnections()
        {
            try
            {
                // When the client is not connected, no listing is sent, but the method still waits
                // on the handle.
                if (this.client.State == Daldevel.Protocols.ConnectionState.Connected)
                {
                    this.client.List(this.Filename);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug("Exception: " + ex, DebugLevel.Error);
                return false;
            }
            this._getConnectionsWaitHandle.WaitOne(5000);

            if (this.prompt)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Decodes the downloaded bytes as UTF-8 XML into the list. On failure it shows an error,
        /// marks ConnectionManager as not ready and returns the previous list, which may be null.
        /// </summary>
        public override Connection[] GetConnections()
        {
            if (this.DoGetConnections())
            {
                string result = System.Text.UTF8Encoding.UTF8.GetString(this.downloadedItem);
                connections = ReadXml(result);
            }
            else
            {
                UIService.ShowErrorMessage(
                    "There was an error while tring to download the file. Please make sure the path exists and is correct.", false);
                ConnectionManager.IsReady = false;
            }

            return this.connections;
        }

        /// <summary>
        /// Builds a fresh client from FtpConnection and connects. It returns true only if
        /// OnConnected fires within 60 seconds; otherwise it disconnects and returns false. Every
        /// read and write uses the client created here.
        /// </summary>
        public override bool Initialize()
        {
            this.isConnected = false;
            this.InitializeClient(this.FtpConnection);
            this.client.Connect();
            this._connectionWaitHandle.WaitOne(60000);

            if (isConnected)
            {
                return true;
            }
            this.client.Disconnect();
                return false;
        }

        /// <summary>
        /// Reads the current list, puts the given connection in through ManageConnections and
        /// uploads the whole file; a null connection just rewrites the list as read. The result is
        /// canSaveConnection after waiting up to 5 seconds for the Put.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            this.canSaveConnection = false;
            connections = GetConnections();
            // A failed first read leaves connections null. An empty list then stands in, so the
            // uploaded file holds only the given connection.
            List<Connection> objectList = connections == null ? new List<Connection>() : connections.ToList();

            if(connection != null)
                ManageConnections(objectList, connection);

            string xmlString = WriteXml(objectList.ToArray());
            var bytes = UTF8Encoding.UTF8.GetBytes(xmlString);
            this.client.Upload(bytes, this.Filename);
            this._saveConnectionsWaitHandle.WaitOne(5000);

            return this.canSaveConnection;
        }

        /// <summary>
        /// The constant key for EncryptBasic and DecryptBasic of the stored password; changing it
        /// leaves passwords saved earlier unreadable.
        /// </summary>
        private static string Key()
        {
            return "{2B3E6FE8-DBC2-4a9a-8AE4-627A5274F9B1}";
        }

        /// <summary>
        /// Creates a new client, hooks the event handlers and copies host, port, user and password
        /// from the settings. It then applies optional logging, an SSH tunnel and a proxy, in that
        /// order. A null settings object leaves the client unchanged.
        /// </summary>
        private void InitializeClient(FtpConnection connection)
        {
            if (connection == null)
            {
                return;
            }
            this.client = new FtpClient();
            // Reset so that a read before any download sees an empty buffer.
            this.downloadedItem = new byte[0];
            this.client.Connected += this.OnConnected;
            this.client.Completed += this.OnCompleted;
            this.client.SshServerAuthentication += this.SshServerAuthentication;
            this.client.Host = connection.Host;
            this.client.Port = connection.Port;
            this.client.User = connection.UserName;
            // The password here comes from FtpConnection, not from this class's own Password
            // property.
            this.client.Password = connection.Password.ToSecretString();

            // Log lines reach OnLog only when command logging is enabled, and OnLog writes them
            // only when a log path is also set.
            if (connection.CommandReplyLogEnabled)
            {
                this.client.IsCommandReplyLogEnabled = connection.CommandReplyLogEnabled;
                this.client.VerboseLevel = (short)connection.VerboseLevel;
                this.client.Log += this.OnLog;
            }

            // Tunnels through SSH by filling the proxy fields with ProxyType.Ssh. The private key
            // is given either as key data or as a file path, and its stored passphrase is set
            // first.
            if (connection.UseFtpOverSsh)
            {
                this.client.ProxyHost = connection.FtpSshHost;
                this.client.ProxyUser = connection.FtpSshUserName;
                SecretString proxyPassword = connection.FtpSshPassword.ToSecretString();
                this.client.ProxyPassword = proxyPassword;
                this.client.ProxyPort = connection.FtpSshPort;
                this.client.ProxyType = ProxyType.Ssh;

                DataPrivateKey privateKey = connection.ToPrivateKey();
                if (privateKey.PrivateKeyType == PrivateKeyType.PrivateKey)
                {
                    this.client.SshKeyData = privateKey.PrivateKeyData;
                }
                else if (privateKey.PrivateKeyType == PrivateKeyType.File)
                {
                    this.client.SshKeyPath = privateKey.PrivateKeyFileName;
                }

                string privateKeyPassPhrase = privateKey.PrivateKeyPassPhrase;
                this.client.SshKeyPassword = privateKeyPassPhrase.ToSecretString();

                // When a prompt is requested, the passphrase typed in the login dialog shown
                // through UIService.Invoke replaces the stored one; an empty entry sets an empty
                // passphrase.
                if (connection.PrivateKeyPromptForPassPhrase)
                {
                    string password = string.Empty;

                    UIService.Invoke(() =>
                    {
                        password = UIService.ShowLoginPassword(UIResources.FrmLoginPrivateKeyPassword_WizardTitle);
                    });
                    
                    this.client.SshKeyPassword = password.ToSecretString();
                }
            }

            // This block runs after the SSH one, so when both are enabled its host, port, user and
            // type replace the tunnel's. The proxy password is replaced only when the new one is
            // not blank.
            if (connection.UseProxy)
            {
                this.client.ProxyHost = connection.ProxyUrl;
                this.client.ProxyPort = connection.ProxyPort;
                this.client.ProxyUser = connection.ProxyUserName;

                if (!string.IsNullOrWhiteSpace(connection.ProxyPassword))
                {
                    this.client.ProxyPassword = connection.ProxyPassword.ToSecretString();
                }

                // A port of 0 means unset and becomes 80 for every proxy type. A type outside the
                // four cases leaves ProxyType as it was set before.
                switch (connection.ProxyType)
                {
                    case FtpProxyType.Http:
                        this.client.ProxyType = ProxyType.Http;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                    case FtpProxyType.Socks4:
                        this.client.ProxyType = ProxyType.Socks4;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                    case FtpProxyType.Socks4a:
                        this.client.ProxyType = ProxyType.Socks4a;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                    case FtpProxyType.Socks5:
                        this.client.ProxyType = ProxyType.Socks5;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                }
            }
        }

        /// <summary>
        /// Puts the saved connection in the place of any entry it replaces and appends it last.
        /// List.Remove first drops one entry equal to it. For a Root connection the last Root entry
        /// is dropped too, so at most one root stays. Then the last remaining entry with the same
        /// ID is dropped. For example, with [R1 (Root), A, B], saving R2 (Root, new ID) gives [A,
        /// B, R2], and saving A' (the ID of A) gives [R1, B, A'].
        /// </summary>
        private void ManageConnections(List<Connection> connectionsList, Connection connection)
        {
            int previousHomeId = -1;
            int idx = -1;
            connectionsList.Remove(connection);

            if (connection.ConnectionType == ConnectionType.Root)
            {
                foreach (Connection home in connectionsList)
                {
                    if (home.ConnectionType == ConnectionType.Root)
                        previousHomeId = connectionsList.IndexOf(home);
                }
            }

            if (previousHomeId != -1)
            {
                connectionsList.RemoveAt(previousHomeId);
            }

            foreach (Connection connex in connectionsList)
            {
                if (connection.ID == connex.ID)
                    idx = connectionsList.IndexOf(connex);
            }

            if (idx != -1)
            {
                connectionsList.RemoveAt(idx);
            }

            connectionsList.Add(connection);
        }

        /// <summary>
        /// Handles every client completion. It marks canSaveConnection, takes the first completed
        /// transfer and, by its type, starts a download, seeds an empty file or releases a waiting
        /// method. A transfer with a zero Id is ignored, though canSaveConnection is already true
        /// by then.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            canSaveConnection = true;
            var commands = this.client.GetCompletedTransfers();
            var command = commands[0];

            if (command.Id != IntPtr.Zero)
            {
                switch (command.DaldevelProtocolsCommandType)
                {
                    // A listing that found the file allocates a buffer of the listed size and
                    // starts the download; the list handle is not set on this path.
                    case Daldevel.Protocols.ResultType.Get:
                        var itemInfos = command.GetList();
                        if (itemInfos.Any())
                        {   
                            long itemSize = itemInfos[0].Size;
                            this.downloadedItem = new byte[itemSize];
                            this.client.Download(this.Filename, this.downloadedItem);
                        }
                        else
                        {
                            this.downloadedItem = new byte[0];  // Put an empty byte[] inside the downloadedItem in case the file doesnt exist. This will simulate an empty file.
                            // The remote file is created holding an empty ArrayOfConnection so
                            // later reads parse to an empty list, and the waiting reader is
                            // released.
                            byte[] bytes = StringUtils.ToBytes("<?xml version=\"1.0\"?>\r\n<ArrayOfConnection>\r\n</ArrayOfConnection>");
                            this.client.Upload(bytes, this.Filename);
                            this._getConnectionsWaitHandle.Set();

                            // The first miss only sets exists; a later miss also sets prompt,
                            // which makes DoGetConnections fail.
                            if (exists)
                            {
                                prompt = true;
                                this._getConnectionsWaitHandle.Set();
                            }
                            exists = true;
                        }
                        break;
                    case Daldevel.Protocols.ResultType.CreateDirectory:
    
                        this._createDirectoriesWaitHandle.Set();
                        break;
                    // A Put completion releases SaveConnection or DeleteConnection.
                    case Daldevel.Protocols.ResultType.Put:
                        this._saveConnectionsWaitHandle.Set();
                        break;
                    // A DeleteFile completion releases the list wait.
                    case Daldevel.Protocols.ResultType.DeleteFile:
                        this._getConnectionsWaitHandle.Set();
                        break;
                }
            }
        }

        /// <summary>
        /// isConnected is set before the handle so that Initialize sees true when its wait returns.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            this.isConnected = true;
            this._connectionWaitHandle.Set();
        }

        /// <summary>
        /// Prefixes each line with the local date and time and appends it to FtpConnection.LogPath;
        /// it does nothing unless logging is enabled and a path is set.
        /// </summary>
        private void OnLog(object sender, LogType type, string message)
        {
            if (!this.FtpConnection.CommandReplyLogEnabled || string.IsNullOrEmpty(this.FtpConnection.LogPath))
            {
                return;
            }

            var currentDate = DateTime.Now;
            message = "[" + currentDate.ToShortDateString() + " " + currentDate.ToLongTimeString() + "] " + message;
            LogManager.LogToFile(FtpConnection.LogPath, message);
        }

        /// <summary>
        /// Answers every server key check with SkipKeyFingerprint, whatever the code or
        /// fingerprint.
        /// </summary>
        private SshServerAuthenticationResponse SshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            return SshServerAuthenticationResponse.SkipKeyFingerprint;
        }
    }

    /// <summary>
    /// The SFTP counterpart of the data source above, built on SftpClient with the same flow and
    /// fields. It defaults to port 22, copies Password in Assign, takes the client password from
    /// its own Password property, and returns from SaveConnection without waiting for the Put.
    /// </summary>
    [Serializable]
    [XmlSerializerAssembly("Services.XmlSerializers")]
    public class SFTPConnectionDataSource : BaseXmlConnectionDataSource
    {
        private bool canSaveConnection;
        private readonly AutoResetEvent _connectionWaitHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent _createDirectoriesWaitHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent _getConnectionsWaitHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent _saveConnectionsWaitHandle = new AutoResetEvent(false);
        private SftpClient client;
        private Connection[] connections;
        private byte[] downloadedItem;
        private bool exists;
        private bool isConnected;
        private bool prompt;

        /// <summary>
        /// FtpConnection must exist before Port is set, because Port writes through it; 22 is the
        /// usual SFTP port.
        /// </summary>
        public SFTPConnectionDataSource()
        {
            FtpConnection = new FtpConnection();
            Port = 22;
        }

        public override Daldevel.RemoteDesktopManager.DataSourceCategory DataSourceCategory
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceCategory.Public; }
        }

        public override Daldevel.RemoteDesktopManager.DataSourceType DataSourceType
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceType.SFTP; }
        }

        public override Daldevel.RemoteDesktopManager.DataSourceUsage DataSourceUsage
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceUsage.Document; }
        }

        public string Filename { get; set; }

        public FtpConnection FtpConnection { get; set; }

        public override IImage DashboardImageLarge
        {
            get { return ImageResources.DashboardSFtpLarge; }
        }

        public override IImage ImageLarge
        {
            get { return ImageResources.DataSourceSFtpLarge; }
        }

        public override IImage ImageSmall
        {
            get { return ImageResources.DataSourceSFtpSmall; }
        }

        public override bool IsDeprecated
        {
            get { return true; }
        }

        [XmlIgnore]
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(this.SafePassword))
                {
                    return string.Empty;
                }
                else
                {
                    return EncryptionManager.DecryptBasic(this.SafePassword, Key());
                }
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafePassword = string.Empty;
                }
                else
                {
                    this.SafePassword = EncryptionManager.EncryptBasic(value, Key());
                }
            }
        }

        public string Path { get; set; }

        public int Port
        {
            get { return this.FtpConnection.Port; }
            set { this.FtpConnection.Port = value; }
        }

        public string SafePassword { get; set; }

        public override bool SupportMasterKey
        {
            get { return true; }
        }

        public override string SvgName
        {
            get { return SvgNames.SFtp; }
        }

        public override string TypeName
        {
            get { return "SFTP"; }
        }

        public int Verbose { get; set; }

        /// <summary>
        /// Copies the same values as the FTP class plus Password, which the target's setter
        /// encrypts again into its SafePassword.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var source = dataSource as SFTPConnectionDataSource;
            if (source != null)
            {
                source.Filename = this.Filename;
                source.Path = this.Path;
                source.Password = this.Password;
                source.FtpConnection = this.FtpConnection.Clone();
            }
        }

        /// <summary>
        /// Follows the same steps and the same 5-second Put wait as
        /// FtpConnectionDataSource.DeleteConnection.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            canSaveConnection = false;
            this.connections = GetConnections();
            List<int> idtoremove = new List<int>();
            List<Connection> objectList = this.connections.ToList();

            foreach (Connection connex in objectList)
            {
                int idx = -1;
                if (connection.ID == connex.ID)
                    idx = objectList.IndexOf(connex);

                if (idx != -1)
                {
                    idtoremove.Add(idx);
                }
            }

            for (int j = 0; j < idtoremove.Count; j++)
                objectList.RemoveAt(idtoremove[j]);

            string xmlString = WriteXml(objectList.ToArray());
            var bytes = UTF8Encoding.UTF8.GetBytes(xmlString);
            this.client.Upload(bytes, this.Filename);
            this._saveConnectionsWaitHandle.WaitOne(5000);
            return this.canSaveConnection;
        }

        /// <summary>
        /// Lists and waits as the FTP version does: false when the listing throws or once prompt is
        /// set, and true otherwise, including on timeout.
        /// </summary>
        public bool DoGetConnections()
        {
            try
            {
                if (this.client.State == Daldevel.Protocols.ConnectionState.Connected)
                {
                    this.client.List(this.Filename);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug("Exception: " + ex, DebugLevel.Error);
                return false;
            }
            this._getConnectionsWaitHandle.WaitOne(5000);

            if (this.prompt)
            {
                return false;
            }

            return true;
        }
        
        public override Connection[] GetConnections()
        {
            if (this.DoGetConnections())
            {
                string result = System.Text.UTF8Encoding.UTF8.GetString(this.downloadedItem);
                connections = ReadXml(result);
            }
            else
            {
                UIService.ShowErrorMessage(
                    "There was an error while tring to download the file. Please make sure the path exists and is correct.", false);
                ConnectionManager.IsReady = false;
            }

            return this.connections;
        }

        /// <summary>
        /// Connects with a 60-second wait for OnConnected and disconnects when the wait times out.
        /// </summary>
        public override bool Initialize()
        {
            this.isConnected = false;
            this.InitializeClient(this.FtpConnection);
            this.client.Connect();
            this._connectionWaitHandle.WaitOne(60000);

            if (isConnected)
            {
                return true;
            }
            this.client.Disconnect();
            return false;
        }

        public override bool? SaveConnection(Connection connection)
        {
            this.canSaveConnection = false;
            connections = GetConnections();
            List<Connection> objectList = connections == null ? new List<Connection>() : connections.ToList();

            if (connection != null)
                ManageConnections(objectList, connection);

            string xmlString = WriteXml(objectList.ToArray());
            var bytes = UTF8Encoding.UTF8.GetBytes(xmlString);
            // No wait follows the upload, so the result is canSaveConnection as it stands when
            // Upload returns: false unless a completion has been handled by then.
            this.client.Upload(bytes, this.Filename);

            return this.canSaveConnection;
        }

        /// <summary>
        /// The same constant key as the FTP class, so a SafePassword written by either class can be
        /// read by the other.
        /// </summary>
        private static string Key()
        {
            return "{2B3E6FE8-DBC2-4a9a-8AE4-627A5274F9B1}";
        }

        private void InitializeClient(FtpConnection connection)
        {
            if (connection == null)
            {
                return;
            }
            this.client = new SftpClient();
            this.downloadedItem = new byte[0];
            this.client.Connected += this.OnConnected;
            this.client.Completed += this.OnCompleted;
            this.client.SshServerAuthentication += this.SshServerAuthentication;
            this.client.Host = connection.Host;
            this.client.Port = connection.Port;
            this.client.User = connection.UserName;
            // The client password is decrypted from this class's SafePassword, not read from
            // FtpConnection.
            this.client.Password = this.Password.ToSecretString();

            // Only the verbose level and the log hook are set; IsCommandReplyLogEnabled is not set
            // on this client.
            if (connection.CommandReplyLogEnabled)
            {
                this.client.VerboseLevel = (short)connection.VerboseLevel;
                this.client.Log += this.OnLog;
            }

            // Sets up the SSH tunnel and key as the FTP version does; a prompted passphrase
            // replaces the stored one.
            if (connection.UseFtpOverSsh)
            {
                this.client.ProxyHost = connection.FtpSshHost;
                this.client.ProxyUser = connection.FtpSshUserName;
                SecretString proxyPassword = connection.FtpSshPassword.ToSecretString();
                this.client.ProxyPassword = proxyPassword;
                this.client.ProxyPort = connection.FtpSshPort;
                this.client.ProxyType = ProxyType.Ssh;

                DataPrivateKey privateKey = connection.ToPrivateKey();
                if (privateKey.PrivateKeyType == PrivateKeyType.PrivateKey)
                {
                    this.client.SshKeyData = privateKey.PrivateKeyData;
                }
                else if (privateKey.PrivateKeyType == PrivateKeyType.File)
                {
                    this.client.SshKeyPath = privateKey.PrivateKeyFileName;
                }

                string privateKeyPassPhrase = privateKey.PrivateKeyPassPhrase;
                this.client.SshKeyPassword = privateKeyPassPhrase.ToSecretString();

                if (connection.PrivateKeyPromptForPassPhrase)
                {
                    string password = string.Empty;

                    UIService.Invoke(() =>
                    {
                        password = UIService.ShowLoginPassword(UIResources.FrmLoginPrivateKeyPassword_WizardTitle);
                    });

                    this.client.SshKeyPassword = password.ToSecretString();
                }
            }

            // Applied after the SSH block, so its settings replace the tunnel's when both are on;
            // a port of 0 becomes 80.
            if (connection.UseProxy)
            {
                this.client.ProxyHost = connection.ProxyUrl;
                this.client.ProxyPort = connection.ProxyPort;
                this.client.ProxyUser = connection.ProxyUserName;

                if (!string.IsNullOrWhiteSpace(connection.ProxyPassword))
                {
                    this.client.ProxyPassword = connection.ProxyPassword.ToSecretString();
                }

                switch (connection.ProxyType)
                {
                    case FtpProxyType.Http:
                        this.client.ProxyType = ProxyType.Http;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                    case FtpProxyType.Socks4:
                        this.client.ProxyType = ProxyType.Socks4;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                    case FtpProxyType.Socks4a:
                        this.client.ProxyType = ProxyType.Socks4a;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                    case FtpProxyType.Socks5:
                        this.client.ProxyType = ProxyType.Socks5;
                        this.client.ProxyPort = connection.ProxyPort == 0 ? 80 : connection.ProxyPort;
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same replacement rule as the FTP version: at most one Root entry and one
        /// entry per saved ID remain, with the saved connection last.
        /// </summary>
        private void ManageConnections(List<Connection> connectionsList, Connection connection)
        {
            int previousHomeId = -1;
            int idx = -1;
            connectionsList.Remove(connection);

            if (connection.ConnectionType == ConnectionType.Root)
            {
                foreach (Connection home in connectionsList)
                {
                    if (home.ConnectionType == ConnectionType.Root)
                        previousHomeId = connectionsList.IndexOf(home);
                }
            }

            if (previousHomeId != -1)
            {
                connectionsList.RemoveAt(previousHomeId);
            }

            foreach (Connection connex in connectionsList)
            {
                if (connection.ID == connex.ID)
                    idx = connectionsList.IndexOf(connex);
            }

            if (idx != -1)
            {
                connectionsList.RemoveAt(idx);
            }

            connectionsList.Add(connection);
        }

        /// <summary>
        /// Handles completions as the FTP version does: a Get starts the download or seeds an empty
        /// list file, a Put releases saves, and a DeleteFile or a missed listing releases reads.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            canSaveConnection = true;
            var commands = this.client.GetCompletedTransfers();
            var command = commands[0];

            if (command.Id != IntPtr.Zero)
            {
                switch (command.DaldevelProtocolsCommandType)
                {
                    case Daldevel.Protocols.ResultType.Get:
                        var itemInfos = command.GetList();
                        if (itemInfos.Any())
                        {
                            long itemSize = itemInfos[0].Size;
                            this.downloadedItem = new byte[itemSize];
                            this.client.Download(this.Filename, this.downloadedItem);
                        }
                        else
                        {
                            this.downloadedItem = new byte[0];  // Put an empty byte[] inside the downloadedItem in case the file doesnt exist. This will simulate an empty file.
                            byte[] bytes = StringUtils.ToBytes("<?xml version=\"1.0\"?>\r\n<ArrayOfConnection>\r\n</ArrayOfConnection>");
                            this.client.Upload(bytes, this.Filename);
                            this._getConnectionsWaitHandle.Set();

                            if (exists)
                            {
                                prompt = true;
                                this._getConnectionsWaitHandle.Set();
                            }
                            exists = true;
                        }
                        break;
                    case Daldevel.Protocols.ResultType.CreateDirectory:

                        this._createDirectoriesWaitHandle.Set();
                        break;
                    case Daldevel.Protocols.ResultType.Put:
                        this._saveConnectionsWaitHandle.Set();
                        break;
                    case Daldevel.Protocols.ResultType.DeleteFile:
                        this._getConnectionsWaitHandle.Set();
                        break;
                }
            }
        }

        /// <summary>
        /// isConnected is set before the handle so that Initialize sees true when its wait returns.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            this.isConnected = true;
            this._connectionWaitHandle.Set();
        }

        private void OnLog(object sender, LogType type, string message)
        {
            if (!this.FtpConnection.CommandReplyLogEnabled || string.IsNullOrEmpty(this.FtpConnection.LogPath))
            {
                return;
            }

            var currentDate = DateTime.Now;
            message = "[" + currentDate.ToShortDateString() + " " + currentDate.ToLongTimeString() + "] " + message;
            LogManager.LogToFile(FtpConnection.LogPath, message);
        }

        private SshServerAuthenticationResponse SshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            return SshServerAuthenticationResponse.SkipKeyFingerprint;
        }
    }
}
