/*
 * Describes the folder kind that stands for a domain, handing the base group descriptor its
 * localized name, the "Domain" sub-type and the domain icon.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A folder that stands for a domain (GroupDetails.Domain).
    /// </summary>
    public class GroupDomainConnectionTypeDescriptor : BaseGroupConnectionTypeDescriptor
    {
        /// <summary>
        /// Sub-type that marks a folder entry as a domain folder; the plain folder descriptor
        /// passes null instead.
        /// </summary>
        public const string SUB_TYPE = "Domain";

        public GroupDomainConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Domain, SUB_TYPE, SvgNames.Domain)
        {
        }
    }
}
