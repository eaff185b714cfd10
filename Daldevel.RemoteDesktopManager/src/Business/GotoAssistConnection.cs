using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a GoToAssist entry: the account e-mail (its user name) and password.
    /// </summary>
    [Serializable]
    public class GotoAssistConnection
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public GotoAssistConnection Clone()
        {
            return (GotoAssistConnection)this.MemberwiseClone();
        }
    }
}
