using System;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A kind of document and the file extensions (without the dot) that make a file one.
    /// </summary>
    public class DocumentTypeDescriptor
    {
        public DocumentTypeDescriptor(DocumentConnectionType documentType, params string[] extensions)
        {
            this.DocumentType = documentType;
            this.Extensions = extensions;
        }

        public DocumentConnectionType DocumentType { get; }

        public string[] Extensions { get; }

        public bool IsDocumentFile(string fileName)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
            return this.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }
    }
}
