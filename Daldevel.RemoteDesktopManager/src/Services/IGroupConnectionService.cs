/*
 * Declares group queries over Connection arrays, returning a List in one case and an array in the
 * other.
 */
using System.Collections.Generic;

using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IGroupConnectionService : IService
    {
        /// <summary>
        /// Both flags have defaults, false and true, so a call that passes only the array uses
        /// those values.
        /// </summary>
        List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true);

        Connection[] GetAvailableGroups(Connection[] allConnections, Connection includeConnection);
    }
}
