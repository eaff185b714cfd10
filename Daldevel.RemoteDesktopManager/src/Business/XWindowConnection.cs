using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of an X Window entry: the XLaunch configuration file it starts.
    /// </summary>
    [Serializable]
    public class XWindowConnection
    {
        public string FileName { get; set; }

        public XWindowConnection Clone()
        {
            return (XWindowConnection)this.MemberwiseClone();
        }
    }
}
