using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Entries of the server role named by the value (e.g. HyperV).
    /// </summary>
    public class SearchServerRoleDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.ServerRole;

        public override bool IsIncluded(Connection connection, SearchItemData data) => Enum.TryParse(data.Value, true, out ServerFeatureRole role) && connection.IsOfServerRole(role);
    }
}
