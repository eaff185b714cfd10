using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The root entry section of an entry: the credentials other entries can take from the root,
    /// and the version of the data layout of the data source.
    /// </summary>
    [Serializable]
    public class RootConnection
    {
        public int DataVersion { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public RootConnection Clone()
        {
            return (RootConnection)this.MemberwiseClone();
        }
    }
}
