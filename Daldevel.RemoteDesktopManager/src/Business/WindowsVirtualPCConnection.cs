using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a Windows Virtual PC entry: the name of the local virtual machine it
    /// starts.
    /// </summary>
    [Serializable]
    public class WindowsVirtualPCConnection
    {
        public string MachineName { get; set; }

        public WindowsVirtualPCConnection Clone()
        {
            return (WindowsVirtualPCConnection)this.MemberwiseClone();
        }
    }
}
