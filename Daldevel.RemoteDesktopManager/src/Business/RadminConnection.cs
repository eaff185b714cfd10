using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a Radmin entry: the computer and the password the viewer signs in with.
    /// </summary>
    [Serializable]
    public class RadminConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public RadminConnection Clone()
        {
            return (RadminConnection)this.MemberwiseClone();
        }
    }
}
