/*
 * Base for every data entry descriptor. It maps DataEntryConnectionType onto the base TypeValue
 * and derives the identifiers (NameID, TypeID, HtmlStyleName) from the type, the subtype and the
 * class name. It supplies default exports that subclasses override: an empty HTML wrapper, a
 * self-closing XML element and null CSV arrays. Subclass constructors fill a shared list of
 * clipboard actions whose handlers call CopyToClipboardCustomData. It also resolves credentials
 * for export and matches descriptors by type plus subtype, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;

namespace Daldevel.RemoteDesktopManager.Business
{
	[Obfuscation]
	public abstract partial class DataEntryConnectionTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor, ITypeDescriptor
	{
		/// <summary>
		/// Filled by subclass constructors; ClipboardCustomActions hands out a fresh array on each
		/// read, so callers cannot change this list.
		/// </summary>
		private readonly List<ConnectionCustomAction> clipboardCustomActionList = new List<ConnectionCustomAction>();

		protected DataEntryConnectionTypeDescriptor(String name, DataEntryConnectionType connectionType, String svgName)
			: base(name, connectionType, null, null, svgName)
		{
		}

		public virtual DataEntryCategory Category => DataEntryCategory.General;

		public ConnectionCustomAction[] ClipboardCustomActions => this.ClipboardCustomActionList.ToArray();

		public DataEntryConnectionType ConnectionType {
			// The type is stored as the base's untyped TypeValue and cast back here; only
			// subclasses may reassign it.
			get { return (DataEntryConnectionType)this.TypeValue; }
			protected set { this.TypeValue = value; }
		}

		public virtual String HelpDescription => "This entry is used to store a '" + this.Name + "' data entry.";
		/// <summary>
		/// If SubType is null the concatenation adds nothing, so the name is just the enum name.
		/// The same string serves as the HTML wrapper key and as the default XML element name.
		/// </summary>
		public String HtmlStyleName => this.ConnectionType.ToString() + this.SubType;
		public override ImagePaletteType ImagePaletteType => ImagePaletteType.Custom;// no palette for data entry

		/// <summary>
		/// Example: DataEntryBankConnectionTypeDescriptor first becomes "DataEntryBank", and the
		/// second Replace leaves "Bank".
		/// </summary>
		public override String NameID => this.GetType().Name
													  .Replace("ConnectionTypeDescriptor", string.Empty)
													  .Replace("DataEntry", string.Empty);

		public virtual Boolean SupportExternal => false;

		public override String TypeID => DataEntryConnectionTypeService.GetTypeID(this.ConnectionType, this.SubType);

		protected List<ConnectionCustomAction> ClipboardCustomActionList => this.clipboardCustomActionList;

		public static DataEntryConnectionType ToDataEntryConnectionType(Object connectionTypeValue)
		{
			// A null value maps to Unknown; any other value is cast straight to the enum.
			if (connectionTypeValue == null)
				return DataEntryConnectionType.Unknown;

			return (DataEntryConnectionType)connectionTypeValue;
		}

		public virtual String ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			StringBuilder html = new StringBuilder();

			HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);
			HtmlExportService.WriteItemContentEnd(html);
			return html.ToString();
		}

		public virtual String ExportToXml(Connection connection)
		{
			return string.Format("<{0}/>", this.HtmlStyleName);
		}

		/// <summary>
		/// Get the credential information for this entry.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="exportMode">A mode is passed to determine if the call is for a normal export or for overview</param>
		/// <param name="userName">If override</param>
		/// <param name="domain">If override</param>
		/// <param name="password">If override</param>
		/// <param name="dataEntryConnectionType">Override the data entry connection type processed</param>
		public CredentialInfo GetCredentialInfo(Connection connection, HtmlExportMode exportMode, String userName, String domain, String password, DataEntryConnectionType dataEntryConnectionType)
		{
			// A new CredentialInfo with no fields set is what is returned for a reference to
			// another entry.
			var credentialInfo = new CredentialInfo(); //type NONE

			// Resolved credentials are used only for an overview, and only when the data source
			// setting allows it; a normal export skips to the host lookup below.
			if (exportMode == HtmlExportMode.ConnectionOverview && DataSourceService.DataSourceSettings.ResolveCredentialsInOverview)
			{
				credentialInfo = CredentialTypeManager.GetProcessedCredentials(connection, dataEntryConnectionType);
				// Either a user name or a password counts as a usable result; the domain alone
				// does not.
				if (!String.IsNullOrEmpty(credentialInfo.UserName) || !String.IsNullOrEmpty(credentialInfo.Password))
					return credentialInfo;

				// We have no info so fallback to the default value
				credentialInfo.UserName = userName;
				credentialInfo.Domain = domain;
				credentialInfo.Password = password;

				return credentialInfo;
			}

			// Credentials that point to another entry are not resolved here, so the result stays
			// empty.
			if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category == CredentialCategory.ReferenceToOtherEntry)
				return credentialInfo; // type NONE

			// Only null triggers the host lookup; an empty string passed by the caller is kept as
			// an explicit override.
			credentialInfo.UserName = userName ?? ConnectionTypeService.GetHostUserName(connection, false);
			credentialInfo.Domain = domain ?? ConnectionTypeService.GetHostDomain(connection, false);
			credentialInfo.Password = password ?? ConnectionTypeService.GetHostPassword(connection, false);

			return credentialInfo;
		}

		public virtual String[] GetCsvColumns(Connection connection)
		{
			// The default is null rather than an empty array; the paired GetCsvValues also returns
			// null.
			return null;
		}

		public virtual String[] GetCsvValues(Connection connection)
		{
			return null;
		}
		
		public virtual String HtmlExportProtectedData(String data, String password)
		{
			// Each call creates a new Guid, so several protected values on one page get distinct
			// span ids for the decryptText call. The ciphertext comes from GibberishAesEncrypt
			// with the given password.
			return string.Format("<span id=\"{0}\" data=\"{1}\"><a class=\"encrypted\" onclick=\"javascript:decryptText('{0}')\">******</a></span>", Guid.NewGuid(), EncryptionUtils.GibberishAesEncrypt(data, password));
		}

		public override Boolean IsOfType(Object connectionType, String connectionSubType)
		{
			// A null subtype and an empty subtype compare equal, and ToUpper makes the match
			// case-insensitive, so "abc" matches "ABC".
			return this.ConnectionType == DataEntryConnectionTypeDescriptor.ToDataEntryConnectionType(connectionType) && StringUtils.NullToEmpty(this.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
		}

		public Boolean IsOfType(DataEntryConnectionType connectionType, String connectionSubType)
		{
			return this.ConnectionType == connectionType && StringUtils.NullToEmpty(this.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
		}

		public override String TypeName(Connection connection)
		{
			String result = "Data";

			if (connection != null)
			{
				List<String> settings = new List<String>(connection.DataEntry.ConnectionTypeInfos.Length);

				foreach (var paramDataEntry in connection.DataEntry.ConnectionTypeInfos)
				{
					// Infos with no registered descriptor are skipped. Example: two infos whose
					// descriptors are named A and B produce "Data (A, B)"; if none are found, or
					// the connection is null, the result is just "Data".
					var info = DataEntryConnectionTypeService.Find(paramDataEntry.DataEntryConnectionType, paramDataEntry.SubConnectionType);
					if (info != null)
						settings.Add(info.Name);
				}

				if (settings.Count > 0)
					result += " (" + StringUtils.Concat(settings.ToArray(), ", ") + ")";
			}

			return result;
		}

		internal static String GetXmlNode(String name, String value)
		{
			// XmlConvert.EncodeName escapes characters that are not allowed in element names, so
			// any field name yields a valid tag.
			return String.Format("<{0}>{1}</{0}>", XmlConvert.EncodeName(name), StringUtils.XmlEncode(value));
		}

		internal DataEntryConnectionTypeInfo GetDataEntryConnectionTypeInfo(Connection connection)
		{
			// Matches on type only, ignoring SubType, and returns null when the entry holds no
			// info of this type.
			return connection.DataEntry.ConnectionTypes.Where(ct => ct.DataEntryConnectionType == this.ConnectionType).FirstOrDefault();
		}

		protected static Boolean CopyToClipboardCustomData(Object sender, Connection connection, String value)
		{
			ConnectionCustomAction ccustomAction = sender as ConnectionCustomAction;
			// Without a ConnectionCustomAction there is no Text for the record or the message, so
			// nothing is copied and the method returns false.
			if (ccustomAction == null)
				return false;

			ClipboardService.Copy(value);
			DataEntryConnectionTypeService.TouchCopyCustomData(connection, ccustomAction.Text);
			UserNotificationService.ShowStatusToolTip(MsgResources.ClipboardNotification, string.Format(MsgResources.CustomDataCopiedInTheClipboard, ccustomAction.Text), ImageResources.GetSvgLargeImage(ccustomAction.SvgName));

			return true;
		}
	}
}
