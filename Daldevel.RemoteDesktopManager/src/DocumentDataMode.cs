namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a document's content is kept: in a file on disk, or in the entry's private
    /// attachment (PrivateAttachmentType.Document).
    /// </summary>
    public enum DocumentDataMode
    {
        File,

        Attachment,
    }
}
