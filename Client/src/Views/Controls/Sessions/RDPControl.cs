/*
 * Hosts a remote desktop session inside a GTK event box. Setup turns a Connection plus global
 * options into an RDPConfiguration, creates the session and its SessionView, and resolves the
 * screen size and sizing mode. Connect can prompt for credentials before it opens the session.
 * PerformAfterConnect then wires the session callbacks for drawing, cursors and clipboard, and
 * starts updates. GTK mouse, scroll and key events are forwarded as RDP input, with pointer
 * coordinates scaled through SessionView, and server cursor images are cached by id until the
 * server frees them.
 */
using Client.Enums;
using Client.Windows;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using static Daldevel.RemoteDesktopManager.Services.RDPHelper;

namespace Client.Views.Controls.Sessions
{
    public class RDPControl : EventBox
    {
        const int DefaultPort = 3389;

        /// <summary>
        /// Created in Setup with AfterLoginDelay as its interval and left disabled.
        /// PerformAfterConnect enables it only when an after-login program is configured. Its
        /// Elapsed handler runs on a timer thread, not the GTK thread.
        /// </summary>
        System.Timers.Timer afterLoginTimer;
        Connection connection;
        /// <summary>
        /// Set by ResolveScreenSize for ClientSize, or for Default when the global option is also
        /// Default. When set, Connect sizes the session to the widget's current allocation instead
        /// of the configured size.
        /// </summary>
        bool isCurrentWorkArea;
        bool isSmartReconnecting;
        bool needSmartReconnect;
        OpenConnectionMode openConnectionMode;
        /// <summary>
        /// Serialized snapshot of the connection taken just before the credential prompt, so a
        /// cancelled prompt can put the connection back as it was.
        /// </summary>
        string originalConnection;
        IRDPSession session;
        /// <summary>
        /// Last result of session.Connect. LogOffMacro treats 0 as connected, and Disconnect resets
        /// it to -1.
        /// </summary>
        int status;

        /// <summary>
        /// Keyed by the server's cursor id. OnNewCursor adds entries on the UI thread, OnSetCursor
        /// reads them, and OnFreeCursor removes them and returns the native pointer.
        /// </summary>
        readonly Dictionary<uint, RDPCursor> cursors = new Dictionary<uint, RDPCursor>();

        public RDPControl() : base()
        {
            // Pointer motion and scroll events must be requested here for OnMotionNotifyEvent and
            // OnScrollEvent to be delivered. CanFocus lets the widget take keyboard focus so key
            // events reach it.
            AddEvents((int)(EventMask.PointerMotionMask | EventMask.ScrollMask));
            CanFocus = true;
        }

        public SessionView SessionView { get; set; }

        public DisplayStyle DisplayStyle { get; private set; }

        public bool SmartResolution { get; private set; }

        public ErrorCodeReceived ErrorCodeReceived { get; set; }

        public int AutoReconnectionAttemps { get; set; }

        public bool AttemptingToReconnect { get; set; }

        public bool AutoReconnectEnabled { get; private set; }

        public bool IsConnected => session?.IsRunning ?? false;

        public bool SmartReconnecting { get; set; }

        public bool SmartReconnectActivated { get; private set; }

        /// <summary>
        /// Compares the remote desktop size with a widget allocation. For example, a session at
        /// 1920x1080 and an allocation of 1600x900 give true. This reads session directly, so Setup
        /// must already have run.
        /// </summary>
        public bool CheckForSmartReconnect(Rectangle previousAllocation) =>
            session.Width != previousAllocation.Width || session.Height != previousAllocation.Height;

