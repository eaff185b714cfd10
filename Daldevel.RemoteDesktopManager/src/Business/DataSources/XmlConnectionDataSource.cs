using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Resources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source that keeps its entries in one XML file: a Connections element holding one
    /// Connection element per entry. With a master key, the whole file is kept encrypted with it
    /// (EncryptionManager.EncryptBasic); the key is either saved with the data source (encrypted)
    /// or, with PromptForMasterKeyPassword, asked for and kept for the session only.
    /// </summary>
    public class XmlConnectionDataSource : BaseConnectionDataSource
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Connection[]), new XmlRootAttribute("Connections"));

        private readonly object fileLock = new object();

        public XmlConnectionDataSource()
        {
            this.FileName = string.Empty;
            this.SafeMasterKeyPassword = string.Empty;
        }

        /// <summary>
        /// Whether the entries are read again when the file changes.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoRefresh { get; set; }

        /// <summary>
        /// The master key given for this session, when it is not saved.
        /// </summary>
        [XmlIgnore]
        public SecureString ConnectionMasterKey { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Individual;

        public override DataSourceCategoryDetail DataSourceCategoryDetail => DataSourceCategoryDetail.File;

        public override DataSourceType DataSourceType => DataSourceType.Xml;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.None;

        [XmlIgnore]
        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(this.FileName);

        /// <summary>
        /// The base description followed by the file, as configured.
        /// </summary>
        public override string Description => $"{base.Description} ({this.FileName})";

        /// <summary>
        /// The file of the entries.
        /// </summary>
        [DefaultValue("")]
        public string FileName { get; set; }

        /// <summary>
        /// The file name with its environment variables ($HOME...) expanded.
        /// </summary>
        public string FileNameExpanded => Environment.ExpandEnvironmentVariables(this.FileName ?? string.Empty);

        public override IImage ImageLarge => SvgImage.GetLarge(this.NameID);

        public override IImage ImageSmall => SvgImage.GetSmall(this.NameID);

        /// <summary>
        /// The settings common to all users are those of a file: nothing to keep apart.
        /// </summary>
        public override bool IsDataSourceSettingsSupported => false;

        /// <summary>
        /// The saved master key; stored only encrypted in SafeMasterKeyPassword, and empty stays
        /// empty.
        /// </summary>
        [XmlIgnore]
        public string MasterKeyPassword
        {
            get
            {
                return string.IsNullOrEmpty(this.SafeMasterKeyPassword) ? string.Empty : EncryptionManager.DecryptBasic(this.SafeMasterKeyPassword, Key());
            }

            set
            {
                this.SafeMasterKeyPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key());
            }
        }

        /// <summary>
        /// Whether the master key is asked for in each session instead of being saved.
        /// </summary>
        [DefaultValue(false)]
        public bool PromptForMasterKeyPassword { get; set; }

        [DefaultValue("")]
        public string SafeMasterKeyPassword { get; set; }

        public override string SvgName => SvgNames.DataSource;

        public override string TypeName => "XML";

        /// <summary>
        /// The master key in force: the session's when it is asked for, else the saved one.
        /// </summary>
        private string MasterKey => this.PromptForMasterKeyPassword ? this.ConnectionMasterKey.FromSecureString() : this.MasterKeyPassword;

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is XmlConnectionDataSource xmlDataSource)
            {
                xmlDataSource.FileName = this.FileName;
                xmlDataSource.SafeMasterKeyPassword = this.SafeMasterKeyPassword;
                xmlDataSource.PromptForMasterKeyPassword = this.PromptForMasterKeyPassword;
                xmlDataSource.ConnectionMasterKey = this.ConnectionMasterKey;
                xmlDataSource.AutoRefresh = this.AutoRefresh;
            }
        }

        /// <summary>
        /// Removes the entry (every entry of its ID); false when the file holds none or the data
        /// source is read-only.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            if (connection == null || this.IsReadOnly)
            {
                return false;
            }

            lock (this.fileLock)
            {
                var connections = this.ReadConnections();
                if (!DoRemove(connections, connection))
                {
                    return false;
                }

                this.WriteConnections(connections);
                return true;
            }
        }

        /// <summary>
        /// The entries of the file; none while the file does not exist. Throws when the file
        /// can't be read (a wrong master key gives CryptographicException).
        /// </summary>
        public override Connection[] GetConnections()
        {
            lock (this.fileLock)
            {
                return this.ReadConnections().ToArray();
            }
        }

        public override string GetDataSourceFileName()
        {
            return this.FileNameExpanded;
        }

        public override string GetErrorMessageInformation()
        {
            return "File name: " + this.FileNameExpanded;
        }

        /// <summary>
        /// A file that does not decrypt with the master key gets the master key message.
        /// </summary>
        public override bool HandleLoadError(Exception ex)
        {
            if (ex is CryptographicException)
            {
                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(MsgResources.TheMasterKeyIsInvalid);
                return true;
            }

            return base.HandleLoadError(ex);
        }

        /// <summary>
        /// Checks that the data source names a file and that its folder exists (made when
        /// missing); the user is told what is wrong.
        /// </summary>
        public override bool Initialize()
        {
            base.Initialize();

            if (string.IsNullOrWhiteSpace(this.FileName))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            try
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(this.FileNameExpanded));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                LogManager.LogError(ex);
                UIService.ShowValidationMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A data source that asks for its master key (PromptForMasterKeyPassword) asks for it
        /// here, before it opens, until the key opens the file: a wrong key gets the master key
        /// message and the question again; cancelling leaves the data source closed
        /// (UserCancelConnectionException). The key is then kept for the session.
        /// </summary>
        public override void Login()
        {
            if (this.PromptForMasterKeyPassword && this.ConnectionMasterKey.IsNullOrEmpty())
            {
                while (true)
                {
                    var masterKey = UIService.ShowAskMasterKey();
                    if (masterKey == null)
                    {
                        throw new UserCancelConnectionException();
                    }

                    this.ConnectionMasterKey = masterKey.ToSecureString();
                    if (this.IsMasterKeyValid())
                    {
                        break;
                    }

                    this.ConnectionMasterKey = null;
                    UIService.ShowErrorMessage(MsgResources.TheMasterKeyIsInvalid);
                }
            }

            base.Login();
        }

        /// <summary>
        /// Adds the entry, or replaces the one of its ID: true when it replaced one, false when it
        /// was added, null when it was not saved (read-only data source, or a file that can't be
        /// read or written, which is told to the user).
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            if (connection == null || this.IsReadOnly)
            {
                return null;
            }

            lock (this.fileLock)
            {
                var connections = this.ReadConnections();
                var existed = DoRemove(connections, connection);
                DoAdd(connections, connection);
                this.WriteConnections(connections);
                return existed;
            }
        }

        /// <summary>
        /// Saves every entry in one write of the file.
        /// </summary>
        public override bool SaveConnections(Connection[] connections)
        {
            if (connections == null || this.IsReadOnly)
            {
                return false;
            }

            lock (this.fileLock)
            {
                var list = this.ReadConnections();
                foreach (var connection in connections)
                {
                    DoRemove(list, connection);
                    DoAdd(list, connection);
                }

                this.WriteConnections(list);
                return true;
            }
        }

        /// <summary>
        /// A new XML data source gets the first free name of Connections.xml, Connections1.xml...
        /// in the default folder.
        /// </summary>
        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();

            var fileName = Path.Combine(FileService.DataSourceDefaultDirectory, "Connections.xml");
            var counter = 0;
            while (File.Exists(fileName))
            {
                fileName = Path.Combine(FileService.DataSourceDefaultDirectory, $"Connections{++counter}.xml");
            }

            this.FileName = fileName;
        }

        private static string Key()
        {
            return "{XML-DATA-SOURCE-KEY}";
        }

        /// <summary>
        /// Whether the master key in force opens the file; a missing or empty file takes any
        /// key.
        /// </summary>
        private bool IsMasterKeyValid()
        {
            try
            {
                lock (this.fileLock)
                {
                    this.ReadConnections();
                }

                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private List<Connection> ReadConnections()
        {
            var fileName = this.FileNameExpanded;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return new List<Connection>();
            }

            var data = File.ReadAllBytes(fileName);
            if (data.Length == 0)
            {
                return new List<Connection>();
            }

            var encrypted = !IsXml(data);
            if (encrypted)
            {
                var masterKey = this.MasterKey;
                if (string.IsNullOrEmpty(masterKey))
                {
                    // A key asked for in each session that the user did not give (cancelled):
                    // the data source stays closed without telling it again.
                    if (this.PromptForMasterKeyPassword)
                    {
                        throw new UserCancelConnectionException();
                    }

                    throw new CryptographicException("The file is encrypted and no master key is given.");
                }

                data = EncryptionManager.DecryptBasic(data, masterKey);

                // A wrong key may still decrypt to bytes that are no XML.
                if (!IsXml(data))
                {
                    throw new CryptographicException("The master key does not open the file.");
                }
            }

            using (var stream = new MemoryStream(data))
            {
                try
                {
                    return ((Connection[])serializer.Deserialize(stream) ?? new Connection[0]).ToList();
                }
                catch (InvalidOperationException ex) when (encrypted)
                {
                    // A wrong key may also decrypt to bytes that only start like XML.
                    throw new CryptographicException("The master key does not open the file.", ex);
                }
            }
        }

        /// <summary>
        /// Writes the file through a temporary file beside it, so that a failed write leaves the
        /// old file whole.
        /// </summary>
        private void WriteConnections(List<Connection> connections)
        {
            var fileName = Path.GetFullPath(this.FileNameExpanded);
            byte[] data;
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, connections.ToArray());
                data = stream.ToArray();
            }

            var masterKey = this.MasterKey;
            if (!string.IsNullOrEmpty(masterKey))
            {
                data = EncryptionManager.EncryptBasic(data, masterKey);
            }

            var temporary = fileName + ".tmp";
            File.WriteAllBytes(temporary, data);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            File.Move(temporary, fileName);
        }

        /// <summary>
        /// Whether the bytes start as XML does (after a possible byte-order mark and blanks).
        /// </summary>
        private static bool IsXml(byte[] data)
        {
            var start = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 16)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            return start.StartsWith("<", StringComparison.Ordinal);
        }
    }
}
