using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The command line section of an entry: the host the command targets and the credentials it
    /// runs with. The command itself is Connection.CommandLine.
    /// </summary>
    [Serializable]
    public class CmdConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public CmdConnection Clone()
        {
            return (CmdConnection)this.MemberwiseClone();
        }
    }
}
