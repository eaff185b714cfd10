/*
 * Describes the smart folder entry type: a misc item in the Active category that cannot be opened,
 * is never external, and has no overrides, credentials or credential repository.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SmartFolderConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public SmartFolderConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_SmartFolder, ConnectionType.SmartFolder, SvgNames.SmartFolder)
		{
			IsMisc = true;
			SupportExternal = false;
			SupportOpen = false;
			ConnectionCategory = ConnectionCategory.Active;
			SupportConnectionOverrides = false;
			SupportCredentialRepository = false;
			SupportCredentials = false;
		}
	}
}
