using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a Spiceworks entry: the credentials that sign in to the dashboard.
    /// </summary>
    [Serializable]
    public class SpiceworksConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }

        public SpiceworksConnection Clone()
        {
            return (SpiceworksConnection)this.MemberwiseClone();
        }
    }
}
