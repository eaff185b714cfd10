/*
 * Declares a read-only result that pairs a Canceled flag with a FileName, an IncludeCredentials
 * flag and a MasterKey string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IExportModeResult
    {
        bool Canceled { get; }

        string FileName { get; }

        bool IncludeCredentials { get; }

        string MasterKey { get; }
    }
}
