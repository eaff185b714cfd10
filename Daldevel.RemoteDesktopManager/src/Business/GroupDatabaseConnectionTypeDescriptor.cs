using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A folder that stands for a database: its kind, provider and connection string
    /// (GroupDetails).
    /// </summary>
    public class GroupDatabaseConnectionTypeDescriptor : BaseGroupConnectionTypeDescriptor
    {
        public const string SUB_TYPE = "Database";

        public GroupDatabaseConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Database, SUB_TYPE, SvgNames.Database)
        {
        }
    }
}
