using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One port forward of an SSH terminal or port forward entry: the local (or remote) address
    /// it listens on and the address it forwards to; a Dynamic forward has no destination.
    /// </summary>
    [Serializable]
    public class TerminalPortForward
    {
        public string Destination { get; set; }

        public int DestinationPort { get; set; }

        public PortForwardMode Mode { get; set; }

        public string Source { get; set; }

        public int SourcePort { get; set; }

        public TerminalPortForward Clone()
        {
            return (TerminalPortForward)this.MemberwiseClone();
        }
    }
}
