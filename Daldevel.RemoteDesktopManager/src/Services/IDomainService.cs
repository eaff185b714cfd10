/*
 * Declares helpers that take and return plain strings for user names and domains.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDomainService : IService
    {
        bool ContainsDomain(string username);

        string EnsureDomain(string userName, string domain);

        string GetDomain(string userName);

        string GetUserFullName(string domain, string username);

        /// <summary>
        /// Returns a bool and hands both parts back through out parameters, which C# requires the
        /// implementation to assign before returning.
        /// </summary>
        bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain);

        string TrimDomain(string userName);
    }
}
