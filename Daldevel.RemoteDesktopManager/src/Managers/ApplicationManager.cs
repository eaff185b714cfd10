/*
 * Holds the process-wide descriptor, Linux unless reassigned; Version uses the entry assembly and
 * falls back to this assembly's version when there is none.
 */
using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ApplicationManager
    {
        public static IApplicationDescriptor Descriptor { get; set; } = new LinuxApplicationDescriptor();

        public static string ApplicationName => Descriptor.ApplicationName;

        public static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? typeof(ApplicationManager).Assembly.GetName().Version;
    }
}
