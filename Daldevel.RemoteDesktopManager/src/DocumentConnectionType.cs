namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Kind of a document entry or attachment, told by its file's extension
    /// (DocumentTypeDescriptor).
    /// </summary>
    public enum DocumentConnectionType
    {
        Pdf,

        Word,

        Excel,

        PowerPoint,

        Text,

        Image,

        Html,
    }
}
