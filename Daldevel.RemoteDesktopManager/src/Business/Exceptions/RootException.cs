using System;

namespace Daldevel.RemoteDesktopManager.Business.Exceptions
{
    /// <summary>
    /// The root entry of the data source can't be had or would stand twice.
    /// </summary>
    public class RootException : Exception
    {
        public RootException(string message) : base(message)
        {
        }
    }
}
