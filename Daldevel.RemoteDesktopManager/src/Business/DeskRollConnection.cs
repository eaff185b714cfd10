using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a DeskRoll entry: the account it signs in with.
    /// </summary>
    [Serializable]
    public class DeskRollConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }

        public DeskRollConnection Clone()
        {
            return (DeskRollConnection)this.MemberwiseClone();
        }
    }
}