        /// <summary>
        /// Returns -1 when the credential prompt is cancelled. Otherwise it returns the session's
        /// connect status, after at most one retry with NLA switched.
        /// </summary>
        public int Connect()
        {
            ResponseType result;
            bool isCancel;

            // For client-area sizing, the widget's live allocation replaces whatever size Setup
            // resolved, because the allocation is only known once the widget is laid out.
            if (isCurrentWorkArea)
            {
                session.Width = this.AllocatedWidth;
                session.Height = this.AllocatedHeight;
            }

            // The prompt is skipped during a smart reconnect, so a resize-driven reconnect does
            // not ask for credentials again.
            if (session.Configuration.AlwaysPromptCredential && !SmartReconnecting)
            {
                originalConnection = SerializationManager.SaveObjectToString(connection);
                isCancel = false;
                // Placeholder result until the dialog returns. The dialog's outcome is passed back
                // through the captured locals result and isCancel.
                result = (ResponseType)(-1);

                var prompt = new RDPCredentialsPromptWindow(connection);
                ThreadManager.Invoke(() =>
                {
                    result = (ResponseType)prompt.Run();
                    if (result == ResponseType.Ok)
                    {
                        session.Configuration.Domain = prompt.Domain;
                        session.Configuration.Username = prompt.Username;
                        session.Configuration.Password = StringUtils.ToSecureString(prompt.Password);
                        prompt.Destroy();
                    }
                    else
                    {
                        prompt.Destroy();
                        // Replaces the connection field with the snapshot taken before the prompt,
                        // so nothing changed through the dialog survives a cancel.
                        connection = SerializationManager.LoadObjectFromString<Connection>(originalConnection);
                        isCancel = true;
                    }
                });


                if (isCancel)
                    return -1;

                SmartReconnecting = false;
            }

            status = session.Connect();
            // One retry with the opposite NLA setting. For example, UseNLA false becomes true and
            // the second status is returned whatever its value. The flipped setting stays in the
            // configuration.
            if (GetConnectError(status) == ConnectError.REDIRECTION_REQUIRES_NLA_ENABLED)
            {
                session.Configuration.UseNLA = !session.Configuration.UseNLA;
                status = session.Connect();
            }

            return status;
        }

        /// <summary>
        /// Runs only while the session is running. The clipboard listener is removed first so local
        /// clipboard changes are no longer sent. Any exception from the session is swallowed, in
        /// which case status keeps its old value.
        /// </summary>
        public void Disconnect()
        {
            if (session.IsRunning)
            {
                try
                {
                    ClipboardManager.Listeners -= ClipboardUpdated;

                    session.Disconnect();
                    
                    status = -1;
                }
                catch (Exception) { }
            }
        }

        public Pixbuf GetThumbnail(int width, int height)
        {
            return this.SessionView.Renderer.GetThumbnail(width, height);
        }

        /// <summary>
        /// Does nothing unless the last connect status was 0. Hyper-V targets get a single chord.
        /// Others get the Run chord, a pause for the dialog to open, then select-all so the typed
        /// command replaces existing text. The sleeps block the calling thread.
        /// </summary>
        public void LogOffMacro()
        {
            if (status != 0)
                return;

            if (connection?.IsOfServerRole(ServerFeatureRole.HyperV) ?? false)
            {
                SendKeyWithModifier(46, 29); // CTRL-C
            }
            else
            {
                SendKeyWithModifier(19, 91, 0, RDPConstants.KBD_FLAGS_EXTENDED); // WIN-R
                Thread.Sleep(250);
                SendKeyWithModifier(30, 29); // CTRL-A
            }

            // The command typed depends on the global log-off option. Command and any unknown
            // value both type "logoff".
            switch (OptionManager.Options.RDPLogOffMacroType)
            {
                case RDPLogOffMacroType.Logoff:
                    SendKeystrokes("shutdown /l");
                    break;
                case RDPLogOffMacroType.LogoffForce:
                    SendKeystrokes("shutdown /l /f");
                    break;
                case RDPLogOffMacroType.Command:
                default:
                    SendKeystrokes("logoff");
                    break;
            }
            
            // Short pause so the typed text is in place before ENTER is sent.
            Thread.Sleep(100);
            SendKey(28); // ENTER
        }

        /// <summary>
        /// Must follow a successful Connect, because the renderer is initialized from the session's
        /// memory buffer and current size. The session view is sized first so the renderer and the
        /// view agree on dimensions.
        /// </summary>
        public void PerformAfterConnect()
        {
            session.OnRegionUpdated = OnRegionUpdated;
            session.OnDesktopSizeChanged = OnDesktopSizeChanged;
            SessionView.SetSize(session.Width, session.Height);
            SessionView.Renderer.Initialize(session.MemoryBuffer, session.Width, session.Height);

            session.OnNewCursor = OnNewCursor;
            session.OnFreeCursor = OnFreeCursor;
            session.OnSetCursor = OnSetCursor;
            session.OnDefaultCursor = OnDefaultCursor;

            // When disconnection completes, the handler detaches itself and the four cursor
            // callbacks. The region and desktop-size callbacks stay assigned.
            session.OnDisconnectionCompleted = () =>
            {
                session.OnDisconnectionCompleted = null;
                session.OnNewCursor = null;
                session.OnSetCursor = null;
                session.OnFreeCursor = null;
                session.OnDefaultCursor = null;
            };

            // Paired with the removal in Disconnect. Calling this twice without a Disconnect would
            // subscribe ClipboardUpdated twice.
            ClipboardManager.Listeners += ClipboardUpdated;

            session.StartUpdateProcess();
            // Starting the timer only here means AfterLoginDelay is measured from the end of
            // connection setup, not from Setup.
            afterLoginTimer.Enabled = session.Configuration.UseExecuteAfterLogin;
        }

