using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The action failed for a reason the user can fix (a wrong password, a locked user...): it may be tried again.
    /// </summary>
    public class ActionFailedRetryException : Exception
    {
        public ActionFailedRetryException()
        {
        }

        public ActionFailedRetryException(string message)
            : base(message)
        {
        }
    }
}
