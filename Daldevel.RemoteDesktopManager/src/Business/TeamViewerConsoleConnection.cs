using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a TeamViewer console entry: the credentials that sign in to the web
    /// console.
    /// </summary>
    [Serializable]
    public class TeamViewerConsoleConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }

        public TeamViewerConsoleConnection Clone()
        {
            return (TeamViewerConsoleConnection)this.MemberwiseClone();
        }
    }
}
