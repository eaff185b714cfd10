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

        public static void LogDebug(string message, DebugLevel level = DebugLevel.Debug)
        {
            if (OptionManager.Options.IsDebugLevel(level))
            {
                Write(level.ToString(), message);
            }
        }

        public static void LogError(string message)
        {
            Write("Error", message);
        }

        public static void LogError(Exception exception)
        {
            Write("Error", exception.ToString());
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

        public static void LogSilentError(Exception exception, bool isDebug = false)
        {
            LogSilentError(exception.ToString(), isDebug);
        }

        public static void LogToFile(string fileName, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(fileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }

        private static void Write(string level, string message)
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
