using System;
using System.Diagnostics;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// What the program runs on.
    /// </summary>
    public static class SystemService
    {
        /// <summary>
        /// The program's version.
        /// </summary>
        public static string AssemblyVersion => (Assembly.GetEntryAssembly() ?? typeof(SystemService).Assembly).GetName().Version.ToString();

        /// <summary>
        /// The runtime the program runs on (Mono or .NET) and its version.
        /// </summary>
        public static string DotNetRunTime
        {
            get
            {
                var mono = Type.GetType("Mono.Runtime");
                var displayName = mono?.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null) as string;
                return string.IsNullOrEmpty(displayName) ? ".NET " + Environment.Version : "Mono " + displayName;
            }
        }

        /// <summary>
        /// Whether the program runs under a debugger (a developer's run), which shows more detail
        /// in error messages.
        /// </summary>
        public static bool IsDevelopmentComputer => Debugger.IsAttached;

        /// <summary>
        /// "64-bit" or "32-bit", as the process runs.
        /// </summary>
        public static string RunningArchitectureBit => Environment.Is64BitProcess ? "64-bit" : "32-bit";
    }
}
