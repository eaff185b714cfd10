using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A plain folder (no sub-type); it may hold credentials for the entries inside it.
    /// </summary>
    public class GroupFolderConnectionTypeDescriptor : BaseGroupConnectionTypeDescriptor
    {
        public GroupFolderConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Folder, null, SvgNames.Group)
        {
        }
    }
}
