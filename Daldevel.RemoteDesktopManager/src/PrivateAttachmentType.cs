namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of a private attachment embedded in an entry; None for an ordinary attachment.
    /// </summary>
    public enum PrivateAttachmentType
    {
        None,

        /// <summary>
        /// The content of a document entry (DocumentDataMode.Attachment).
        /// </summary>
        Document,
    }
}
