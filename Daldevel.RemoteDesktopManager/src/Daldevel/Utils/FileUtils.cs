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

        public static void SetFileReadOnly(string fileName, bool readOnly)
        {
            new FileInfo(fileName).IsReadOnly = readOnly;
        }

        /// <summary>
        /// The text of the file (UTF-8, or as its byte-order mark says); empty when it does not
        /// exist.
        /// </summary>
        public static string ReadAllText(string fileName)
        {
            return File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty;
        }

        /// <summary>
        /// The name without the characters a file name may not hold.
        /// </summary>
        public static string TrimIllegalFileChars(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            var invalid = Path.GetInvalidFileNameChars();
            var result = new System.Text.StringBuilder(fileName.Length);
            foreach (var c in fileName)
            {
                if (System.Array.IndexOf(invalid, c) < 0)
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }
    }
}
