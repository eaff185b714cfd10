/*
 * Holds the settings for a VNC connection as plain auto-properties, with no validation and no
 * defaults beyond each type's own default, so every value comes from whoever fills it in.
 */
namespace Daldevel.NativeSessions
{
		public class VNCConfiguration
	{
		public uint AuthenticationType { get; set; }

		public bool DisableClipboard { get; set; }

		public Encoding Encoding { get; set; }

		public string Host { get; set; }

		public bool IsAppleRemoteDesktop { get; set; }

		/// <summary>
		/// The password is kept as a SecureString; converting it to a plain string is left to the
		/// code that reads this object.
		/// </summary>
		public System.Security.SecureString Password { get; set; }

		public int Port { get; set; }

		public uint Quality { get; set; }

		public SessionSelectRequestType SessionSelectRequestType { get; set; }

		public string Username { get; set; }

		public bool ViewOnly { get; set; }

		public bool EmulateMiddleMouseButton { get; set; }

		public bool InvertedMouseButtons { get; set; }

		/// <summary>
		/// The four key replacement values are plain numbers with no range check; any that are not
		/// set stay zero.
		/// </summary>
		public uint AltKeyReplacement { get; set; }

		public uint CtrlKeyReplacement { get; set; }

		public uint ShiftKeyReplacement { get; set; }

		public uint WindowsKeyReplacement { get; set; }

		public string ProxyHostName { get; set; }

		public bool TrackMouseMovement { get; set; }

		public Daldevel.RemoteDesktopManager.VNCSelectDisplayMode DisplayMode { get; set; }

		public int SelectDisplayIndex { get; set; }
	}
	}