        public void ResetReconnectAttemps() =>
            AutoReconnectionAttemps = connection.RDP.AutoReconnectionAttempts;

        public void ResetSessionViewSize() =>
            SessionView.SetSize(session.Width, session.Height);

        /// <summary>
        /// Must run before Connect and PerformAfterConnect: it creates the session, the SessionView
        /// and the after-login timer that those methods use. Every path returns true.
        /// </summary>
        public bool Setup(Connection connection, OpenConnectionMode openConnectionMode)
        {
            session = new RDPSession();
            this.openConnectionMode = openConnectionMode;
            session.ErrorCodeReceived = ErrorCodeReceived;
            // During a reconnection the remaining attempt count is kept. Otherwise it restarts
            // from the connection's configured number of attempts.
            AutoReconnectionAttemps = AttemptingToReconnect ? AutoReconnectionAttemps : connection.RDP.AutoReconnectionAttempts;
            AutoReconnectEnabled = connection.AutoReconnection;
            session.ServerClipboardChanged = ServerClipboardChanged;

            // When KeyboardLayoutStr is not an integer, TryParse leaves i at 0, so
            // KeyboardLayoutID is 0.
            var result = int.TryParse(connection.RDP.KeyboardLayoutStr, out var i);
            // HostPort of 0 or less falls back to DefaultPort. Gateway host and port are both
            // split out of the single GatewayHostname string. GatewayBypassLocal is true for every
            // usage method except AlwaysUse.
            var configuration = new RDPConfiguration
            {
                Host = connection.Host,
                Port = connection.HostPort <= 0 ? DefaultPort : connection.HostPort,
                Username = connection.RDP.UserName,
                Domain = connection.RDP.Domain,
                Password = StringUtils.ToSecureString(connection.RDP.Password),
                CodecLevel = GetCodecLevel(connection.RDP.FreeRDPCodecLevel, false),
                UseNLA = connection.RDP.NetworkLevelAuthentication,
                UseTLS = connection.RDP.TlsSecurity,
                ScreenSizingMode = connection.RDP.ScreenSizingMode,
                ScreenSize = connection.ScreenSize,
                AlwaysPromptCredential = connection.PromptCredentials,
                UseConsoleMode = connection.Console,
                UseRestrictAdminMode = connection.RDP.RestrictedAdminMode,
                RedirectAudio = RDPService.GetSoundHookIntValue(connection.SoundHook),
                RedirectAudioCapture = connection.RDP.AudioCaptureRedirectionMode,
                RedirectPrinters = connection.UsesPrinters,
                RedirectSerialPorts = connection.UsesSerialPorts,
                RedirectHardDrives = connection.UsesHardDrives,
                RedirectClipboard = connection.UsesClipboard,
                RedirectSmartCards = connection.UsesSmartDevices,
                RedirectAllDrives = connection.RDP.RedirectRootMac,
                RedirectHomeFolder = connection.RDP.RedirectHomeMac,
                RedirectSpecificFolders = connection.RDP.RedirectDrivesMac,
                RedirectedDrives = connection.RDP.RedirectedDrives,
                KeyboardLayoutID = i,
                UseAlternateShell = !string.IsNullOrEmpty(connection.AlternateShell),
                UseSeamlessMode = connection.RDP.RemoteApp,
                UseExecuteAfterLogin = !string.IsNullOrEmpty(connection.RDP.AfterLoginProgram),
                AlternateShell = connection.AlternateShell,
                ShellWorkingDirectory = connection.ShellWorkingDirectory,
                RemoteApplicationProgram = connection.RDP.RemoteApplicationProgram,
                RemoteApplicationCmdLine = connection.RDP.RemoteApplicationCmdLine,
                AfterLoginProgram = connection.RDP.AfterLoginProgram,
                AfterLoginDelay = connection.RDP.AfterLoginDelay,
                DisableWallpaper = connection.DisableWallpaper,
                AllowFontSmoothing = connection.FontSmoothing,
                AllowDesktopComposition = connection.DesktopComposition,
                EnableBitmapCache = !connection.DisableBitmapCache,
                DisableFullWindowDrag = connection.DisableFullWindowDrag,
                DisableMenuAnims = connection.DisableMenuAnims,
                DisableThemes = connection.DisableThemes,
                LoadBalancingInfo = connection.RDP.LoadBalanceInfo,
                AuthentificationLevel = connection.AuthentificationLevel,
                GatewayHostname = connection.RDP.GatewayHostname.TrimPort(),
                GatewayPort = (uint)connection.RDP.GatewayHostname.ExtractPort(443),
                GatewayUsername = connection.RDP.GatewayUserName,
                GatewayPassword = connection.RDP.GatewayPassword,
                GatewayDomain = connection.RDP.GatewayDomain,
                GatewayBypassLocal = connection.RDP.GatewayUsageMethod != RDPGatewayUsageMethod.AlwaysUse,
                OpenGatewayIfNoPing = connection.RDP.PingForGateway,
                PromptCredentialOnce = connection.RDP.PromptCredentialOnce,
                GatewayProfileUsageMethod = connection.RDP.GatewayProfileUsageMethod,
                GatewayUsageMethod = connection.RDP.GatewayUsageMethod,
                HyperVInstance = connection.RDP.HyperVInstanceID,
                UseEnhancedMode = connection.RDP.UseEnhancedSessionMode,
                RDPType = connection.RDP.RDPType
            };
            
            // Fill maps to display style 1 and every other mode to 0. This reads the configured
            // mode before ResolveScreenSettings resolves Inherited.
            DisplayStyle = (DisplayStyle)(configuration.ScreenSizingMode == RDPScreenSizingMode.Fill ? 1 : 0);
            session.Configuration = configuration;
            this.connection = connection;

            // Runs after session.Configuration and this.connection are assigned, because
            // screen-size resolution reads connection fields and writes the session's size.
            ResolveScreenSettings(configuration);

            // Gateway settings are recomputed only when a gateway profile applies and gateway use
            // is not DoNotUse.
            if (session.Configuration.GatewayProfileUsageMethod != RDPGatewayProfileUsageMethod.None &&
                session.Configuration.GatewayUsageMethod != RDPGatewayUsageMethod.DoNotUse)
            {
                session.Configuration.GatewayHostname = connection.RDP.GatewayHostname.TrimPort();
                session.Configuration.GatewayPort = (uint)connection.RDP.GatewayHostname.ExtractPort(443);

                // With PromptCredentialOnce, the RDP credentials are reused for the gateway. The
                // SecureString password is converted back to plain text because GatewayPassword is
                // a string.
                if (session.Configuration.PromptCredentialOnce)
                {
                    session.Configuration.GatewayUsername = session.Configuration.Username;
                    session.Configuration.GatewayPassword = StringUtils.FromSecureString(session.Configuration.Password);
                    session.Configuration.GatewayDomain = session.Configuration.Domain;
                }
                else
                {
                    session.Configuration.GatewayUsername = session.Configuration.GatewayUsername;
                    session.Configuration.GatewayPassword = session.Configuration.GatewayPassword;
                    session.Configuration.GatewayDomain = session.Configuration.GatewayDomain;
                }

                session.Configuration.GatewayBypassLocal = connection.RDP.GatewayUsageMethod != RDPGatewayUsageMethod.AlwaysUse;
            }

            // Precedence: the connection's value wins unless it is Inherited. Then the global
            // option decides, and Inherited at both levels means false. For example, connection
            // Inherited with option True gives SendUnicode true.
            if (this.connection.RDP.SendInputAsUnicode == DefaultBoolean.Inherited)
            {
                if (OptionManager.Options.RDPSendInputAsUnicode == DefaultBoolean.Inherited)
                {
                    configuration.SendUnicode = false;
                }
                else
                {
                    configuration.SendUnicode = OptionManager.Options.RDPSendInputAsUnicode == DefaultBoolean.True;
                }
            }
            else
            {
                configuration.SendUnicode = this.connection.RDP.SendInputAsUnicode == DefaultBoolean.True;
            }
            
            // An Inherited codec level is resolved through OptionService. The comparison depends
            // on the enum order, so only MEDIUM and above apply the connection's colour depth.
            var codecLevel = connection.RDP.FreeRDPCodecLevel;
            if (codecLevel == FreeRDPCodecLevel.Inherited)
                codecLevel = OptionService.FreeRDPCodecLevel;

            if (codecLevel >= FreeRDPCodecLevel.MEDIUM)
                session.Configuration.ScreenColor = connection.ScreenColor;

            // For Hyper-V with an instance id, the port comes from the URL and 2179 is used when
            // that port is not positive. The pre-connection blob is the instance id, with
            // ";EnhancedMode=1" appended in enhanced mode; for example, id X becomes
            // "X;EnhancedMode=1".
            var port = connection.Url.ExtractPort();
            if (configuration.RDPType == RDPType.HyperV && !string.IsNullOrEmpty(configuration.HyperVInstance))
            {
                session.Configuration.Port = port <= 0 ? 2179 : port;

                var blob = configuration.HyperVInstance.NullToEmpty();
                if (configuration.UseEnhancedMode)
                    blob += ";EnhancedMode=1";

                session.Configuration.PreConnectionBlob = blob;
            }

            // System.Timers.Timer takes its interval in milliseconds. The timer is built disabled
            // so nothing fires before PerformAfterConnect.
            afterLoginTimer = new System.Timers.Timer(session.Configuration.AfterLoginDelay);
            afterLoginTimer.Enabled = false;
            afterLoginTimer.Elapsed += ExecuteAfterLoginProgram;

            return true;
        }

