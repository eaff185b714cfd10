using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A message for the agent of a jump session (IJumpView.SendMessage): the virtual channel it
    /// goes on, the jump it belongs to and what it asks for.
    /// </summary>
    public class JumpMessage
    {
        public string ChannelName { get; set; }

        public Guid JumpID { get; set; }

        public JumpMessageType MessageType { get; set; }
    }
}
