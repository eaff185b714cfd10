/*
 * Describes the connection repository entry type: a misc item in the Active category that is never
 * opened externally and carries no credentials.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class RepositoryConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public RepositoryConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_Repository, ConnectionType.ConnectionRepository, SvgNames.Repository)
		{
			IsMisc = true;
			ConnectionCategory = ConnectionCategory.Active;
			SupportExternal = false;
			SupportCredentials = false;
		}
	}
}
