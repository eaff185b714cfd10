using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The server refused the sign-in of the data source.
    /// </summary>
    public class RDMSLoginException : Exception
    {
        public RDMSLoginException()
        {
        }

        public RDMSLoginException(string message)
            : base(message)
        {
        }
    }
}
