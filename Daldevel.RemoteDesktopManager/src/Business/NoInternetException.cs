using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source needs the internet and the machine has no connection.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException()
        {
        }

        public NoInternetException(string message)
            : base(message)
        {
        }
    }
}
