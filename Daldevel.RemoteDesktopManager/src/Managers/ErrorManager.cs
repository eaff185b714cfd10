using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Recognising errors, also when they come wrapped in other exceptions.
    /// </summary>
    public static class ErrorManager
    {
        /// <summary>
        /// Whether the exception, or one it wraps, is a T whose message holds one of the messages
        /// (any T when no message is given).
        /// </summary>
        public static bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is T && (messages == null || messages.Length == 0 || messages.Any(m => current.Message.Contains(m))))
                {
                    return true;
                }

                if (current is AggregateException aggregate && aggregate.InnerExceptions.Any(e => IsException<T>(e, messages)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether the exception, or one it wraps, is a SQL Server error of one of the numbers
        /// (any number when none is given).
        /// </summary>
        public static bool IsSQLException(Exception exception, params int[] numbers)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is System.Data.SqlClient.SqlException sqlException && (numbers == null || numbers.Length == 0 || numbers.Contains(sqlException.Number)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
