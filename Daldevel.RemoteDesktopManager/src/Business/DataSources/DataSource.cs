/*
 * Declares two small read-only contracts: one exposes a SecuritySubDataSource, the other a user
 * name string.
 */
using System.Xml.Serialization;

using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public interface IDatabaseConnectionDataSource
	{
		SecuritySubDataSource Security { get; }
	}

	public interface IDaldevelOnlineDriveConnectionDataSource
	{
		string UserName { get; }
	}
}
