/*
 * Describes the session tool entry type, a Document-category item that cannot be opened, embedded,
 * shown full screen or pinged.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SessionToolDescriptor : ConnectionTypeDescriptor
	{
		public SessionToolDescriptor()
			: base(BusinessResources.ConnectionType_SessionTool, ConnectionType.SessionTool, SvgNames.SessionTool)
		{
			SupportOpen = false;
			SupportExternal = false;
			SupportEmbedded = false;
			SupportFullscreen = false;
			SupportPing = false;
			ConnectionCategory = ConnectionCategory.Document;
		}

		public override DataPrivateKey GetPrivateKey(Connection connection)
		{
			if (connection == null)
			{
				return null;
			}

			// A key is returned only for the SSHKeygen tool and is built from connection.Terminal;
			// any other tool gives null.
			if (connection.Tools.ConnectionType != SessionToolConnectionType.SSHKeygen)
			{
				return null;
			}
			return connection.Terminal.ToPrivateKey();
		}
	}
}
