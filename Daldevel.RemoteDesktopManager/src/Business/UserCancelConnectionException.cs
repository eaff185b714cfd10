using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user cancelled a prompt that opening the data source needed (its password, a
    /// sign-in...); the opening stops without an error message.
    /// </summary>
    public class UserCancelConnectionException : Exception
    {
        public UserCancelConnectionException()
        {
        }

        public UserCancelConnectionException(string message)
            : base(message)
        {
        }
    }
}
