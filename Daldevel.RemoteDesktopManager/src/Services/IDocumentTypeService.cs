/*
 * Extends IBaseConnectionTypeService with its type arguments fixed to DocumentConnectionType and
 * DocumentTypeDescriptor. It adds descriptor and filter lookups keyed by file name, by a type and
 * subtype pair, or by a whole Connection, plus export and preparation helpers that take a
 * Connection.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDocumentTypeService : IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>
    {
        /// <summary>
        /// ExportDocumentToBytes and ExportDocumentToString both take only a Connection and differ
        /// just in their return type, a byte array versus a string.
        /// </summary>
        byte[] ExportDocumentToBytes(Connection connection);

        string ExportDocumentToString(Connection connection);

        DocumentTypeDescriptor Find(string fileName);

        DocumentTypeDescriptor Find(Connection connection);

        string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType);

        string[] GetFilter(Connection connection);

        string GetTypeID(DocumentConnectionType connectionType, string connectionSubType);

        bool IsEmbeddedDataInAttachment(Connection connection);

        string PrepareDocument(Connection connection);
    }
}
