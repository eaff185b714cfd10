/*
 * Declares file-system helpers: read-only locations for the application, data, log, temp and
 * offline directories and files, together with path and name utilities. It also hashes a file with
 * MD5 and builds offline file names for a BaseConnectionDataSource.
 */
using System.Collections.Generic;

using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IFileService : IService
    {
        string ApplicationDataDirectory { get; }

        string ApplicationDirectory { get; }

        string ConnectionLogFileName { get; }

        string CurrentFavoriteFolderListFileName { get; }

        string CurrentMruFileName { get; }

        string DbLogFileName { get; }

        string DefaultConfigurationFileName { get; }

        string ExecutablePath { get; }
        string ForbiddenPasswordFileName { get; }

        string LocalApplicationDirectory { get; }

        string LogDebugFileName { get; }

        string LogFileName { get; }

        string OfflineDataDirectory { get; }

        /// <summary>
        /// This is the only location here with several values, so it is returned as
        /// IEnumerable&lt;string&gt; rather than as a single path.
        /// </summary>
        IEnumerable<string> RecordingDataDirectories { get; }

        string RepositoriesFileName { get; }

        string TempDirectory { get; }

        string GetDirectoryName(string path);

        string GetFileMD5Hash(string filename);

        string GetFileName(string path);

        string GetFullPath(string fileName);

        string GetImageNameFromDefaultDirectory(string filename);

        /// <summary>
        /// extension defaults to null and isMeta to false, so callers can pass only the data
        /// source.
        /// </summary>
        string GetOfflineFileName(BaseConnectionDataSource connectionDataSource, string extension = null, bool isMeta = false);

        string[] GetOfflineDataFileNames();

        string GetOfflineUserInfoFileName(BaseConnectionDataSource connectionDataSource);

        /// <summary>
        /// Takes the name and returns a new string, so callers must use the returned value.
        /// </summary>
        string ReplaceInvalidChars(string name);

        void WriteAllText(string fileName, string text);
    }
}
