/*
 * Describes the root entry type, a Document-category item that cannot be opened, embedded, shown
 * full screen or pinged. It still holds a domain, user name and password in connection.Root, which
 * the getters and setters read and write directly.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class RootTypeDescriptor : ConnectionTypeDescriptor
	{
		public RootTypeDescriptor()
			: base(BusinessResources.ConnectionType_Root, ConnectionType.ConnectionRoot, SvgNames.Root)
		{
			SupportOpen = false;
			SupportExternal = false;
			SupportEmbedded = false;
			SupportFullscreen = false;
			SupportPing = false;
			ConnectionCategory = ConnectionCategory.Document;
		}

		public override string GetHostDomain(Connection connection)
		{
			return connection.Root.Domain;
		}

		/// <summary>
		/// A null connection gives an empty string here.
		/// </summary>
		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			if (connection == null)
			{
				return string.Empty;
			}
			return connection.Root.Password;
		}

		public override string GetHostUserName(Connection connection)
		{
			return connection.Root.UserName;
		}

		public override string GetParameter(Connection connection)
		{
			return string.Empty;
		}

		public override void SetHostDomain(Connection connection, string domain)
		{
			connection.Root.Domain = domain;
		}

		public override bool SetHostPassword(Connection connection, string password)
		{
			connection.Root.Password = password;
			return true;
		}

		public override void SetHostUserName(Connection connection, string userName)
		{
			connection.Root.UserName = userName;
		}
	}
}
