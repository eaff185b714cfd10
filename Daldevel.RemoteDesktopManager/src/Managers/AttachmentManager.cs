/*
 * Connects the UI to the current data source's attachment store for connections. It checks
 * security role rights before attachments are viewed or changed, filters listed attachments by
 * security group, and moves attachment bytes between the data source and local files. Files go to
 * the configured DefaultSaveAsDocumentPath, or to FileManager.TempDirectory when that setting is
 * empty or the folder is missing. Embedded attachments are addressed by connection ID and a
 * PrivateAttachmentType, whose string form uses the empty string for None.
 */
using System;
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class AttachmentManager
	{
		public static bool IsSupported
		{
			get
			{
				if (DataSourceManager.DataSource == null)
					return false;

				return DataSourceManager.DataSource.Attachment.IsSupported;
			}
		}

		public static Guid? AddAttachment(Connection currentConnection, string attachmentFileName = null)
		{
			if (currentConnection == null)
				return null;

			// An expired data source blocks adding and shows the subscription message instead.
			if (ConnectionManager.DataSource.IsExpired)
			{
				UIService.ShowExpiredSubscriptionMessage();
				return null;
			}
				
            // Without a given file the user picks one; only the first selected name is used, and
            // if none is chosen the name stays empty and the method returns null below.
            if (string.IsNullOrEmpty(attachmentFileName))
            {
                UIService.ShowOpenPanel(FilterConsts.ALL_FILES_FILTER, false, fileNames =>
                {
                    if ((fileNames != null) && (fileNames.Length > 0))
                        attachmentFileName = fileNames[0];
                }, false);
            }

            if (string.IsNullOrEmpty(attachmentFileName))
				return null;

			var attachmentItem = new AttachmentItem();
			attachmentItem.ConnectionID = currentConnection.ID;

			// The save below uses attachmentItem.Filename as it stands after the dialog returns
			// OK.
			if (UIService.ShowAttachment(attachmentItem, true, attachmentFileName) == System.Windows.Forms.DialogResult.OK)
			{
				UIService.ShowWaitProgress(
					MsgResources.SavingAttachment
					, () =>
					{
						GroupConnectionTypeManager.EnsureNonVirtualGroup(currentConnection);
						ConnectionManager.DataSource.Attachment.SaveAttachment(attachmentItem, attachmentItem.Filename);
					},
					null);

				// Returns the item's ID after saving; null from this method means nothing was
				// added.
				return attachmentItem.ID;
			}

			return null;
		}

		/// <summary>
		/// With security roles unsupported everything is allowed; otherwise view access is required
		/// first, and the DeleteAttachment right then decides adding, editing and deleting alike.
		/// </summary>
		public static bool CanAddEditDelete(Connection connection)
		{
			if (!SecurityRoleManager.IsSupported)
				return true;

			if (!CanView(connection))
				return false;

			return SecurityRoleManager.HasAccess(connection, SecurityRoleRight.DeleteAttachment);
		}

		public static bool CanView(Connection connection)
		{
			if (!SecurityRoleManager.IsSupported)
				return true;

			return SecurityRoleManager.HasAccess(connection, (SecurityRoleRight.ViewAttachment));
		}

		public static byte[] ExportToBytesEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
		{
			var attachment = GetEmbeddedAttachment(connectionID, privateSubType);
			if (attachment == null)
				return null;

			return ConnectionManager.DataSource.Attachment.GetDocument(attachment);
		}

		public static byte[] ExportToBytesEmbeddedAttachment(string connectionID, string privateSubType)
		{
			// A null sub-type becomes empty, which ToPrivateAttachmentTypeEnum maps to None.
			privateSubType = StringUtils.NullToEmpty(privateSubType);
			var attachment = GetEmbeddedAttachment(connectionID, privateSubType);

			if (attachment == null)
				return null;

			return ConnectionManager.DataSource.Attachment.GetDocument(attachment);
		}
		public static string ExportToFileEmbeddedAttachment(string connectionID, string privateSubType, bool readOnly, string fileName)
		{
			privateSubType = StringUtils.NullToEmpty(privateSubType);

			// Only the file-name part of fileName is kept; the folder comes from the options or
			// the temp folder.
			var name = Path.GetFileName(fileName);
			var dir = OptionManager.Options.DefaultSaveAsDocumentPath;
			if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				dir = FileManager.TempDirectory;
			name = FileUtils.Combine(dir, name);

			var attachment = GetEmbeddedAttachment(connectionID, privateSubType);

			if (attachment == null)
				return null;

			var document = ConnectionManager.DataSource.Attachment.GetDocument(attachment);

			var dirName = Path.GetDirectoryName(name);
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(name);
			var extension = Path.GetExtension(name);
			var index = 0;
			// An existing file at the target is cleared of read-only and deleted. If deletion
			// throws IOException, the next name is tried, e.g. report.pdf, then report (1).pdf up
			// to report (99).pdf, after which a new GUID plus the extension is used. Other
			// exception types propagate.
			while (File.Exists(name))
			{
				try
				{
					FileUtils.SetFileReadOnly(name, false);
					File.Delete(name);
				}
				catch (IOException)
				{
					index++;
					if (index > 99)
					{
						name = FileUtils.Combine(dirName, string.Format(@"{0}{1}", Guid.NewGuid(), extension));
						continue;
					}

					name = FileUtils.Combine(dirName, string.Format(@"{0} ({1}){2}", fileNameWithoutExtension, index, extension));
					continue;
				}

				break;
			}

			// The returned path is the one actually written, which may differ from the requested
			// name.
			File.WriteAllBytes(name, document);


			if (readOnly)
			{
				FileUtils.SetFileReadOnly(name, true);
			}

			return name;
		}

		public static SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
		{
			// Offline mode, an unsupported store or a missing view right each yield an empty list
			// rather than null.
			if (OfflineManager.IsOffline || !ConnectionManager.DataSource.Attachment.IsSupported || !CanView(connection))
				return new SortableBindingList<AttachmentItem>();

			var attachments = ConnectionManager.DataSource.Attachment.GetAttachments(connection);

			// Administrators, and data sources that define no secure connection groups, get every
			// attachment unfiltered.
			if (SecurityManager.IsAdministrator)
				return attachments;

			if (ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSource.GetSecureConnectionGroups()))
				return attachments;

			// With no user info ID the group list stays empty, and HasAccess is then asked with
			// that empty set.
			var groupIDs = new Guid[] {};
			if (SecurityManager.UserInfoID != null)
			{
				groupIDs = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
			}

			// Iterates backwards so removing an item does not shift the entries still to be
			// checked.
			for (var i = attachments.Count - 1; i > -1; i--)
			{
				var item = attachments[i];
				if (!SecurityManager.HasAccess(item.SecurityGroup, groupIDs))
					attachments.Remove(item);
			}

			return attachments;
		}

		public static AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
		{
			return ConnectionManager.DataSource.Attachment.GetEmbeddedAttachment(connectionID, privateSubType);
		}

		public static AttachmentItem GetEmbeddedAttachment(string connectionID, string privateSubType)
		{
			return ConnectionManager.DataSource.Attachment.GetEmbeddedAttachment(connectionID, ToPrivateAttachmentTypeEnum(privateSubType));
		}
		public static bool IsAttachmentFile(string file)
		{
			if (string.IsNullOrEmpty(file))
				return false;

			foreach (var descriptor in DocumentTypeManager.Descriptors)
			{
				if (descriptor.IsDocumentFile(file))
					return true;
			}

			return false;
		}

		/// <summary>
		/// True only when every file is recognised by some document type descriptor; a null or
		/// empty array gives false.
		/// </summary>
		public static bool IsAttachmentFiles(string[] files)
		{
			if (ArrayUtils.IsNullOrEmpty(files))
				return false;

			foreach (var file in files)
			{
				if (!IsAttachmentFile(file))
					return false;
			}

			return true;
		}

		public static void SaveToFile(AttachmentItem item, string fileName, bool open)
		{
			if (item == null)
				return;

			if (string.IsNullOrEmpty(fileName))
				return;

			var result = new byte[] { };
			UIService.ShowWaitProgress(
				MsgResources.DownloadingAttachment
				, () =>
				{
					result = ConnectionManager.DataSource.Attachment.GetDocument(item);
				},
				null);

			// A null or empty download writes nothing and opens nothing.
			if (ArrayUtils.IsNullOrEmpty(result))
				return;

			File.WriteAllBytes(fileName, result);

			// A failure to launch the file is logged silently; write errors above are not caught
			// here.
			try
			{
				if (open)
					Process.Start(StringUtils.QuoteString(fileName));
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex);
			}
		}

		public static PrivateAttachmentType ToPrivateAttachmentTypeEnum(string privateAttachmentType)
		{
			if (string.IsNullOrEmpty(privateAttachmentType))
				return PrivateAttachmentType.None;
			// Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
			// not a PrivateAttachmentType member.
			return (PrivateAttachmentType)Enum.Parse(typeof(PrivateAttachmentType), privateAttachmentType);
		}

		/// <summary>
		/// Inverse of ToPrivateAttachmentTypeEnum: None becomes the empty string.
		/// </summary>
		public static string ToPrivateAttachmentTypeString(PrivateAttachmentType privateAttachmentType)
		{
			if (privateAttachmentType == PrivateAttachmentType.None)
				return string.Empty;
			return privateAttachmentType.ToString();
		}

		public static void View(AttachmentItem item)
		{
			if (item == null)
				return;
			var dir = OptionManager.Options.DefaultSaveAsDocumentPath;
			if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				dir = FileManager.TempDirectory;

			string fileName = Path.Combine(dir, Path.GetFileName(item.Filename));
			SaveToFile(item, fileName, false);

			// A temporary File connection is built around a clone of the attachment's document, so
			// pointing it at the local copy leaves item.Document unchanged. Static and Undocked
			// display modes both open embedded, and only Undocked also undocks.
			var connection = new Connection();
			connection.Name = item.Title;
			connection.ConnectionType = ConnectionType.File;
			connection.Document = item.Document.Clone();
			connection.Document.Filename = fileName;
			connection.Document.DocumentDataMode = DocumentDataMode.File;
			connection.OpenEmbedded = item.DisplayMode == ConnectionDisplayMode.Static || item.DisplayMode == ConnectionDisplayMode.Undocked;
			connection.Undocked = (item.DisplayMode == ConnectionDisplayMode.Undocked);
			ConnectionManager.OpenConnection(connection);
		}
	}
}
