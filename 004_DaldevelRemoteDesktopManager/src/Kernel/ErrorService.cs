using System;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The registered IErrorService.
    /// </summary>
    public static class ErrorService
    {
        private static IErrorService Service => ServiceLocator.Get<IErrorService>();

        /// <summary>
        /// True when the error was dealt with (told to the user, or a cancellation).
        /// </summary>
        public static bool HandleError(Exception exception)
        {
            return Service.HandleError(exception);
        }
    }
}
