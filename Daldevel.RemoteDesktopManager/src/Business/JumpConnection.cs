using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The jump section of an entry: whether it reaches its host through a jump entry, and which.
    /// </summary>
    [Serializable]
    public class JumpConnection
    {
        /// <summary>
        /// The ID of the jump entry, when the entry names one of its own.
        /// </summary>
        public string ConnectionID { get; set; }

        public JumpType JumpType { get; set; }

        public JumpConnection Clone()
        {
            return (JumpConnection)this.MemberwiseClone();
        }
    }
}
