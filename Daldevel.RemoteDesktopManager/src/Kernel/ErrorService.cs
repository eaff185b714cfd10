using System;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The registered IErrorService.
    /// </summary>
    public static class ErrorService
    {
        /// <summary>
        /// True when the error was dealt with (told to the user, or a cancellation). Without a
        /// registered error service (no user interface), the error is only logged and false is
        /// returned.
        /// </summary>
        public static bool HandleError(Exception exception)
        {
            var service = ServiceLocator.TryGet<IErrorService>();
            if (service == null)
            {
                Managers.LogManager.LogError(exception);
                return false;
            }

            return service.HandleError(exception);
        }
    }
}
