/*
 * Maps file extensions to document types and reads the content of document entries. A document
 * lives either in a file named by the entry or in the entry's private attachment.
 * IsEmbeddedDataInAttachment decides which, and ExportDocumentToBytes and PrepareDocument both
 * branch on it. The descriptor table drives Find, and Find in turn drives the open-file filters.
 */
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The document types known by their file extensions, and the content of document entries:
    /// their file, or their private attachment when it is embedded there.
    /// </summary>
    public class DefaultDocumentTypeService : IDocumentTypeService
    {
        /// <summary>
        /// Find returns the first match in this table, so the order decides ties. No extension is
        /// listed under two types.
        /// </summary>
        public DocumentTypeDescriptor[] Descriptors { get; } =
        {
            new DocumentTypeDescriptor(DocumentConnectionType.Pdf, "pdf"),
            new DocumentTypeDescriptor(DocumentConnectionType.Word, "doc", "docx", "odt", "rtf"),
            new DocumentTypeDescriptor(DocumentConnectionType.Excel, "xls", "xlsx", "ods", "csv"),
            new DocumentTypeDescriptor(DocumentConnectionType.PowerPoint, "ppt", "pptx", "odp"),
            new DocumentTypeDescriptor(DocumentConnectionType.Text, "txt", "log", "md"),
            new DocumentTypeDescriptor(DocumentConnectionType.Image, "png", "jpg", "jpeg", "gif", "bmp"),
            new DocumentTypeDescriptor(DocumentConnectionType.Html, "htm", "html"),
        };

        public byte[] ExportDocumentToBytes(Connection connection)
        {
            // An embedded document is read from the attachment stored under the entry's ID. Its
            // file name is not used on this path.
            if (this.IsEmbeddedDataInAttachment(connection))
            {
                return AttachmentManager.ExportToBytesEmbeddedAttachment(connection.ID.ToString(), PrivateAttachmentType.Document);
            }

            // A null entry or a missing file gives null, because File.Exists returns false for a
            // null path.
            var fileName = connection?.Document.Filename;
            return File.Exists(fileName) ? File.ReadAllBytes(fileName) : null;
        }

        public string ExportDocumentToString(Connection connection)
        {
            var bytes = this.ExportDocumentToBytes(connection);
            // Decodes the content as UTF-8, and a missing document stays null.
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public DocumentTypeDescriptor Find(DocumentConnectionType connectionType, string connectionSubType)
        {
            // The subtype is ignored: the first descriptor of the type wins.
            return this.Descriptors.FirstOrDefault(d => d.DocumentType == connectionType);
        }

        public DocumentTypeDescriptor Find(string fileName)
        {
            return this.Descriptors.FirstOrDefault(d => d.IsDocumentFile(fileName));
        }

        public DocumentTypeDescriptor Find(Connection connection)
        {
            return this.Find(connection?.Document.Filename);
        }

        /// <summary>
        /// The type's extensions; every file for an unknown type.
        /// </summary>
        public string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            // A type with no descriptor gets the filter that allows every file.
            return this.Find(documentConnectionType, connectionSubType)?.Extensions ?? FilterConsts.ALL_FILES_FILTER;
        }

        public string[] GetFilter(Connection connection)
        {
            return this.Find(connection)?.Extensions ?? FilterConsts.ALL_FILES_FILTER;
        }

        public string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            // For example, Word with the subtype "X" gives "Word.X", and Word with a null or empty
            // subtype gives "Word".
            return string.IsNullOrEmpty(connectionSubType) ? connectionType.ToString() : connectionType + "." + connectionSubType;
        }

        public bool IsEmbeddedDataInAttachment(Connection connection)
        {
            // A null entry gives false, because null is never equal to Attachment.
            return connection?.Document.DocumentDataMode == DocumentDataMode.Attachment;
        }

        /// <summary>
        /// The file to open the document from: an embedded one is first written out, read-only.
        /// </summary>
        public string PrepareDocument(Connection connection)
        {
            if (!this.IsEmbeddedDataInAttachment(connection))
            {
                return connection?.Document.Filename;
            }

            // The entry's file name is passed along with its ID, and the true flag makes the
            // written copy read-only.
            return AttachmentManager.ExportToFileEmbeddedAttachment(connection.ID.ToString(), PrivateAttachmentType.Document.ToString(), true, connection.Document.Filename);
        }
    }
}
