using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source that keeps its entries as one XML text (an ArrayOfConnection element) held
    /// elsewhere: a file of an FTP server, of the online drive. The text may be compressed (gzip,
    /// "GZ:" then base64) and encrypted with the master key ("MK:" then the cipher text), then given
    /// to a second pass of the data source's own (SecondPassEncrypt).
    /// </summary>
    [Serializable]
    public abstract class BaseXmlConnectionDataSource : BaseConnectionDataSource
    {
        private const string CompressedPrefix = "GZ:";
        private const string EncryptedPrefix = "MK:";

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Connection[]));

        /// <summary>
        /// Whether the text is kept compressed.
        /// </summary>
        [DefaultValue(false)]
        public bool CompressContent { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Individual;

        public override DataSourceCategoryDetail DataSourceCategoryDetail => DataSourceCategoryDetail.File;

        public override IImage ImageLarge => SvgImage.GetLarge(this.NameID);

        public override IImage ImageSmall => SvgImage.GetSmall(this.NameID);

        /// <summary>
        /// The master key the text is encrypted with; empty: not encrypted. Stored only encrypted
        /// in SafeMasterKeyPassword.
        /// </summary>
        [XmlIgnore]
        public string MasterKeyPassword
        {
            get { return string.IsNullOrEmpty(this.SafeMasterKeyPassword) ? string.Empty : EncryptionManager.DecryptBasic(this.SafeMasterKeyPassword, Key()); }
            set { this.SafeMasterKeyPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key()); }
        }

        [DefaultValue("")]
        public string SafeMasterKeyPassword { get; set; } = string.Empty;

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is BaseXmlConnectionDataSource xml)
            {
                xml.CompressContent = this.CompressContent;
                xml.SafeMasterKeyPassword = this.SafeMasterKeyPassword;
            }
        }

        /// <summary>
        /// A text of a wrong master key gets the master key message.
        /// </summary>
        public override bool HandleLoadError(Exception ex)
        {
            if (ex is CryptographicException)
            {
                LogManager.LogDebug(ex);
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.TheMasterKeyIsInvalid);
                return true;
            }

            return base.HandleLoadError(ex);
        }

        /// <summary>
        /// The entries of a text written by WriteXml (or plain XML); none for an empty text.
        /// Throws CryptographicException when it is encrypted and the master key does not open it.
        /// </summary>
        public Connection[] ReadXml(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return new Connection[0];
            }

            var text = this.SecondPassDecrypt(content.Trim()) ?? string.Empty;
            if (text.StartsWith(EncryptedPrefix, StringComparison.Ordinal))
            {
                var masterKey = this.MasterKeyPassword;
                if (string.IsNullOrEmpty(masterKey))
                {
                    throw new CryptographicException("The entries are encrypted and no master key is given.");
                }

                text = EncryptionManager.DecryptBasic(text.Substring(EncryptedPrefix.Length), masterKey);
                if (string.IsNullOrEmpty(text))
                {
                    throw new CryptographicException("The master key does not open the entries.");
                }
            }

            if (text.StartsWith(CompressedPrefix, StringComparison.Ordinal))
            {
                using (var input = new MemoryStream(Convert.FromBase64String(text.Substring(CompressedPrefix.Length))))
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                using (var reader = new StreamReader(gzip, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                return new Connection[0];
            }

            using (var reader = new StringReader(text))
            {
                return (Connection[])serializer.Deserialize(reader) ?? new Connection[0];
            }
        }

        /// <summary>
        /// The text of the entries, compressed and encrypted as the data source asks.
        /// </summary>
        public string WriteXml(Connection[] connections)
        {
            string text;
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, connections ?? new Connection[0]);
                text = writer.ToString();
            }

            if (this.CompressContent)
            {
                using (var output = new MemoryStream())
                {
                    using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                    {
                        var data = Encoding.UTF8.GetBytes(text);
                        gzip.Write(data, 0, data.Length);
                    }

                    text = CompressedPrefix + Convert.ToBase64String(output.ToArray());
                }
            }

            var masterKey = this.MasterKeyPassword;
            if (!string.IsNullOrEmpty(masterKey))
            {
                text = EncryptedPrefix + EncryptionManager.EncryptBasic(text, masterKey);
            }

            return this.SecondPassEncrypt(text);
        }

        /// <summary>
        /// Undoes SecondPassEncrypt; the text as it is by default.
        /// </summary>
        protected virtual string SecondPassDecrypt(string value)
        {
            return value;
        }

        /// <summary>
        /// A last encryption of the data source's own over the whole text; none by default.
        /// </summary>
        protected virtual string SecondPassEncrypt(string value)
        {
            return value;
        }

        private static string Key()
        {
            return "{XML-MASTER-KEY}";
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
