using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The user's options as the core reads them; OptionManager loads and saves them.
    /// </summary>
    public static class OptionService
    {
        public static Option Options => OptionManager.Options;

        /// <summary>
        /// Whether the log takes messages of the level (see Option.IsDebugLevel).
        /// </summary>
        public static bool IsDebugLevel(DebugLevel level)
        {
            return Options.IsDebugLevel(level);
        }

        /// <summary>
        /// Which display of a server with several a VNC/ARD entry shows when the entry says
        /// Default.
        /// </summary>
        public static VNCSelectDisplayMode DefaultVNCSelectDisplayMode => Options.DefaultVNCSelectDisplayMode;

        /// <summary>
        /// The graphics codecs of RDP entries whose level is Inherited.
        /// </summary>
        public static FreeRDPCodecLevel FreeRDPCodecLevel => Options.FreeRDPCodecLevel;

        /// <summary>
        /// The remote management server of the options, for remote commands in CustomProxyServer
        /// mode.
        /// </summary>
        public static string RemoteToolsCustomProxyServerHost => Options.RemoteToolsCustomProxyServerHost;

        public static int RemoteToolsCustomProxyServerPort => Options.RemoteToolsCustomProxyServerPort;

        /// <summary>
        /// Where remote commands run from when neither the entry nor its data source says.
        /// </summary>
        public static RemoteCommandMode RemoteToolsMode => Options.RemoteToolsMode;

        /// <summary>
        /// Writes the options file, through the registered IOptionService.
        /// </summary>
        public static void SaveOptions(bool forceSave = false)
        {
            ServiceLocator.Get<IOptionService>().SaveOptions(forceSave);
        }
    }
}
