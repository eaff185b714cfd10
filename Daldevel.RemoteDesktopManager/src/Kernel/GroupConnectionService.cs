/*
 * Builds group lists of entries through the IGroupConnectionService registered with
 * ServiceLocator, forwarding its arguments unchanged.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class GroupConnectionService
    {
        /// <summary>
        /// The service is looked up again on every call, so no instance is kept here.
        /// </summary>
        private static IGroupConnectionService Service => ServiceLocator.Get<IGroupConnectionService>();

        public static List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            return Service.GetConnectionGroupList(connections, showCredentialGroupOnly, loadCredentialsInSessions);
        }
    }
}
