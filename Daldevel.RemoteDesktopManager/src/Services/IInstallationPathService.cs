/*
 * Declares lookups of application install paths by name, with a read-only SkypeApplicationName and
 * a GetPaths method that takes an InstallationPathInfo.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IInstallationPathService : IService
    {
        string SkypeApplicationName { get; }

        /// <summary>
        /// prompt defaults to true when it is omitted.
        /// </summary>
        bool EnsureConfigured(string name, bool prompt = true);

        string GetFullPathForApplication(string applicationName);

        string GetPath(string name, bool fullPath, bool withDefault, bool select);

        string[] GetPaths(InstallationPathInfo installationPathInfo, bool fullPath, bool withDefault);
    }
}
