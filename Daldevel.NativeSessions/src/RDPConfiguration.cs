/*
 * Holds the settings for one remote desktop connection as a flat set of public get/set
 * auto-properties. The class has no constructor logic, validation or defaults. Every property
 * starts at its type's default until a caller sets it: null for strings, arrays and the
 * SecureString, zero for numbers, false for flags, and the zero value for each enum. Nothing here
 * ties related properties together, so any consistency between them is up to whoever fills or
 * reads the object.
 */
using System;
using System.Security;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.NativeSessions
{
    public class RDPConfiguration
    {

        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Password is a SecureString while GatewayPassword below is a plain string, so the two
        /// credentials are stored differently and must be read back in different ways.
        /// </summary>
        public SecureString Password { get; set; }
        public int CodecLevel { get; set; }
        public ScreenColor ScreenColor { get; set; }
        public bool UseNLA { get; set; }
        public bool UseTLS { get; set; }
        public bool PromptCredentialOnce { get; set; }
        public RDPScreenSizingMode ScreenSizingMode { get; set; }
        public ScreenSize ScreenSize { get; set; }
        /// <summary>
        /// Height and Width are independent ints next to ScreenSize and ScreenSizingMode; setting
        /// any one of them does not change the others.
        /// </summary>
        public int Height { get; set; }
        public int Width { get; set; }
        public bool SmartSizing { get; set; }// Fit session to control
        public bool AlwaysPromptCredential { get; set; }
        public bool UseConsoleMode { get; set; }
        public bool UseRestrictAdminMode { get; set; }

        public bool RedirectAudioCapture { get; set; }
        public int RedirectAudio { get; set; }

        public string PreConnectionBlob { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectSerialPorts { get; set; }
        public bool RedirectHardDrives { get; set; }
        public bool RedirectAllDrives { get; set; }
        public bool RedirectHomeFolder { get; set; }
        public bool RedirectSpecificFolders { get; set; }
        /// <summary>
        /// RedirectedDrives is null until assigned, and nothing here links it to
        /// RedirectSpecificFolders or the other drive flags.
        /// </summary>
        public string[] RedirectedDrives { get; set; }
        public bool RedirectClipboard { get; set; }
        public bool RedirectSmartCards { get; set; }

        public int KeyboardLayoutID { get; set; }
        public bool SendUnicode { get; set; }

        public bool UseAlternateShell { get; set; }
        public bool UseSeamlessMode { get; set; }
        public bool UseExecuteAfterLogin { get; set; }
        public string AlternateShell { get; set; }
        public string ShellWorkingDirectory { get; set; }
        public string RemoteApplicationProgram { get; set; }
        public string RemoteApplicationCmdLine { get; set; }
        public string AfterLoginProgram { get; set; }
        public int AfterLoginDelay { get; set; }

        public bool DisableWallpaper { get; set; }
        public bool AllowFontSmoothing { get; set; }
        public bool AllowDesktopComposition { get; set; }
        public bool EnableBitmapCache { get; set; }
        public bool DisableFullWindowDrag { get; set; }
        public bool DisableMenuAnims { get; set; }
        public bool DisableThemes { get; set; }

        public string LoadBalancingInfo { get; set; }

        public AuthentificationLevel AuthentificationLevel { get; set; }
        public string GatewayHostname { get; set; }
        /// <summary>
        /// GatewayPort is unsigned while Port is a signed int, so copying a value between them
        /// needs an explicit cast.
        /// </summary>
        public UInt32 GatewayPort { get; set; }
        public string GatewayUsername { get; set; }
        public string GatewayPassword { get; set; }
        public string GatewayDomain { get; set; }
        public bool GatewayBypassLocal { get; set; }
        public bool OpenGatewayIfNoPing { get; set; }
        public RDPGatewayProfileUsageMethod GatewayProfileUsageMethod { get; set; }
        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; }
        public string HyperVInstance { get; set; }
        public bool UseEnhancedMode { get; set; }
        public RDPType RDPType { get; set; }
    }
}
