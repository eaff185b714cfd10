/*
 * Declares error handling in which HandleError returns a bool and IsException constrains T to
 * Exception types.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IErrorService : IService
    {
        bool HandleError(Exception exception);

        bool IsException<T>(Exception exception, params string[] messages) where T : Exception;
    }
}