        /// <summary>
        /// Sends a full press and release of one scan code, with extra flags OR'ed into both
        /// events. Exceptions from the session are swallowed.
        /// </summary>
        internal void SendKey(uint key, int additionalKeyFlags = 0)
        {
            try
            {
                session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_DOWN | additionalKeyFlags);
                session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_RELEASE | additionalKeyFlags);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Presses are nested, modifier down, key down, key up, modifier up, so the remote side
        /// sees a held chord. Unlike SendKey, exceptions reach the caller.
        /// </summary>
        internal void SendKeyWithModifier(uint key, uint modifier,
            int additionalKeyFlags = 0, int additionalModifierFlags = 0)
        {
            session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_DOWN | additionalModifierFlags);
            session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_DOWN | additionalKeyFlags);
            session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_RELEASE | additionalKeyFlags);
            session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_RELEASE | additionalModifierFlags);
        }

        /// <summary>
        /// Sends one character at a time through the session's character overload, with a 4 ms
        /// pause after each. Null or empty input sends nothing.
        /// </summary>
        internal void SendKeystrokes(string keys)
        {
            if (string.IsNullOrEmpty(keys))
                return;

            foreach (var key in keys)
            {
                session.SendKeyboardInput(key);
                System.Threading.Thread.Sleep(4);
            }
        }

        /// <summary>
        /// The first click also takes keyboard focus so later key events come here. The press
        /// carries PTRFLAGS_DOWN plus the button flag, and the matching release sends the button
        /// flag alone.
        /// </summary>
        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            if (!HasFocus)
            {
                GrabFocus();
                HasFocus = true;
            }

            int flags = RDPConstants.PTRFLAGS_DOWN | GetMouseButtonFlags(evnt.Button);
            SendMouseInput(flags, evnt.X, evnt.Y);

            return true;
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            int flags = GetMouseButtonFlags(evnt.Button);
            SendMouseInput(flags, evnt.X, evnt.Y);

            return true;
        }

        /// <summary>
        /// Destroying the widget also ends the remote session. Base handling runs first.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            session.Disconnect();
        }

        /// <summary>
        /// Down scrolls send the negative-wheel flag with a rotation amount, and up scrolls send
        /// the positive form. Other directions send nothing but still return true, which consumes
        /// the event.
        /// </summary>
        protected override bool OnScrollEvent(EventScroll evnt)
        {
            if (evnt.Direction == ScrollDirection.Down)
                SendMouseInput(RDPConstants.PTRFLAGS_WHEEL | RDPConstants.PTRFLAGS_WHEEL_NEGATIVE | 0x88,
                    (int)evnt.X, (int)evnt.Y);

            if (evnt.Direction == ScrollDirection.Up)
                SendMouseInput(RDPConstants.PTRFLAGS_WHEEL | 120, (int)evnt.X, (int)evnt.Y);

            return true;
        }


        /// <summary>
        /// Returning false without a running session lets GTK pass the key on. Returning true keeps
        /// it from other handlers.
        /// </summary>
        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            if (session == null || !session.IsRunning)
                return false;

            session.SendKeyboardInput(evnt, true);
            return true;
        }

        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            if (session == null || !session.IsRunning)
                return false;

            session.SendKeyboardInput(evnt, false);
            return true;
        }

        /// <summary>
        /// Pointer movement over the widget is enough to take focus, so typing goes to the remote
        /// session without a click.
        /// </summary>
        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            if (!IsFocus)
                GrabFocus();

            SendMouseInput(RDPConstants.PTRFLAGS_MOVE, evnt.X, evnt.Y);

            return true;
        }

        /// <summary>
        /// SessionView is created in Setup, so the widget must not be shown before Setup has run.
        /// </summary>
        protected override void OnShown()
        {
            base.OnShown();

            Add(SessionView);
            ShowAll();
        }

        /// <summary>
        /// Pushes local clipboard text to the server, only while the session is running and
        /// clipboard redirection is enabled.
        /// </summary>
        void ClipboardUpdated(object sender, string text)
        {
            if (session == null || !session.IsRunning || !session.Configuration.RedirectClipboard)
                return;

            session.SendClipboard(text);
        }

        /// <summary>
        /// Runs on the timer thread. An empty program or an active smart reconnect returns before
        /// Stop, so the timer keeps firing at each interval. Otherwise the timer is stopped first,
        /// so the program is typed at most once per enable.
        /// </summary>
        void ExecuteAfterLoginProgram(object sender, ElapsedEventArgs args)
        {
            if (string.IsNullOrEmpty(session.Configuration.AfterLoginProgram) || SmartReconnecting)
                return;

            afterLoginTimer.Stop();

            if (!session.IsRunning)
                return;

            SendModifiedKey(91, 19); // WIN-R
            System.Threading.Thread.Sleep(150);
            SendModifiedKey(29, 30); // CTRL-A
            SendKeystrokes(session.Configuration.AfterLoginProgram);
            System.Threading.Thread.Sleep(150);
            SendKey(28); // ENTER
        }

        /// <summary>
        /// LOW, MEDIUM and HIGH map to 6, 7 and 8, and unknown values to 8. Inherited is resolved
        /// once from the global option with isDefault true. If that option is also Inherited, the
        /// result is 8 rather than another lookup.
        /// </summary>
        int GetCodecLevel(FreeRDPCodecLevel codec, bool isDefault)
        {
            switch (codec)
            {
                case FreeRDPCodecLevel.LOW:
                    return 6;
                case FreeRDPCodecLevel.MEDIUM:
                    return 7;
                case FreeRDPCodecLevel.HIGH:
                    return 8;
                case FreeRDPCodecLevel.Inherited:
                    if (isDefault)
                        return 8;

                    return GetCodecLevel(OptionManager.Options.FreeRDPCodecLevel, true);
                default:
                    return 8;
            }
        }

        /// <summary>
        /// Runs xrandr and takes the first size whose position is +0+0, the output at the origin.
        /// For example, "1920x1080+0+0" in the output gives 1920 by 1080.
        /// </summary>
        Rectangle GetDisplaySize()
        {
            var process = new System.Diagnostics.Process()
            {
                StartInfo = { UseShellExecute = false, RedirectStandardOutput = true, FileName = "xrandr" }
            };

            process.Start();

            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var regex = new Regex(@"(\d+)x(\d+)\+0\+0");
            var match = regex.Match(output);

            return new Rectangle(0, 0, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
        }

        /// <summary>
        /// GTK buttons 1, 2 and 3 map to left, middle and right. Buttons 4 and 5 map to wheel
        /// flags. Any other button gives 0, so only the base flags are sent.
        /// </summary>
        int GetMouseButtonFlags(uint button)
        {
            switch (button)
            {
                case 1:
                    return RDPConstants.PTRFLAGS_LBUTTON;
                case 2:
                    return RDPConstants.PTRFLAGS_MBUTTON;
                case 3:
                    return RDPConstants.PTRFLAGS_RBUTTON;
                case 4:
                    return RDPConstants.PTRFLAGS_WHEEL;
                case 5:
                    return RDPConstants.PTRFLAGS_WHEEL_NEGATIVE;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Setting the window cursor to null makes the window use its default cursor. The change is
        /// marshalled to the UI thread.
        /// </summary>
        void OnDefaultCursor()
        {
            UIService.Invoke(() =>
            {
                if (Window != null)
                    Window.Cursor = null;
            });
        }

        /// <summary>
        /// The width and height arguments are not used. The renderer is re-initialized from the
        /// session's current size and buffer, on the UI thread.
        /// </summary>
        void OnDesktopSizeChanged(int width, int height)
        {
            ThreadManager.Invoke(() =>
            {
                var w = session.Width;
                var h = session.Height;
                SessionView.Renderer?.Initialize(session.MemoryBuffer, w, h);
            });
        }

        /// <summary>
        /// Hands back the native pointer stored for the id and forgets the entry. An unknown id
        /// gives IntPtr.Zero.
        /// </summary>
        private IntPtr OnFreeCursor(uint id)
        {
            if (!cursors.ContainsKey(id))
                return IntPtr.Zero;

            var cursor = cursors[id];
            cursors.Remove(id);

            return cursor.data;
        }

        /// <summary>
        /// The pixel data is read as w*h*4 bytes of RGBA with alpha, row stride w*4; for example,
        /// 32x32 gives 4096 bytes. The bytes are copied into managed memory to build the Pixbuf,
        /// while the native pointer is kept for OnFreeCursor. Dictionary.Add throws if the id is
        /// already cached.
        /// </summary>
        void OnNewCursor(uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY)
        {
            UIService.Invoke(() =>
            {
                var cursor = new RDPCursor();
                var length = w * h * 4;

                var managedData = new byte[length];
                Marshal.Copy(data, managedData, 0, length);

                var stream = new GLib.Bytes(managedData);
                var pixbuf = new Pixbuf(stream, Colorspace.Rgb, true, 8, w, h, w * 4);

                cursor.id = id;
                cursor.data = data;
                cursor.cursor = new Cursor(Display, pixbuf, hotX, hotY);

                cursors.Add(id, cursor);
            });
        }

        /// <summary>
        /// Forwards the changed rectangle so the renderer can redraw just that area.
        /// </summary>
        void OnRegionUpdated(int x, int y, int width, int height)
        {
            SessionView.Renderer.RegionUpdated(new Rectangle(x, y, width, height));
        }

        /// <summary>
        /// Ids not yet cached are ignored. The cursor is looked up again inside the UI-thread
        /// callback.
        /// </summary>
        void OnSetCursor(uint id)
        {
            if (!cursors.ContainsKey(id))
                return;

            UIService.Invoke(() =>
            {
                if (Window != null)
                    Window.Cursor = cursors[id].cursor;
            });
        }

        /// <summary>
        /// Fills configuration.Width and Height from the chosen size mode. In External open mode,
        /// Inherited leaves the size untouched. ClientSize uses the new session's current size and
        /// marks client-area sizing for Connect. Default defers once to the global option, and
        /// Default there marks client-area sizing without setting a size.
        /// </summary>
        private void ResolveScreenSize(RDPConfiguration configuration, ScreenSize size, bool isDefault)
        {
            switch (size)
            {
                case ScreenSize.Custom:
                    {
                        configuration.Width = connection.RDP.CustomWidth;
                        configuration.Height = connection.RDP.CustomHeight;
                        break;
                    }
                case ScreenSize.Inherited:
                    {
                        if (openConnectionMode == OpenConnectionMode.External)
                            break;

                        configuration.Width = connection.RdpScreenWidth;
                        configuration.Height = connection.RdpScreenHeight;
                        break;
                    }
                case ScreenSize.ClientSize:
                    {
                        isCurrentWorkArea = true;
                        configuration.Width = session.Width;
                        configuration.Height = session.Height;
                        break;
                    }
                case ScreenSize.Current:
                    {
                        var displaySize = GetDisplaySize();
                        configuration.Width = displaySize.Width;
                        configuration.Height = displaySize.Height;
                        break;
                    }
                case ScreenSize.Default:
                    {
                        if (isDefault)
                        {
                            isCurrentWorkArea = true;
                            break;
                        }

                        ResolveScreenSize(configuration, OptionManager.Options.RDPDisplaySize, true);
                        break;
                    }
                default:
                    {
                        configuration.Width = connection.RdpScreenWidth;
                        configuration.Height = connection.RdpScreenHeight;

                        break;
                    }
            }
        }

        /// <summary>
        /// Maps buttons 1 to 5 to the masks 0x1, 0x2, 0x3, 0x8 and 0x10. Any other button gives 0.
        /// </summary>
        byte GetMouseButtonMask(uint button)
        {
            int mask = 0;

            switch (button)
            {
                case 1:
                    mask = 0x1;
                    break;

                case 2:
                    mask = 0x2;
                    break;

                case 3:
                    mask = 0x3;
                    break;

                case 4:
                    mask = 0x8;
                    break;

                case 5:
                    mask = 0x10;
                    break;
            }

            return (byte)mask;
        }

        /// <summary>
        /// Sizing mode is resolved first because resolving Inherited rewrites
        /// configuration.ScreenSizingMode. The SessionView style then uses the resolved mode; for
        /// example, Inherited with the global option Fill gives style 1. The resolved size is
        /// copied to the session last.
        /// </summary>
        private void ResolveScreenSettings(RDPConfiguration configuration)
        {
            ResolveScreenSizing(configuration, configuration.ScreenSizingMode, false);
            SessionView = new SessionView(RendererType.Cairo, (DisplayStyle)(configuration.ScreenSizingMode == RDPScreenSizingMode.Fill ? 1 : 0));
            ResolveScreenSize(configuration, configuration.ScreenSize, false);

            session.Height = configuration.Height;
            session.Width = configuration.Width;
        }

        /// <summary>
        /// SmartSizing turns smart reconnect on, and smart resolution only when the screen size is
        /// Default. Scale turns on configuration.SmartSizing. Inherited defers once to the global
        /// option. If that is also Inherited, SmartResolution is false and the configuration keeps
        /// Inherited.
        /// </summary>
        private void ResolveScreenSizing(RDPConfiguration configuration, RDPScreenSizingMode mode, bool isDefault)
        {
            switch (mode)
            {
                case RDPScreenSizingMode.SmartSizing:
                    configuration.ScreenSizingMode = RDPScreenSizingMode.SmartSizing;
                    SmartResolution = configuration.ScreenSize == ScreenSize.Default;
                    SmartReconnectActivated = true;
                    break;
                case RDPScreenSizingMode.Scale:
                    configuration.ScreenSizingMode = RDPScreenSizingMode.Scale;
                    SmartResolution = false;
                    configuration.SmartSizing = true;
                    break;
                case RDPScreenSizingMode.Fill:
                    configuration.ScreenSizingMode = RDPScreenSizingMode.Fill;
                    SmartResolution = false;
                    break;
                case RDPScreenSizingMode.Inherited:
                    {
                        if (isDefault)
                        {
                            mode = RDPScreenSizingMode.Fill;
                            SmartResolution = false;
                            break;
                        }

                        isDefault = true;
                        ResolveScreenSizing(configuration, OptionManager.Options.RDPScreenSizingMode, isDefault);
                        break;
                    }
            }
        }

        /// <summary>
        /// Input is dropped without a running session. Widget coordinates are truncated to integers
        /// and converted by SessionView.ScaleInput into remote desktop coordinates before sending.
        /// </summary>
        private void SendMouseInput(int flags, double x, double y)
        {
            if (session == null || !session.IsRunning)
                return;

            var (scaledX, scaledY) = SessionView.ScaleInput((int)x, (int)y);

            session.SendMouseInput(flags, scaledX, scaledY);
        }

        /// <summary>
        /// Takes the modifier first, the reverse of SendKeyWithModifier's order. The modifier
        /// always carries the extended flag, and the key is held for 10 ms. Exceptions are
        /// swallowed.
        /// </summary>
        private void SendModifiedKey(uint modifier, uint key)
        {
            try
            {
                session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_DOWN | RDPConstants.KBD_FLAGS_EXTENDED);
                session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_DOWN);
                System.Threading.Thread.Sleep(10);
                session.SendKeyboardInput(key, RDPConstants.KBD_FLAGS_RELEASE);
                session.SendKeyboardInput(modifier, RDPConstants.KBD_FLAGS_RELEASE | RDPConstants.KBD_FLAGS_EXTENDED);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies server clipboard text to the local clipboard when redirection is enabled. Unlike
        /// ClipboardUpdated, it does not check whether the session is running.
        /// </summary>
        void ServerClipboardChanged(string text)
        {
            if (session == null || !session.Configuration.RedirectClipboard)
                return;

            ClipboardManager.SetText(text);
        }
    }
}
