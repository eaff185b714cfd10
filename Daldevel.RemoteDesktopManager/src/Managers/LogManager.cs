using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the application log: one dated line per message in the log file.
    /// </summary>
    public static class LogManager
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// Writes the line when the options ask for that debug level; with force, whatever the
        /// level.
        /// </summary>
        public static void LogDebug(string message, DebugLevel level = DebugLevel.Debug, bool force = false)
        {
            if (force || OptionManager.Options.IsDebugLevel(level))
            {
                Write(level.ToString(), message);
            }
        }

        /// <summary>
        /// HandleException marks an error that the caller has dealt with (it goes on without
        /// telling the user).
        /// </summary>
        public static void LogDebug(Exception exception, DebugLevel level = DebugLevel.Debug, bool HandleException = false)
        {
            LogDebug((HandleException ? "[Handled] " : string.Empty) + exception, level);
        }

        public static void LogDebug(Exception exception, bool force, bool HandleException)
        {
            LogDebug((HandleException ? "[Handled] " : string.Empty) + exception, DebugLevel.Debug, force);
        }

        /// <summary>
        /// Writes the error at the debug level only, without passing it to the error handling.
        /// </summary>
        public static void LogDebugErrorWithoutErrorHandling(Exception exception)
        {
            LogDebug(exception.ToString(), DebugLevel.Debug);
        }

        public static void LogError(string message)
        {
            Write("Error", message);
        }

        /// <summary>
        /// Writes the error; true once it is written.
        /// </summary>
        public static bool LogError(Exception exception)
        {
            Write("Error", exception.ToString());
            return true;
        }

        public static void LogInfo(string message)
        {
            Write("Information", message);
        }

        /// <summary>
        /// Logs an error that the user is not told about.
        /// </summary>
        public static void LogSilentError(string message, bool isDebug = false)
        {
            Write(isDebug ? "Debug" : "Error", message);
        }

        /// <summary>
        /// Logs an error that the user is not told about; true when it is the user's own cancel
        /// (UserCancelConnectionException), which the caller then treats as a cancel.
        /// </summary>
        public static bool LogSilentError(Exception exception, bool isDebug = false)
        {
            LogSilentError(exception.ToString(), isDebug);
            return ErrorManager.IsException<Business.UserCancelConnectionException>(exception);
        }

        /// <summary>
        /// Writes the error that the user is not told about, without passing it to the error
        /// handling.
        /// </summary>
        public static void LogSilentErrorWithoutErrorHandling(Exception exception)
        {
            LogSilentError(exception.ToString());
        }

        public static void LogToFile(string fileName, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(fileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }

        internal static void Write(string level, string message)
        {
            try
            {
                LogToFile(FileService.LogFileName, $"[{level}] {message}");
            }
            catch (IOException)
            {
                Console.Error.WriteLine($"[{level}] {message}");
            }
        }
    }
}
