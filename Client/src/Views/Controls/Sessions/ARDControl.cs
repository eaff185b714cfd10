/*
 * Embeds a VNC or Apple Remote Desktop session in a GTK event box. Setup builds a SessionView and
 * a VNCSession from a Connection, turning its settings into configuration values, and must run
 * before Connect, Cancel, Disconnect or showing the control, since those use the session or view
 * without a null check. After Connect, PerformAfterConnect binds the view to the session's pixel
 * buffer, starts updates and subscribes to clipboard changes. Session callbacks push resizes,
 * region updates and server clipboard text outward. GTK key, button, scroll and motion events are
 * forwarded to the session only while it is running.
 */
using System;
using System.Text;
using Client.Enums;
using Daldevel.NativeSessions;
using Daldevel.NativeSessions.Linux;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Resources;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Views.Controls.Sessions
{
	public class ARDControl : EventBox
	{
		private const uint AUTHENTIFICATION_ARD = 30;
		private const uint AUTHENTIFICATION_ARD_OBSERVE = 31;
		private const uint AUTHENTIFICATION_ARD_ASK = 32;
		private const uint AUTHENTIFICATION_MSLOGON = 113;
		private const uint AUTHENTIFICATION_ULTRA = 17;
		private const uint AUTHENTIFICATION_VNC = 2;

		private const int DEFAULT_PORT = 5900;
		private const uint QUALITY_FULL = 4;
		private const uint QUALITY_HIGH = 3;
		private const uint QUALITY_LOW = 1;
		private const uint QUALITY_MEDIUM = 2;

		/// <summary>
		/// Buttons currently held, as an OR of bits from GetMouseButtonMask; presses set bits,
		/// releases clear them, and motion resends the mask so drags keep the held buttons.
		/// </summary>
		private int mouseMask = 0;

		private IVNCSession session;
		private int status = int.MaxValue;

		public ARDControl()
		{
			// Scroll and pointer-motion events must be requested explicitly or GTK never calls
			// OnScrollEvent and OnMotionNotifyEvent; CanFocus lets the control take keyboard
			// focus.
			this.AddEvents((int)(Gdk.EventMask.ScrollMask | Gdk.EventMask.PointerMotionMask));
			this.CanFocus = true;
		}

		public DisplayStyle DisplayStyle { get; private set; }
		public SessionView SessionView { get; set; }
		/// <summary>
		/// False before Setup has created a session.
		/// </summary>
		public bool IsConnected => this.session?.IsRunning ?? false;

		public void Cancel()
		{
			this.session.Cancel();
		}

		public int Connect()
		{
			this.status = this.session.Connect();
			return this.status;
		}

		public void Disconnect()
		{
			// Unsubscribing first stops ClipboardUpdated from sending text to a session that is
			// shutting down.
			ClipboardManager.Listeners -= this.ClipboardUpdated;
			this.session.Disconnect();
		}

		public Pixbuf GetThumbnail(int width, int height)
		{
			return this.SessionView.Renderer.GetThumbnail(width, height);
		}

		public void PerformAfterConnect()
		{
			// The view is sized and the renderer bound to the session buffer before
			// StartUpdateProcess, so region updates arrive at a renderer that is already
			// initialised.
			this.SessionView.SetSize(this.session.Width, this.session.Height);

			this.SessionView.Renderer.Initialize(this.session.MemoryBuffer, this.session.Width, this.session.Height);
			this.session.StartUpdateProcess();

			ClipboardManager.Listeners += ClipboardUpdated;
		}

		public void ResetSessionViewSize()
		{
			this.SessionView.SetSize(this.session.Width, this.session.Height);
		}

		/// <summary>
		/// A port of zero or less falls back to DEFAULT_PORT, e.g. 0 becomes 5900. When MsUser is
		/// set, MsPassword is sent instead of Password. Always returns true.
		/// </summary>
		public bool Setup(Connection connection)
		{
			if (connection.VNC.Scaled)
			{ this.DisplayStyle = DisplayStyle.Scaled; }
			else
			{ this.DisplayStyle = DisplayStyle.Fullscreen; }

			this.SessionView = new SessionView(Enums.RendererType.Cairo, this.DisplayStyle);

			this.session = new VNCSession
			{
				DesktopSizeChanged = DesktopSizeChanged,
				RegionUpdated = RegionUpdated,
				ServerClipboardChanged = ServerClipboardChanged,
				VerifyCertificate = VerifyCertificate,
			};

			var configuration = new VNCConfiguration()
			{
				Host = connection.VNC.Host,
				Port = connection.VNC.Port <= 0 ? DEFAULT_PORT : connection.VNC.Port,
				Username = DomainManager.GetUserFullName(connection.VNC.MsDomain, connection.VNC.MsUser),
				Password = string.IsNullOrEmpty(connection.VNC.MsUser) ? connection.VNC.Password.ToSecureString() : connection.VNC.MsPassword.ToSecureString(),
				IsAppleRemoteDesktop = connection.ConnectionType == ConnectionType.AppleRemoteDesktop,
				Encoding = GetEncoding(connection.VNC.PreferredEncoding),
				Quality = GetQuality(connection.VNC.PreferredEncoding),
				SessionSelectRequestType = GetSessionSelectRequestType(connection.VNC.ARDSessionSelectRequestType),
				AuthenticationType = GetAuthenticationType(connection.VNC.AuthentificationType),
				DisableClipboard = connection.VNC.DisableClipboard,
				DisplayMode = connection.VNC.SelectDisplayMode,
				SelectDisplayIndex = connection.VNC.SelectDisplayIndex
			};

			this.session.Configuration = configuration;

			return true;
		}

		protected override bool OnButtonPressEvent(EventButton evnt)
		{
			if (!HasFocus)
			{
				this.GrabFocus();
				HasFocus = true;
			}

			// Example: pressing left (bit 1) and then right (bit 4) sends mask 5.
			var button = this.GetMouseButtonMask(evnt.Button);

			this.mouseMask |= button;
			this.SendMouseInput(this.mouseMask, evnt.X, evnt.Y);
			return true;
		}

		protected override bool OnScrollEvent(EventScroll evnt)
		{
			// Wheel steps are sent as a one-off mask of bit 8 (up) or 16 (down), without the held
			// buttons and with no matching release. Other directions send 0.
			var button = 0;

			if (evnt.Direction == ScrollDirection.Down)
			{
				button = this.GetMouseButtonMask(5);
			}
			else if (evnt.Direction == ScrollDirection.Up)
			{
				button = this.GetMouseButtonMask(4);
			}

			this.SendMouseInput(button, evnt.X, evnt.Y);
			return true;
		}

		protected override bool OnButtonReleaseEvent(EventButton evnt)
		{
			var button = this.GetMouseButtonMask(evnt.Button);

			// Clears only the released button's bit, e.g. mask 5 minus left leaves 4.
			this.mouseMask &= ~button;
			this.SendMouseInput(this.mouseMask, evnt.X, evnt.Y);
			return true;
		}

		protected override void OnDestroyed()
		{
			this.Disconnect();
			base.OnDestroyed();
		}

		protected override bool OnKeyPressEvent(EventKey evnt)
		{
			// Returning false while no session is running lets GTK handle the key elsewhere.
			if (this.session == null || !this.session.IsRunning)
			{ return false; }

			this.session.SendKeyboardInput(evnt.KeyValue, true);
			return true;
		}

		protected override bool OnKeyReleaseEvent(EventKey evnt)
		{
			if (this.session == null || !this.session.IsRunning)
			{ return false; }

			this.session.SendKeyboardInput(evnt.KeyValue, false);
			return true;
		}

		protected override bool OnMotionNotifyEvent(EventMotion evnt)
		{
			if (!this.IsFocus)
			{ this.GrabFocus(); }

			this.SendMouseInput(this.mouseMask, evnt.X, evnt.Y);
			return true;
		}

		protected override void OnShown()
		{
			base.OnShown();
			// The view is attached only when the control is shown, so Setup must have created
			// SessionView by then.
			this.Add(this.SessionView);
			this.ShowAll();
		}

		private static SessionSelectRequestType GetSessionSelectRequestType(ARDSessionSelectRequestType sessionSelectType)
		{
			switch (sessionSelectType)
			{
				case ARDSessionSelectRequestType.RequestWithoutUser:
					return SessionSelectRequestType.RequestWithoutUser;
				case ARDSessionSelectRequestType.RequestWithUser:
					return SessionSelectRequestType.RequestWithUser;
				// Any unlisted value means no session-select request.
				default:
					return SessionSelectRequestType.NoRequest;
			}
		}

		private void ClipboardUpdated(object sender, string text)
		{
			if (this.session == null || !this.session.IsRunning)
			{ return; }

			this.session.SendClipboard(text);
		}

		private void DesktopSizeChanged(int newWidth, int newHeight)
		{
			// The renderer is re-initialised on the same session buffer with the new size; the
			// null-conditional skips this when no renderer exists.
			ThreadManager.Invoke(delegate{ this.SessionView.Renderer?.Initialize(this.session.MemoryBuffer, newWidth, newHeight); }, false, false);
		}

		private uint GetAuthenticationType(VNCAuthentificationType type)
		{
			switch (type)
			{
				case VNCAuthentificationType.AppleVNCOverSSH:
					return AUTHENTIFICATION_ARD;
				case VNCAuthentificationType.AppleVNCOverSSHObserveOnly:
					return AUTHENTIFICATION_ARD_OBSERVE;
				case VNCAuthentificationType.AppleVNCOverSSHWithAlwaysPromptPermission:
					return AUTHENTIFICATION_ARD_ASK;
				case VNCAuthentificationType.MsLogonAuth:
					return AUTHENTIFICATION_MSLOGON;
				case VNCAuthentificationType.UltraVNC:
					return AUTHENTIFICATION_ULTRA;
				// Any type not listed uses plain VNC authentication.
				default:
					return AUTHENTIFICATION_VNC;
			}
		}

		private Daldevel.NativeSessions.Encoding GetEncoding(VNCEncoding encoding)
		{
			switch (encoding)
			{
				case VNCEncoding.HextileLossless:
					return Daldevel.NativeSessions.Encoding.Hextile;
				case VNCEncoding.Ultra:
					return Daldevel.NativeSessions.Encoding.Ultra;
				// All three Tight choices use the same encoding; they differ only in the quality
				// picked by GetQuality.
				case VNCEncoding.Tight:
				case VNCEncoding.TightQualitySlow:
				case VNCEncoding.TightQualityAverage:
					return Daldevel.NativeSessions.Encoding.Tight;
				case VNCEncoding.ZRLE:
					return Daldevel.NativeSessions.Encoding.ZRLE;
				default:
					return Daldevel.NativeSessions.Encoding.RemoteFx;
			}
		}

		private byte GetMouseButtonMask(uint button)
		{
			// Button n from 1 to 5 maps to bit 1 << (n-1); any other button gives 0, so it leaves
			// mouseMask unchanged.
			var result = 0;

			switch (button)
			{
				case 1:
					result = 1;
					break;
				case 2:
					result = 2;
					break;
				case 3:
					result = 4;
					break;
				case 4:
					result = 8;
					break;
				case 5:
					result = 16;
					break;
			}

			return (byte)result;
		}

		/// <summary>
		/// Reads the same encoding setting as GetEncoding, e.g. TightQualityAverage gives Tight
		/// encoding with QUALITY_MEDIUM, and any unlisted setting gets QUALITY_HIGH.
		/// </summary>
		private uint GetQuality(VNCEncoding encoding)
		{
			switch (encoding)
			{
				case VNCEncoding.TightQualitySlow:
					return QUALITY_LOW;
				case VNCEncoding.TightQualityAverage:
					return QUALITY_MEDIUM;
				case VNCEncoding.Ultra:
					return QUALITY_FULL;
				default:
					return QUALITY_HIGH;
			}
		}


		private void RegionUpdated(int x, int y, int width, int height)
		{
			this.SessionView.Renderer.RegionUpdated(new Rectangle(x, y, width, height));
		}

		private void SendMouseInput(int mask, double x, double y)
		{
			if (this.session == null || !this.session.IsRunning)
			{ return; }

			// Widget coordinates are truncated to int and mapped by SessionView into
			// remote-desktop coordinates, which matters when the view is scaled.
			var (X, Y) = this.SessionView.ScaleInput((int)x, (int)y);
			this.session.SendMouseInput(mask, X, Y);
		}

		private void ServerClipboardChanged(string text)
		{
			// Text from the server replaces the local clipboard contents.
			ClipboardManager.SetText(text);
		}

		private int VerifyCertificate(IntPtr data, int size)
		{
			return 0;
		}
	}
}
