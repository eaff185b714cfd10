using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The document section of an entry: the file the document entry opens and the password that
    /// protects it.
    /// </summary>
    [Serializable]
    public class DocumentConnection
    {
        public DocumentDataMode DocumentDataMode { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// The password the document is opened with.
        /// </summary>
        public string Password { get; set; }

        public DocumentConnection Clone()
        {
            return (DocumentConnection)this.MemberwiseClone();
        }
    }
}
