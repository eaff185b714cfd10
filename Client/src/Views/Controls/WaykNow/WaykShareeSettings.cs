/*
 * Holds the connection, authentication and display options that WaykSharee reads when it builds
 * its native session. Initialize may overwrite Hostname and DenAddress with values from its remote
 * lookup, so this object is changed while in use.
 */
using Daldevel.Wayk.Native;
using rdm = Daldevel.RemoteDesktopManager;

namespace Client.Views.Controls.WaykNow
{
	public class WaykShareeSettings
    {
        public string Hostname { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string DenAddress { get; set; }

        public bool UseWaykDen { get; set; }

        public string RegistrationSerial { get; set; }

        public bool IsEnterpriseVersion { get; set; }

        public string FriendlyName { get; set; }

        public string FriendlyText { get; set; }

        public string Answer { get; set; }

        public string UniqueID { get; set; }

        /// <summary>
        /// Cast to uint when it is passed into the native settings.
        /// </summary>
        public int Port { get; set; } = 4489;

        public bool DisableWallpaper { get; set; }

        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnimation { get; set; }

        public uint QualityMode { get; set; } = (uint)NowQualityMode.Smooth;

        /// <summary>
        /// Stored as an int but narrowed to a byte before the authentication switch, so only the
        /// Pfp, Pfs and Pts values are accepted.
        /// </summary>
        public int AuthType { get; set; } = (int)NowAuthType.Pfs;

        public string Language { get; set; } = "en";

        public int AuthTimeout { get; set; } = 20;

        public uint LoginSessionType { get; set; }
    }
}
