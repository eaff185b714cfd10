// Stand-in for Rebex.Net's listing item (Rebex FTP is not to be used here).
using System;

namespace Rebex.Net
{
    /// <summary>
    /// A file or folder of a listing.
    /// </summary>
    public class FtpItem
    {
        public FtpItem(string name, long size, bool isFile, DateTime modified)
        {
            this.Name = name;
            this.Size = size;
            this.IsFile = isFile;
            this.Modified = modified;
        }

        public bool IsFile { get; }

        public DateTime Modified { get; }

        public string Name { get; }

        public long Size { get; }
    }
}
