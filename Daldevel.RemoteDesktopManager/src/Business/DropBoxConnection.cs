using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a DropBox explorer entry: the account e-mail it opens.
    /// </summary>
    [Serializable]
    public class DropBoxConnection
    {
        public string Email { get; set; }

        public DropBoxConnection Clone()
        {
            return (DropBoxConnection)this.MemberwiseClone();
        }
    }
}
