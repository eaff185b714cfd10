using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The files attached to entries. The base part keeps none.
    /// </summary>
    public class AttachmentSubDataSource : SubDataSource
    {
        public virtual bool IsAttachmentHistorySupported => false;

        public virtual bool IsPrivateAttachmentSupported => false;

        /// <summary>
        /// Removes one attachment; false when it was not removed.
        /// </summary>
        public virtual bool DeleteAttachment(AttachmentItem attachmentItem)
        {
            return false;
        }

        /// <summary>
        /// Removes the entry's attachments inside the transaction that deletes the entry.
        /// </summary>
        public virtual void DeleteAttachments(Connection connection, IDbTransaction dbTransaction)
        {
        }

        /// <summary>
        /// Brings back the attachments of entries that were restored after being deleted.
        /// </summary>
        public virtual void DoAfterSessionResurrected(Guid[] connectionIDs)
        {
        }

        /// <summary>
        /// The entry's ordinary (not private) attachments, without their files.
        /// </summary>
        public virtual SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        /// <summary>
        /// The attachment's file; null when it is not found.
        /// </summary>
        public virtual byte[] GetDocument(AttachmentItem attachmentItem)
        {
            return null;
        }

        /// <summary>
        /// The private attachment of the given kind held by the entry; null when it has none.
        /// </summary>
        public virtual AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            return null;
        }

        /// <summary>
        /// Stores the attachment with the content of the file (a new one, or the existing one of
        /// the same ID); false when it was not stored.
        /// </summary>
        public virtual bool SaveAttachment(AttachmentItem attachmentItem, string fileName)
        {
            return false;
        }
    }
}
