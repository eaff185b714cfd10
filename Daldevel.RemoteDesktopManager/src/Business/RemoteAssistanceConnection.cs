using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a remote assistance entry: the computer to offer help to.
    /// </summary>
    [Serializable]
    public class RemoteAssistanceConnection
    {
        public string Host { get; set; }

        public RemoteAssistanceConnection Clone()
        {
            return (RemoteAssistanceConnection)this.MemberwiseClone();
        }
    }
}
