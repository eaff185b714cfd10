using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The jump section of an entry: whether the entry is opened through a jump host, where its
    /// command line is run on the far side (so local environment variables are not expanded).
    /// </summary>
    [Serializable]
    public class JumpCommandConnection
    {
        public bool IsJump { get; set; }

        public JumpCommandConnection Clone()
        {
            return (JumpCommandConnection)this.MemberwiseClone();
        }
    }
}
