using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The Citrix section of an entry: the host and port of an ICA session (or the launch file of
    /// the certificate-issuer modes), and the web interface URL and account of a Citrix web entry.
    /// </summary>
    [Serializable]
    public class CitrixConnection
    {
        public CitrixType CitrixType { get; set; }

        /// <summary>
        /// The launch file used by the certificate-issuer modes.
        /// </summary>
        public string FileName { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The port of the host; 0 when none is given.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The address of the web interface a Citrix web entry opens.
        /// </summary>
        public string Url { get; set; }

        public string UserName { get; set; }

        public CitrixConnection Clone()
        {
            return (CitrixConnection)this.MemberwiseClone();
        }
    }
}
