using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A file attached to an entry: its description and where it came from; the file's bytes
    /// are read apart (AttachmentSubDataSource.GetDocument).
    /// </summary>
    public class AttachmentItem
    {
        public AttachmentItem()
        {
            this.ID = Guid.NewGuid();
        }

        public Guid ConnectionID { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// How the attachment shows when it is viewed (AttachmentManager.View).
        /// </summary>
        public ConnectionDisplayMode DisplayMode { get; set; } = ConnectionDisplayMode.External;

        public DocumentConnection Document { get; set; } = new DocumentConnection();

        /// <summary>
        /// The name of the file the attachment was made from (kept with the attachment).
        /// </summary>
        public string Filename { get; set; }

        public long FileSize { get; set; }

        public Guid ID { get; set; }

        public bool IsPrivate { get; set; }

        public PrivateAttachmentType PrivateSubType { get; set; }

        public Guid? SecurityGroup { get; set; }

        /// <summary>
        /// The attachment's shown name: its description, or else its file name.
        /// </summary>
        public string Title => string.IsNullOrEmpty(this.Description) ? System.IO.Path.GetFileName(this.Filename ?? string.Empty) : this.Description;

        public string Username { get; set; }

        public override string ToString()
        {
            return this.Title;
        }
    }
}
