using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The online service can't be reached (or its sign-in failed): the data source should go offline, when it may.
    /// </summary>
    public class TryGoOfflineException : Exception
    {
        public TryGoOfflineException()
        {
        }

        public TryGoOfflineException(string message)
            : base(message)
        {
        }
    }
}
