using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user chose to stay offline while the data source was going online: the switch is abandoned.
    /// </summary>
    public class GoOfflineException : Exception
    {
        public GoOfflineException()
        {
        }

        public GoOfflineException(string message)
            : base(message)
        {
        }
    }
}
