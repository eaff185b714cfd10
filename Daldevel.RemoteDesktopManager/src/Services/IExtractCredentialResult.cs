/*
 * Declares a read-only result made of two bool options and the name for a new credential entry.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IExtractCredentialResult
    {
        bool ApplyToAllMatchingSession { get; }

        bool CreateCredentialInSameGroup { get; }

        string NewCredentialEntryName { get; }
    }
}
