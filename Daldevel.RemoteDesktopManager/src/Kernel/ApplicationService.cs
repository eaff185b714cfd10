using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The running program as the core sees it: its descriptor (name, platform, files), its
    /// version, and which product it is.
    /// </summary>
    public static class ApplicationService
    {
        public static string ApplicationName => ApplicationManager.ApplicationName;

        public static IApplicationDescriptor Descriptor => ApplicationManager.Descriptor;

        /// <summary>
        /// Whether the program is the full remote desktop manager, which offers every credential
        /// type and feature (rather than a smaller program built on the same core).
        /// </summary>
        public static bool IsRemoteDesktopManager => Descriptor != null && Descriptor.ApplicationType == ApplicationType.RemoteDesktopManager;

        public static Version Version => ApplicationManager.Version;
    }
}
