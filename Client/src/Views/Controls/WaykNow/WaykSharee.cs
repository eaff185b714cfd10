/*
 * Wraps a native remote-control sharee object as an ISession and turns its callbacks into this
 * class's events. Initialize can first refresh the host's connection details from a lookup
 * service, then sets the native UI language and builds NowSharee from Settings. It then caches the
 * sharee's sub-objects, can attach a Den, and hooks the native callbacks. Connect is expected
 * next, then Start, which sizes the codec and gives Renderer a pixel buffer. Graphics updates are
 * decoded into that buffer, and the changed rectangle is passed to the renderer on the UI thread.
 * Chat, exec and file-transfer channels are stored only once the sharee reports them open.
 */
using Daldevel.NativeSessions;
using Daldevel.Wayk.Net;
using Daldevel.Wayk.Native;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Managers = Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Controls.WaykNow
{
    public class WaykSharee : ISession
    {
        /// <summary>
        /// Made with the session, for CreateInvitation, OpenLink, GetTargetID and GetDenUrl.
        /// </summary>
        private readonly NowInvitation nowInvitation = new NowInvitation();
        /// <summary>
        /// Set by Initialize from the NowSharee it creates, so members that use these fields need a
        /// successful Initialize first.
        /// </summary>
        private NowAccess nowAccess;
        private NowApp nowApp;
        private NowAuth nowAuth;
        private NowCapabilities nowCapabilities;
        /// <summary>
        /// The chat, exec and file-transfer fields stay null until WaykSharee_OnChannelOpen
        /// receives a channel of that type. The methods that send chat, run commands or move files
        /// need that channel to be open.
        /// </summary>
        private NowChatChannel nowChat;
        private NowCodec nowCodec;
        private NowExecChannel nowExec;
        private NowFileTransferChannel nowFileTransfer;
        private NowInput nowInput;
        private NowKeyboard nowKeyboard;
        private NowLicense nowLicense;
        private NowPfp nowPfp;
        private NowSettings nowSettings;
        private NowSharee nowSharee;
        private NowSurfaceManager nowSurfaceManager;
        public delegate void OnAccessControlEnabledHandler();
        public delegate void OnAccessControlFailedHandler(string reason);
        public delegate void OnAccessControlStateChangedHandler(WaykAccessControl control, bool enabled);
        public delegate void OnFileTransferAbortedHandler(ushort id);
        public delegate void OnFileTransferCancelledHandler(ushort id);
        public delegate void OnFileTransferFinishedHandler(ushort id);
        public delegate void OnFileTransferResumedHandler(ushort id);
        public delegate void OnFileTransferSuspendedHandler(ushort id);
        public delegate void OnFileTransferUpdatedHandler(NowFileTransferSession session);
        public delegate bool OnInfoAssociatedHandler(string msg, int flags);
        public delegate void OnMouseCursorHandler(IntPtr cursor);
        public delegate void OnNameChangedHandler(string friendlyname);
        public delegate void OnOutputtedHandler(IntPtr session, string output);
        public delegate bool OnShareeTerminatedHandler(bool passive, string msg);
        public delegate string OnSyncedHandler();
        public delegate void OnTextedHandler(string msg, uint timestamp);

        public event OnAccessControlEnabledHandler OnAccessControlEnabled;

        public event OnAccessControlFailedHandler OnAccessControlFailed;

        public event OnAccessControlStateChangedHandler OnAccessControlStateChanged;

        public event OnFileTransferAbortedHandler OnFileTransferAborted;

        public event OnFileTransferCancelledHandler OnFileTransferCancelled;

        public event OnFileTransferFinishedHandler OnFileTransferFinished;

        public event OnFileTransferResumedHandler OnFileTransferResumed;

        public event OnFileTransferSuspendedHandler OnFileTransferSuspended;

        public event OnFileTransferUpdatedHandler OnFileTransferUpdated;

        /// <summary>
        /// Its bool result goes back to the native sharee through WaykSharee_OnAssociateInfo; with
        /// no subscriber, false is returned.
        /// </summary>
        public event OnInfoAssociatedHandler OnInfoAssociated;

        public event OnMouseCursorHandler OnMouseCursor;

        public event OnNameChangedHandler OnNameChanged;

        public event OnOutputtedHandler OnOutputted;

        public event OnShareeTerminatedHandler OnShareeTerminated;

        /// <summary>
        /// The returned string is handed back to the chat channel when it syncs; it is null when
        /// nothing subscribes.
        /// </summary>
        public event OnSyncedHandler OnSynced;

        public event OnTextedHandler OnTexted;

        /// <summary>
        /// Initialize can overwrite DenAddress and Hostname from the lookup response, so after
        /// Initialize these may hold values other than the caller's.
        /// </summary>
        public WaykShareeSettings Settings;

        /// <summary>
        /// Initialize subscribes OnRegionUpdated; NowSharee_OnGraphicsUpdate raises this through
        /// ThreadManager.Invoke after each decode.
        /// </summary>
        public RegionUpdated RegionUpdated;

        public ServerClipboardChanged ServerClipboardChanged;

        public WaykSharee(WaykShareeSettings settings)
        {
            this.Settings = settings;
        }

        public bool IsRunning
        {
            get;
        }

        public Daldevel.RemoteDesktopManager.Renderers.IRenderer Renderer { get; set; }
        /// <summary>
        /// Both sizes read 0 until Initialize creates nowSharee; Start uses them to size the codec
        /// and the renderer's buffer.
        /// </summary>
        public uint SurfaceWidth => this.nowSharee?.SurfaceWidth ?? 0;

        public uint SurfaceHeight => this.nowSharee?.SurfaceHeight ?? 0;

        /// <summary>
        /// Optional first step in case the host uses Wayk Den.
        /// </summary>
        public Result Initialize()
        {
            // Only a failure in the native setup block replaces Success; a failed lookup is logged
            // and does not change the result.
            var result = Result.Success;

            this.nowApp = NowApp.Instance;

			// Each call to Initialize adds another subscription.
			RegionUpdated += OnRegionUpdated;

			// The lookup runs only when UniqueID has non-whitespace text; otherwise the configured
			// Hostname and DenAddress are used as they are.
			if (!string.IsNullOrWhiteSpace(this.Settings.UniqueID))
			{
				// Get host's updated connection info (from Wayk.link)
				try
				{
					var client = new RestSharp.RestClient("https://wayk.link/");
					var request = new RestSharp.RestRequest($"key/{this.Settings.UniqueID}", RestSharp.Method.GET);
					var response = client.Execute(request);
					// Only a 200 response changes the settings; any other status leaves DenAddress
					// and Hostname untouched.
					if (response != null)
					{
						if (response.StatusCode == System.Net.HttpStatusCode.OK)
						{
							// The settings are assigned one after the other, so if reading
							// targetId throws, DenAddress has already been updated and Hostname
							// keeps its old value.
							var config = Newtonsoft.Json.Linq.JObject.Parse(response.Content);
							this.Settings.DenAddress = config.GetValue("denUrl").Value<string>();
							this.Settings.Hostname = config.GetValue("targetId").Value<string>();
						}
					}
				}
				catch (Exception ex)
				{
					Managers.LogManager.LogSilentError("Failed to get updated Wayk ID from wayk.link", true);
					Managers.LogManager.LogSilentError(ex);
				}
			}

			try
            {
                // The native language is French when the current culture's two-letter code is
                // "fr", and English for any other culture. The UTF-8 string lives only inside the
                // using block, around the SetLanguage call, and NowI18n_Init follows afterwards.
                var i18n = NativeNow.NowI18n_Get(false);
                using (var language = (NativeUtf8String)(Managers.LocalizationManager.CurrentCulture.TwoLetterISOLanguageName == "fr" ? "fr" : "en"))
                {
                    NativeNow.NowI18n_SetLanguage(i18n, (IntPtr)language);
                }
                NativeNow.NowI18n_Init(i18n);

                this.nowApp.LoadLicense();

                // Built from Settings after the lookup, so a refreshed Hostname becomes
                // TargetHostname here.
                this.nowSharee = new NowSharee(this.GetNowSettings(this.Settings));

                // These sub-objects must be cached before SetCallbaks, which subscribes to
                // nowInput, nowAuth and nowAccess.
                this.nowKeyboard = this.nowSharee.Keyboard;

                this.nowLicense = new NowLicense();

                this.nowCapabilities = this.nowSharee.Capabilities;

                this.nowAuth = this.nowSharee.Auth;

                this.nowAccess = this.nowSharee.Access;

                this.nowInput = this.nowSharee.Input;

				this.nowCodec = this.nowSharee.Codec;

				this.nowSurfaceManager = this.nowSharee.SurfaceManager;

				if (this.Settings.UseWaykDen)
				{
					// EditEnter and EditLeave bracket the property changes before Start. The den
					// is given to the sharee inside the using block, so it is disposed when the
					// block ends.
					using (var den = NowDen.Get(this.Settings.DenAddress))
                    {
                        den.EditEnter();
                        den.OnDemand = true;
                        den.Enabled = true;
                        den.EditLeave();
                        den.Start();
                        this.nowSharee.Den = den;
                    }
                }

                // Hooked last, once every object the handlers reference exists; an exception
                // earlier skips this, and the result becomes an error.
                SetCallbaks();

            }
            catch (Exception ex)
            {
                // The exception is logged and returned as an Error that carries its full text,
                // rather than rethrown.
                Managers.LogManager.LogError(ex);
                result = new Result(new Error(ex.ToString()));
            }

            return result;
        }

        /// <summary>
        /// Runs on the UI thread, because RegionUpdated is raised inside ThreadManager.Invoke. It
        /// holds the buffer's Lock while the renderer handles the rectangle, so this needs Renderer
        /// to be set and initialized.
        /// </summary>
        private void OnRegionUpdated(int x, int y, int width, int height)
        {
            lock (Renderer.MemoryBuffer.Lock)
			{
				Renderer.RegionUpdated(new Gdk.Rectangle(x, y, width, height));
			}
		}

        public IntPtr CreateInvitation(string link)
        {
            return this.nowInvitation.CreateInvitation(link);
        }

        public void OpenLink(string link)
        {
            this.nowInvitation.OpenLink(link);
        }

        public string GetTargetID()
        {
            // The native call returns a UTF-8 pointer, which is converted to a managed string.
            return WaykMarshaller.GetUtf8String(this.nowInvitation.GetTargetID());
        }

        public string GetDenUrl()
        {
            return WaykMarshaller.GetUtf8String(this.nowInvitation.GetDenUrl());
        }

		/// <summary>
		/// Subscribes the session-wide handlers only; the per-channel handlers are attached later
		/// in WaykSharee_OnChannelOpen.
		/// </summary>
		private void SetCallbaks()
		{
			this.nowSharee.OnGraphicsUpdate += this.NowSharee_OnGraphicsUpdate;
            this.nowSharee.OnAssociateInfo += this.WaykSharee_OnAssociateInfo;
            this.nowSharee.OnChannelOpen += WaykSharee_OnChannelOpen;
            this.nowSharee.OnTerminated += WaykSharee_OnTerminated;
            this.nowInput.OnMouseCursor += this.WaykSharee_OnMouseCursor;
            this.nowAuth.OnAuthBegin += this.WaykSharee_OnAuthBegin;
            this.nowAccess.NowAccessOnStateChange += this.WaykSharee_AccessControlOnStateChange;
            this.nowAccess.NowAccessOnEnable += this.WaykSharee_AccessControlOnEnable;
            this.nowAccess.NowAccessOnFailure += this.WaykSharee_AccessControlOnFailure;
        }

        private void SetChatCallbacks()
        {
            this.nowChat.OnNameChange += this.NowChat_OnNameChange;
            this.nowChat.OnSync += this.NowChat_OnSync;
            this.nowChat.OnText += this.NowChat_OnText;
        }


        private void SetExecCallbacks()
        {
            this.nowExec.OnOutput += this.WaykSharee_OnExecOutput;
        }



        /// <summary>
        /// Retry and resume both raise OnFileTransferResumed; the other events each map to their
        /// own event and carry only the session ID.
        /// </summary>
        private void SetFileTransferCallbacks()
        {
            this.nowFileTransfer.OnSuspend += this.WaykSharee_FileTransferOnSuspend;
            this.nowFileTransfer.OnResume += this.WaykSharee_FileTransferOnResume;
            this.nowFileTransfer.OnRetry += this.WaykSharee_FileTransferOnRetry;
            this.nowFileTransfer.OnAbort += this.WaykSharee_FileTransferOnAbort;
            this.nowFileTransfer.OnCancel += this.WaykSharee_FileTransferOnCancel;
            this.nowFileTransfer.OnFinish += this.WaykSharee_FileTransferOnFinish;
            this.nowFileTransfer.OnUpdate += this.WaykSharee_FileTransferOnUpdate;
        }

        private void NowChat_OnText(NowChatChannel nowchat, string msg, uint timestamp)
        {
            this.OnTexted?.Invoke(msg, timestamp);
        }

        /// <summary>
        /// Returns the subscriber's string to the native chat channel, or null when nothing
        /// subscribes.
        /// </summary>
        private string NowChat_OnSync(NowChatChannel nowchat)
        {
            return this.OnSynced?.Invoke();
        }

        private void NowChat_OnNameChange(NowChatChannel nowchat, string friendlyname)
        {
            this.OnNameChanged?.Invoke(friendlyname);
        }

        private void WaykSharee_OnExecOutput(IntPtr session, string output)
        {
            this.OnOutputted?.Invoke(session, output);
        }

        private void WaykSharee_FileTransferOnUpdate(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            // This event passes the whole session object, for example for progress, while the
            // others pass only session.ID.
            this.OnFileTransferUpdated?.Invoke(session);
        }

        private void WaykSharee_FileTransferOnFinish(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.OnFileTransferFinished?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnCancel(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.OnFileTransferCancelled?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnAbort(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.OnFileTransferAborted?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnRetry(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.OnFileTransferResumed?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnResume(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.OnFileTransferResumed?.Invoke(session.ID);
        }

        private void WaykSharee_FileTransferOnSuspend(NowFileTransferChannel sender, NowFileTransferSession session)
        {
            this.OnFileTransferSuspended?.Invoke(session.ID);
        }

        private void WaykSharee_AccessControlOnFailure(NowAccess nowaccess, WaykAccessControl control, ushort reason)
        {
            // The numeric reason is turned into text for the given control by nowAccess; the event
            // receives null if nowAccess is unset.
            this.OnAccessControlFailed?.Invoke(this.nowAccess?.GetReasonText(control, reason));
        }

        private void WaykSharee_AccessControlOnEnable(NowAccess nowaccess, WaykAccessControl control,
            ushort onfailurereason)
        {
            // Subscribers learn only that enabling happened; the control and the failure reason
            // are not forwarded.
            this.OnAccessControlEnabled?.Invoke();
        }

        private void WaykSharee_AccessControlOnStateChange(NowAccess nowaccess, WaykAccessControl control, bool enabled)
        {
            this.OnAccessControlStateChanged?.Invoke(control, enabled);
        }

        /// <summary>
        /// Configures native authentication from Settings.AuthType when the sharee starts
        /// authenticating. Returning true means a method was set up, and false means none was. For
        /// example, Pts sets username and password, then sets the type and calls Init.
        /// </summary>
        private bool WaykSharee_OnAuthBegin(NowAuth auth)
        {
            byte authType = (byte)this.Settings.AuthType;
            switch ((NowAuthType)authType)
            {
                case NowAuthType.Pfp:
                    // Pfp is used only when the native side supports it; otherwise false is
                    // returned without changing nowAuth.
                    if (this.nowAuth.IsSupported(NowAuthType.Pfp))
                    {
                        this.nowAuth.Type = NowAuthType.Pfp;
                        this.nowAuth.Init();
                        this.nowAuth.Pfp.FriendlyName = this.Settings.FriendlyName;
                        this.nowAuth.Pfp.FriendlyText = this.Settings.FriendlyText;
                    }
                    else return false;
                    break;
                // Pfs needs only the password; the username is left untouched.
                case NowAuthType.Pfs:
                    this.nowAuth.Password = this.Settings.Password;
                    nowAuth.Type = (NowAuthType)authType;
                    nowAuth.Init();
                    break;
                case NowAuthType.Pts:
                    this.nowAuth.Username = this.Settings.Username;
                    this.nowAuth.Password = this.Settings.Password;
                    this.nowAuth.Type = (NowAuthType)authType;
                    this.nowAuth.Init();
                    break;
                // Any AuthType outside Pfp, Pfs and Pts yields false.
                default:
                    return false;
            }

            return true;
        }

        private void WaykSharee_OnMouseCursor(IntPtr icon)
        {
            this.OnMouseCursor?.Invoke(icon);
        }

        private void WaykSharee_OnTerminated(bool passive, string text)
        {
            this.OnShareeTerminated?.Invoke(passive, text);
        }

        private void WaykSharee_OnChannelOpen(NowSharee sharee, NowChannel channel)
		{
			// A second channel of the same type replaces the stored one and subscribes again,
			// while the first channel keeps the handlers it already had.
			if (channel is NowFileTransferChannel nowFtChannel)
			{
				this.nowFileTransfer = nowFtChannel;
				this.SetFileTransferCallbacks();
			}

			if (channel is NowChatChannel channelChat)
			{
				this.nowChat = channelChat;
                this.SetChatCallbacks();
            }

			if (channel is NowExecChannel channelExec)
			{
				this.nowExec = channelExec;
                this.SetExecCallbacks();
            }
		}

        private bool WaykSharee_OnAssociateInfo(string msg, int flags)
        {
            // Without a subscriber this answers false to the native side.
            return this.OnInfoAssociated?.Invoke(msg, flags) ?? false;
        }

        private void NowSharee_OnGraphicsUpdate(NowSharee sharee, NowGraphicsUpdateEventArgs graphics)
		{
			// Decodes the changed rectangle straight into the renderer's unmanaged buffer. The
			// stride is SurfaceWidth * 4 bytes, so a width of 1920 gives 7680 bytes per row. This
			// needs Start to have initialized Renderer.
			this.nowCodec.Decode(
				Renderer.MemoryBuffer.Handle,
				SurfaceWidth * 4,
				(uint)graphics.X,
				(uint)graphics.Y,
				(uint)graphics.Width,
				(uint)graphics.Height,
				graphics.Buffer,
				graphics.BufferSize,
				graphics.CodecId);

			// Only the redraw notice is posted to the UI thread; decoding has already finished on
			// the thread that raised the callback.
			Managers.ThreadManager.Invoke(() =>
			{
				RegionUpdated?.Invoke((int)graphics.X, (int)graphics.Y, (int)graphics.Width, (int)graphics.Height);
			});
		}

		public void SetRenderer(Daldevel.RemoteDesktopManager.Renderers.IRenderer renderer)
		{
			Renderer = renderer;
		}

        /// <summary>
        /// Maps the managed settings onto native ones by casting enums and the port. Username and
        /// AuthType are not part of this and are used in WaykSharee_OnAuthBegin instead.
        /// </summary>
        private NowSettings GetNowSettings(WaykShareeSettings settings)
        {
            var result = new NowSettings
            {
                DisableWallpaper = settings.DisableWallpaper,
                DisableFullWindowDrag = settings.DisableFullWindowDrag,
                DisableMenuAnimation = settings.DisableMenuAnimation,
                QualityMode = (NowQualityMode)settings.QualityMode,
                TargetHostname = settings.Hostname,
                TargetPassword = settings.Password,
                TargetPort = (uint)settings.Port,
                LoginSessionType = (NowLoginSessionType)settings.LoginSessionType,
            };
            return result;
        }

        /// <summary>
        /// Select connection transport and connect to Self-hosted or Wayk Den
        /// </summary>
        public Result Connect()
        {
            // The Den flag decides whether Hostname is reached through the Den or directly. On
            // failure, the native Status code and its text form the Error.
            bool success = this.nowSharee.Connect(this.Settings.Hostname, this.Settings.UseWaykDen);

            if (success)
            {
                return new Result(true);
            }

            string text = this.GetText(this.nowSharee.Status);
            return new Result(new Error((int)this.nowSharee.Status, text));
        }

        /// <summary>
        /// Messages can be obtained in a dedicated thread reading the messages asynchronously, or in the main thread by polling for new messages
        /// </summary>
        public void Start()
        {
            // Does nothing if Initialize failed before nowSharee or nowCodec was set. The codec is
            // sized before the sharee starts. The renderer gets width * height * 4 bytes, so
            // 1920x1080 gives 8,294,400 bytes.
            if (this.nowSharee != null && this.nowCodec != null)
            {
                this.nowCodec.SetSize(this.SurfaceWidth, this.SurfaceHeight);
                this.nowSharee.Start();

				Renderer.Initialize(
					UnmanagedMemoryBuffer.NewInstance((int)(SurfaceWidth * SurfaceHeight) * 4),
					(int)SurfaceWidth,
					(int)SurfaceHeight);
			}
        }

        private string GetText(uint status)
        {
            // Turns a native status code into its UTF-8 message, as used for Connect's error text.
            IntPtr ptr = NativeNow.NowStatus_GetText(status);
            return WaykMarshaller.GetUtf8String(ptr);
        }



        public bool SendMouseScroll(WaykMouseButtons flags, Gdk.ScrollDirection direction)
        {
            // The value to give for the delta is not provided by a gtk event? Fake it
            int delta = (direction == Gdk.ScrollDirection.Down) ? -100 : 100;
            this.nowSharee.SendScrollEvent((byte)flags, 0, delta);
            return true;
        }

        public bool SendMouseUp(WaykMouseButtons flags, int x, int y)
        {
            // The renderer maps view coordinates to remote surface coordinates before sending.
            var (scaledX, scaledY) = Renderer.ScaleInput(x, y);
            this.nowSharee.SendMouseEvent((byte)flags, scaledX, scaledY);
            return true;
        }

        public bool SendMouseInput(WaykMouseButtons flags, int x, int y)
        {
            var (scaledX, scaledY) = Renderer.ScaleInput(x, y);
            this.nowSharee.SendMouseEvent((byte)flags, scaledX, scaledY);
            return true;
        }

        public void SetSurface(ushort id)
        {
            // Switches the native surface, then re-initializes the renderer on the UI thread with
            // the same buffer and the new size. For example, left 1920 and right 3840 give a width
            // of 1920.
            nowSurfaceManager.SetSurface(id);
            var surface = nowSurfaceManager.Surface;
			Managers.ThreadManager.Invoke(() => Renderer.Initialize(Renderer.MemoryBuffer, surface.right - surface.left, surface.bottom - surface.top));
        }

        public bool SendKeyInput(uint key, bool down)
        {
            // Converts the generic key code to a virtual key, then puts the down flag in bit 16.
            // For example, vk 0x41 pressed becomes 0x10041, and released stays 0x41.
            uint vk = NativeNow.NowTie_GetVirtualKeyCodeFromKeyCode(key, (uint)NowTieDefinition.NOW_TIE_CODE_PLATFORM_GENERIC);
            uint input = (uint)((down ? 1 : 0) << 16 | vk);
            this.nowKeyboard.Input(input);
            return true;
        }

        public void Close()
        {
            // Closes with USER_CANCELLED as the result code given to the native side.
            this.nowSharee.Close((uint)NowResult.USER_CANCELLED);
        }

        public void ClipboardUpdated(string text)
        {
        }

        /// <summary>
        /// Looks up the translation through the native i18n that Initialize configured, using a
        /// UTF-8 copy of value that lives only for the call.
        /// </summary>
        public string T(string value)
        {
            using (var text = (NativeUtf8String)value)
            {
                return WaykMarshaller.GetUtf8String(NativeNow.NowT((IntPtr)text));
            }
        }

        public void Uninitialize()
        {
            // Disposes the sharee, but the cached sub-object fields still reference it, so no
            // other member should be used afterwards.
            this.nowSharee.Dispose();
        }

        public System.Collections.Generic.Dictionary<string, ushort> GetAvailableDisplays()
        {
            // Keys are display labels and values are surface IDs; ToDictionary throws if two
            // surfaces produce the same label.
            return nowSurfaceManager.Surfaces.ToDictionary(SetSurfaceName, surface => surface.surfaceId);
        }

        string SetSurfaceName(NowSurfaceDefStruct surface)
        {
            var width = surface.right - surface.left;
            var height = surface.bottom - surface.top;

            // Builds an X-style geometry label. For example, id 1 with left 1920, top 0, right
            // 3840 and bottom 1080 gives "[1] 1920x1080 +1920+0". A negative origin supplies its
            // own minus sign, as in "-1280".
            return $"[{surface.surfaceId}] {width}x{height} {(surface.left < 0 ? string.Empty : "+")}{surface.left}{(surface.top < 0 ? string.Empty : "+")}{surface.top}";
        }

        public void ToggleViewOnlyMode()
        {
            this.nowInput.ToggleViewOnlyMode();
        }

        /// <summary>
        /// Returns the native view-only flag.
        /// </summary>
        public bool ViewOnlyMode => this.nowInput.GetViewOnlyMode();

        public void SendActionEvent(NowInputActionFlags flags, NowInputAction code)
        {
            this.nowSharee.SendActionEvent(flags, code);
        }

        public void SendRequest(WaykAccessControl id)
        {
            this.nowAccess.SendRequest(id);
        }

        public bool GetAccessControlIsEnabled(WaykAccessControl accessControl)
        {
            return this.nowAccess.IsEnabled(accessControl);
        }

        public bool GetAccessControlCanEnable(WaykAccessControl accessControl)
        {
            return this.nowAccess.CanEnable(accessControl);
        }

        public uint GetServerCapset()
        {
            // Returns 0 until an exec channel has opened.
            return this.nowExec?.GetServerCapset() ?? 0;
        }

        private NativeNowInputActionDef? GetInputActionDef(IntPtr capabilities, ushort code)
        {
            return this.nowCapabilities.GetInputActionDef((NowInputAction)code);
        }

        private IntPtr GetCapabilities()
        {
            return (IntPtr)this.nowSharee.Capabilities;
        }

        /// <summary>
        /// Shows Ctrl+Alt+Del only when the server defines the action and its flags are 0; with no
        /// definition the answer is false.
        /// </summary>
        public bool ShowCtrlAltDel()
        {
            NativeNowInputActionDef? def = this.GetInputActionDef(this.GetCapabilities(), (ushort)NowInputAction.SendCAD);
            return def.HasValue && def.Value.flags == 0;
        }

        /// <summary>
        /// Needs an open file-transfer channel and returns the native handle of the new transfer.
        /// </summary>
        public IntPtr SendFile(string fileName)
        {
            return this.nowFileTransfer.SendFile(fileName);
        }

        public IntPtr SendRun(string command)
        {
            // The Run, Cmd, StartProcess, Batch, Shell, PowerShell and AppleScript senders all
            // need an open exec channel, and each returns a native handle.
            return this.nowExec.Run(command);
        }

        public IntPtr SendCommand(string command)
        {
            return this.nowExec.Cmd(command);
        }

        public IntPtr SendStartProcess(string command, string parameters, string directory)
        {
            return this.nowExec.StartProcess(command, parameters, directory);
        }

        public IntPtr SendBatch(string command)
        {
            return this.nowExec.Batch(command);
        }

        public IntPtr SendShell(string content, string shell)
        {
            return this.nowExec.Shell(content, shell);
        }

        public IntPtr SendPowerShell(string command)
        {
            return this.nowExec.PowerShell(command);
        }

        public IntPtr SendAppleScript(string command)
        {
            return this.nowExec.AppleScript(command);
        }

        /// <summary>
        /// Reads 0 before Initialize sets nowSurfaceManager.
        /// </summary>
        public int ActiveDisplay => this.nowSurfaceManager?.SurfaceId ?? 0;

        public void CancelFileTransfer(IntPtr session)
        {
            // The raw pointer, such as one returned by SendFile, is wrapped back into a session
            // object before cancelling.
            this.nowFileTransfer.Cancel((NowFileTransferSession)(NowObject)session);
        }

        public void SuspendFileTransfer(int id)
        {
            // The int ID is narrowed to ushort to match the IDs carried by the file-transfer
            // events, so 65537 would look up session 1.
            this.nowFileTransfer.Suspend(this.nowFileTransfer.GetSessionByID((ushort)id));
        }

        public void ResumeFileTransfer(int id)
        {
            this.nowFileTransfer.Resume(this.nowFileTransfer.GetSessionByID((ushort)id));
        }

        public bool RetryFileTransfer(out NowFileTransferSession session, int id, string filename)
        {
            // Returns whether the retry started and hands back the new session through session.
            return this.nowFileTransfer.TryRetry(filename, (ushort)id, out session);
        }

        public void SendText(string msg)
        {
            // Needs the chat channel to have opened first.
            this.nowChat.SendText(msg);
        }
    }
}
