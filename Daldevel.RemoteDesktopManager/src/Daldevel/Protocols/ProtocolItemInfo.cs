using System;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A file or folder of a listing.
    /// </summary>
    public class ProtocolItemInfo
    {
        public bool IsFile { get; set; }

        public DateTime Modified { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }
    }
}
