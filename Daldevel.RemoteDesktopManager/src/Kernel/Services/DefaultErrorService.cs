using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Handles an error the program can't go on from: a cancelled prompt is left silent; any
    /// other error is logged and shown to the user.
    /// </summary>
    public class DefaultErrorService : IErrorService
    {
        public bool HandleError(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            if (ErrorManager.IsException<UserCancelConnectionException>(exception))
            {
                return true;
            }

            LogManager.LogError(exception);
            UIService.ShowErrorMessage(exception.Message);
            return true;
        }

        public bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return ErrorManager.IsException<T>(exception, messages);
        }
    }
}
