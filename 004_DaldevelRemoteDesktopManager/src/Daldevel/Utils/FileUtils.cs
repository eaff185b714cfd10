using System.IO;

namespace Daldevel.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Joins a folder and a file name; a null part counts as empty.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty);
        }

        /// <summary>
        /// The size of the file in bytes; 0 when it does not exist.
        /// </summary>
        public static long GetFileSize(string fileName)
        {
            var info = new FileInfo(fileName);
            return info.Exists ? info.Length : 0;
        }
    }
}
