/*
 * Runs ssh in a VTE terminal widget and reports back to the base session view when it has signed
 * in. ConnectSession asks the UI thread to Spawn and blocks on connectDone. That event is set by a
 * failed spawn, by child-exited before login, by CancelConnect, or by OnContentsChanged when the
 * terminal title equals token. GetArguments builds the command line and fills the password queue,
 * which OnContentsChanged drains as prompts appear. A key written to a temporary file is deleted
 * after login or exit, and status carries 0, ssh's exit code or -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Client.Utils;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Sessions
{
    /// <summary>
    /// The tab of an SSH shell entry: a VTE terminal (libvte-2.91) running Debian's OpenSSH
    /// client on the entry's host. The terminal types the entry's password when its expected
    /// prompt shows (ssh's own "password:" when it names none); the session counts as connected
    /// once ssh has signed in (its LocalCommand sets a title the view waits for), and the
    /// after-login commands are typed then.
    /// </summary>
    public class SshShellEmbeddedView : EmbeddedSessionView
    {
        private const string Vte = "libvte-2.91.so.0";

        /// <summary>
        /// Blocks ConnectSession until one of the outcomes above sets it; it is never reset.
        /// </summary>
        private readonly ManualResetEventSlim connectDone = new ManualResetEventSlim();

        /// <summary>
        /// Filled by GetArguments in prompt order: the gateway password first, then the host
        /// password.
        /// </summary>
        private readonly Queue<string> passwords = new Queue<string>();

        /// <summary>
        /// A 32-hex-digit id that ssh's LocalCommand writes as the window title; seeing it back
        /// means the login succeeded.
        /// </summary>
        private readonly string token = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Trimmed text length at the last answered prompt; -1 means no prompt has been answered
        /// yet.
        /// </summary>
        private int answeredLength = -1;

        private string keyFile;

        private bool loggedIn;

        private int pid;

        /// <summary>
        /// Volatile because ConnectSession and IsSessionRunning may read it from a thread other
        /// than the UI thread that sets it.
        /// </summary>
        private volatile bool running;

        /// <summary>
        /// 0 after login, ssh's exit code when it ended, -1 on cancel, failed spawn or an exit code
        /// of 0.
        /// </summary>
        private int status;

        public SshShellEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode)
            : base(connection, openConnectionMode, new Widget(vte_terminal_new()))
        {
            // The base was given a widget that wraps the new VTE terminal, so its handle is the
            // terminal to configure.
            var terminal = this.Control.Handle;
            var settings = connection.Terminal;
            var options = OptionManager.Options;
            // With custom colors every value comes from the entry, otherwise every value comes
            // from the global options; the two are never mixed.
            var custom = settings.ColorMode == TerminalColorMode.Custom;
            Gdk.RGBA Color(string own, string option)
            {
                var rgba = new Gdk.RGBA();
                rgba.Parse(custom ? own : option);
                return rgba;
            }

            // Order matters: VTE reads the 16 colors as ANSI indices 0–7 (normal) then 8–15
            // (bright).
            var palette = new[]
            {
                Color(settings.ColorANSIBlack, options.SSHTerminalColorNormalBlack), Color(settings.ColorANSIRed, options.SSHTerminalColorNormalRed),
                Color(settings.ColorANSIGreen, options.SSHTerminalColorNormalGreen), Color(settings.ColorANSIYellow, options.SSHTerminalColorNormalYellow),
                Color(settings.ColorANSIBlue, options.SSHTerminalColorNormalBlue), Color(settings.ColorANSIMagenta, options.SSHTerminalColorNormalMagenta),
                Color(settings.ColorANSICyan, options.SSHTerminalColorNormalCyan), Color(settings.ColorANSIWhite, options.SSHTerminalColorNormalWhite),
                Color(settings.ColorANSIBlackBold, options.SSHTerminalColorBrightBlack), Color(settings.ColorANSIRedBold, options.SSHTerminalColorBrightRed),
                Color(settings.ColorANSIGreenBold, options.SSHTerminalColorBrightGreen), Color(settings.ColorANSIYellowBold, options.SSHTerminalColorBrightYellow),
                Color(settings.ColorANSIBlueBold, options.SSHTerminalColorBrightBlue), Color(settings.ColorANSIMagentaBold, options.SSHTerminalColorBrightMagenta),
                Color(settings.ColorANSICyanBold, options.SSHTerminalColorBrightCyan), Color(settings.ColorANSIWhiteBold, options.SSHTerminalColorBrightWhite),
            };
            var foreground = Color(settings.ColorDefaultForeground, options.SSHTerminalColorDefaultForeground);
            var background = Color(settings.ColorDefaultBackground, options.SSHTerminalColorDefaultBackground);
            var cursor = Color(settings.ColorCursorColor, options.SSHTerminalColorCursorBackground);
            var cursorText = Color(settings.ColorCursorText, options.SSHTerminalColorCursorForeground);
            vte_terminal_set_colors(terminal, ref foreground, ref background, palette, (UIntPtr)palette.Length);
            vte_terminal_set_color_cursor(terminal, ref cursor);
            vte_terminal_set_color_cursor_foreground(terminal, ref cursorText);
            // Pango parses a family followed by a size, for example Font "Monospace" and FontSize
            // 10 give "Monospace 10".
            vte_terminal_set_font(terminal, Pango.FontDescription.FromString($"{settings.Font} {settings.FontSize}").Handle);
            vte_terminal_set_scrollback_lines(terminal, settings.MaxScrollbackLines);
            // An entry left on Default takes the global terminal setting; only True turns on
            // scrolling to new output.
            var resetScroll = settings.ResetScrollOnDisplay == DefaultBoolean.Default ? options.Terminal.ResetScrollOnDisplay : settings.ResetScrollOnDisplay;
            vte_terminal_set_scroll_on_output(terminal, resetScroll == DefaultBoolean.True);
            if (!string.IsNullOrEmpty(settings.Encoding))
            {
                // The error pointer is zero, so a codeset VTE rejects is ignored and the terminal
                // keeps its default.
                vte_terminal_set_encoding(terminal, settings.Encoding, IntPtr.Zero);
            }

            this.Control.AddSignalHandler("child-exited", (EventHandler<GLib.SignalArgs>)this.OnChildExited, typeof(GLib.SignalArgs));
            this.Control.AddSignalHandler("contents-changed", (EventHandler)this.OnContentsChanged);
            // The title signal also goes to OnContentsChanged, because the login token arrives as
            // a title change that may leave the text unchanged.
            this.Control.AddSignalHandler("window-title-changed", (EventHandler)this.OnContentsChanged);
        }

        protected override bool IsSessionRunning => this.running;

        /// <summary>
        /// The text the terminal shows.
        /// </summary>
        public string Text => GLib.Marshaller.PtrToStringGFree(vte_terminal_get_text(this.Control.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero)) ?? string.Empty;

        /// <summary>
        /// The terminal drawn into a picture of at most the size given, also while its tab is
        /// behind another.
        /// </summary>
        public override Gdk.Pixbuf GetThumbnail(int width, int height)
        {
            // Max(…, 1) avoids dividing by zero before the widget is allocated. For an 800×600
            // terminal and a 200×200 request, scale is min(0.25, 0.33) = 0.25, giving a 200×150
            // picture.
            var scale = Math.Min((double)width / Math.Max(this.Control.AllocatedWidth, 1), (double)height / Math.Max(this.Control.AllocatedHeight, 1));
            using (var surface = new Cairo.ImageSurface(Cairo.Format.Rgb24, Math.Max((int)(this.Control.AllocatedWidth * scale), 1), Math.Max((int)(this.Control.AllocatedHeight * scale), 1)))
            {
                using (var context = new Cairo.Context(surface))
                {
                    context.Scale(scale, scale);
                    // Emitting draw makes the terminal paint straight into the scaled Cairo
                    // context instead of copying from the screen.
                    g_signal_emit_by_name(this.Control.Handle, "draw", context.Handle, out _);
                }

                // Flush finishes pending drawing before the pixels are read into the pixbuf.
                surface.Flush();
                return surface.ToPixbuf(0, 0, surface.Width, surface.Height);
            }
        }

        protected override void CancelConnect()
        {
            // Sends the hang-up signal to a running ssh, then releases the waiting ConnectSession
            // with status -1.
            this.EndSession();
            this.status = -1;
            this.connectDone.Set();
        }

        /// <summary>
        /// Starts ssh in the terminal (on the UI thread) and waits until it has signed in or
        /// ended; its exit status when it ended.
        /// </summary>
        protected override int ConnectSession()
        {
            // The terminal must be spawned on the GTK thread, while this thread waits for the
            // outcome.
            Application.Invoke((sender, args) => this.Spawn());
            this.connectDone.Wait();
            return this.status;
        }

        protected override void EndSession()
        {
            // Does nothing before a successful spawn or after the child has exited.
            if (this.running && this.pid > 0)
            {
                // Signal 1 goes to ssh; its exit is then reported through child-exited.
                kill(this.pid, 1);
            }
        }

        /// <summary>
        /// ssh tells why it failed in the terminal.
        /// </summary>
        protected override string GetConnectErrorMessage(int status)
        {
            var host = this.Connection.HostWithPort;
            var text = this.Text;
            // ssh's messages are checked in this order against all visible text, so a wrong
            // password wins over a later timeout message.
            if (text.Contains("Permission denied"))
            {
                return string.Format(MsgResources.UnableToConnectToXTheUserNameOrPasswordIsIncorrect, host);
            }

            if (text.Contains("Could not resolve hostname"))
            {
                return string.Format(MsgResources.UnableToConnectToXTheHostCannotBeFound, host);
            }

            // Anything unrecognised falls back to the generic message with the status number, for
            // example 255 for an ssh error.
            return text.Contains("Connection refused") || text.Contains("timed out")
                ? string.Format(MsgResources.UnableToConnectToXTheComputerCannotBeReached, host)
                : string.Format(MsgResources.UnableToConnectToXErrorY, host, status);
        }

        protected override void StartSession()
        {
            // Splitting on both CR and LF and dropping empty entries turns "ls\r\n\r\npwd" into
            // "ls" and "pwd", each typed followed by a newline.
            foreach (var command in (this.Connection.Terminal.AfterLoginCommands ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A length of -1 lets VTE take the whole NUL-terminated string.
                vte_terminal_feed_child(this.Control.Handle, command + "\n", (IntPtr)(-1));
            }
        }

        [DllImport("libc")]
        private static extern int chmod(string path, int mode);

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);

        [DllImport("libgobject-2.0.so.0")]
        private static extern void g_signal_emit_by_name(IntPtr instance, string signal, IntPtr cairo, out bool handled);

        [DllImport(Vte)]
        private static extern void vte_terminal_feed_child(IntPtr terminal, string text, IntPtr length);

        [DllImport(Vte)]
        private static extern IntPtr vte_terminal_get_text(IntPtr terminal, IntPtr isSelected, IntPtr userData, IntPtr attributes);

        [DllImport(Vte)]
        private static extern IntPtr vte_terminal_get_window_title(IntPtr terminal);

        [DllImport(Vte)]
        private static extern IntPtr vte_terminal_new();

        [DllImport(Vte)]
        private static extern void vte_terminal_set_color_cursor(IntPtr terminal, ref Gdk.RGBA color);

        [DllImport(Vte)]
        private static extern void vte_terminal_set_color_cursor_foreground(IntPtr terminal, ref Gdk.RGBA color);

        [DllImport(Vte)]
        private static extern void vte_terminal_set_colors(IntPtr terminal, ref Gdk.RGBA foreground, ref Gdk.RGBA background, Gdk.RGBA[] palette, UIntPtr paletteSize);

        [DllImport(Vte)]
        private static extern bool vte_terminal_set_encoding(IntPtr terminal, string codeset, IntPtr error);

        [DllImport(Vte)]
        private static extern void vte_terminal_set_font(IntPtr terminal, IntPtr fontDescription);

        [DllImport(Vte)]
        private static extern void vte_terminal_set_scroll_on_output(IntPtr terminal, bool scroll);

        [DllImport(Vte)]
        private static extern void vte_terminal_set_scrollback_lines(IntPtr terminal, long lines);

        [DllImport(Vte)]
        private static extern bool vte_terminal_spawn_sync(IntPtr terminal, int ptyFlags, string workingDirectory, string[] argv, string[] envv, int spawnFlags, IntPtr childSetup, IntPtr childSetupData, out int childPid, IntPtr cancellable, IntPtr error);

        /// <summary>
        /// The ssh command line of the entry: its port, user, key, gateway (ProxyJump), proxy
        /// (ProxyCommand through netcat-openbsd's nc, which takes a user for HTTP alone), X11
        /// forwarding (on the display and authority file named, else the client's) and
        /// keep-alive; one try per way of signing in, so that a wrong password ends ssh.
        /// </summary>
        private List<string> GetArguments(List<string> environment)
        {
            var settings = this.Connection.Terminal;
            var port = this.Connection.HostPort;
            // A port of 0 or less uses the default SSH port. One password prompt per method makes
            // a wrong password end ssh. LocalCommand prints the OSC 2 title sequence with token
            // after ssh has connected.
            var arguments = new List<string> { "ssh", "-p", (port > 0 ? port : NativeSshShellConnectionTypeDescriptor.SSH_DEFAULT_PORT).ToString(), "-o", "NumberOfPasswordPrompts=1", "-o", "PermitLocalCommand=yes", "-o", $"LocalCommand=printf '\\033]2;{this.token}\\007'" };
            var key = ConnectionTypeManager.Find(this.Connection)?.GetPrivateKey(this.Connection);
            if (key?.PrivateKeyType == PrivateKeyType.PrivateKey && !string.IsNullOrEmpty(key.PrivateKeyData))
            {
                // The entry's key text goes to a new temporary file, because ssh reads keys only
                // from files.
                this.keyFile = System.IO.Path.GetTempFileName();
                // CRLF is turned into LF and exactly one trailing newline is kept, so key text
                // pasted on another platform still parses.
                File.WriteAllText(this.keyFile, key.PrivateKeyData.Replace("\r\n", "\n").TrimEnd() + "\n");
                // Octal 600 (384) leaves the file readable and writable by its owner alone, which
                // ssh requires of key files.
                chmod(this.keyFile, Convert.ToInt32("600", 8));
            }

            // A written temporary key takes precedence over a key file path stored in the entry.
            var keyPath = this.keyFile ?? (key?.PrivateKeyType == PrivateKeyType.File ? key.PrivateKeyFileName : null);
            if (!string.IsNullOrEmpty(keyPath))
            {
                arguments.AddRange(new[] { "-i", keyPath });
            }

            if (!string.IsNullOrEmpty(settings.GatewayHost))
            {
                var gatewayPort = settings.GatewayHostPort > 0 ? settings.GatewayHostPort : NativeSshShellConnectionTypeDescriptor.SSH_DEFAULT_PORT;
                arguments.AddRange(new[] { "-J", (string.IsNullOrEmpty(settings.GatewayUsername) ? string.Empty : settings.GatewayUsername + "@") + settings.GatewayHost + ":" + gatewayPort });
                if (!string.IsNullOrEmpty(settings.GatewayPassword))
                {
                    // Queued before the host password because the gateway is signed into first.
                    this.passwords.Enqueue(settings.GatewayPassword);
                }
            }

            if (settings.ProxyMode == ProxyMode.Proxy)
            {
                // nc's -X takes "connect" for HTTP, "4" for SOCKS4, and "5" for every other proxy
                // type.
                var type = settings.ProxyType == TelnetTerminalProxyType.Http ? "connect" : settings.ProxyType == TelnetTerminalProxyType.Socks4 ? "4" : "5";
                // Wraps a value in single quotes for the shell, writing ' as '\'' and doubling %
                // so that ssh does not expand it as a token; O'Neil becomes 'O'\''Neil'.
                string Quoted(string value) => "'" + value?.Replace("'", "'\\''").Replace("%", "%%") + "'";
                var proxyUser = settings.ProxyType == TelnetTerminalProxyType.Http && !string.IsNullOrEmpty(settings.ProxyUsername) ? $" -P {Quoted(settings.ProxyUsername)}" : string.Empty;
                // %h and %p are left for ssh to replace with the target host and port.
                arguments.AddRange(new[] { "-o", $"ProxyCommand=nc -X {type} -x {Quoted(settings.ProxyHost)}:{settings.ProxyHostPort}{proxyUser} %h %p" });
            }

            if (settings.UseX11Forwarding)
            {
                arguments.Add("-X");
                // A setting left empty would produce "DISPLAY=" or "XAUTHORITY=", and those
                // entries are dropped.
                environment.AddRange(new[] { "DISPLAY=" + settings.X11DisplayLocation, "XAUTHORITY=" + settings.X11AuthorityFilePath }.Where(e => !e.EndsWith("=")));
            }

            if (settings.KeepAliveInterval > 0)
            {
                arguments.AddRange(new[] { "-o", "ServerAliveInterval=" + settings.KeepAliveInterval });
            }

            if (!string.IsNullOrEmpty(this.Connection.HostPassword))
            {
                // Queued last, so it is the password that stays at the head of the queue for every
                // later prompt.
                this.passwords.Enqueue(this.Connection.HostPassword);
            }

            var user = this.Connection.HostUserName;
            // Without a user name, ssh signs in under its own default user.
            arguments.Add(string.IsNullOrEmpty(user) ? this.Connection.Host : user + "@" + this.Connection.Host);
            return arguments;
        }

        /// <summary>
        /// A key kept in the entry is written to a file of the user's alone while ssh signs in.
        /// </summary>
        private void DeleteKeyFile()
        {
            if (this.keyFile != null)
            {
                File.Delete(this.keyFile);
                // Clearing the path makes later calls, after login and again on exit, do nothing.
                this.keyFile = null;
            }
        }

        private void OnChildExited(object sender, GLib.SignalArgs args)
        {
            // Marks the session as ended first, so OnContentsChanged stops answering prompts.
            this.running = false;
            this.DeleteKeyFile();
            if (!this.loggedIn)
            {
                // The raw status is shifted right 8 bits to get the exit code; a raw 65280 gives
                // 255. A code of 0 or a missing argument becomes -1, so a failure before login is
                // never reported as success.
                this.status = args.Args.Length > 0 && (int)args.Args[0] >> 8 != 0 ? (int)args.Args[0] >> 8 : -1;
                this.connectDone.Set();
            }
        }

        /// <summary>
        /// Until ssh has signed in: types the password when the expected prompt ends the text (the
        /// gateway's first, then the entry's at each prompt), the key's passphrase when ssh asks
        /// for it, and the proxy's password when nc asks for it.
        /// </summary>
        private void OnContentsChanged(object sender, EventArgs args)
        {
            // Prompts are answered only between spawn and login.
            if (this.loggedIn || !this.running)
            {
                return;
            }

            // The title equals the token only after ssh has run LocalCommand, which it does once
            // connected.
            if (GLib.Marshaller.Utf8PtrToString(vte_terminal_get_window_title(this.Control.Handle)) == this.token)
            {
                this.loggedIn = true;
                this.DeleteKeyFile();
                this.status = 0;
                this.connectDone.Set();
                return;
            }

            var text = this.Text.TrimEnd();
            var prompt = string.IsNullOrWhiteSpace(this.Connection.Terminal.ExpectedPasswordPrompt) ? "password:" : this.Connection.Terminal.ExpectedPasswordPrompt.Trim();
            // The passphrase and proxy prompts are recognised at the start of the last line, while
            // the password prompt must end the whole text.
            var lastLine = text.Split('\n').Last();
            var passphrase = ConnectionTypeManager.Find(this.Connection)?.GetPrivateKey(this.Connection)?.PrivateKeyPassPhrase;
            var secret = lastLine.StartsWith("Enter passphrase for key") ? passphrase : lastLine.StartsWith("Proxy password for ") ? this.Connection.Terminal.ProxyPassword : null;
            // An unchanged text length means this prompt was already answered, for example when
            // only the title changed; without a secret, a prompt is needed plus at least one
            // queued password.
            if (text.Length == this.answeredLength || (string.IsNullOrEmpty(secret) && (this.passwords.Count == 0 || !text.EndsWith(prompt, StringComparison.OrdinalIgnoreCase))))
            {
                return;
            }

            this.answeredLength = text.Length;
            // With gateway and host passwords queued, the first prompt dequeues the gateway one,
            // and later prompts peek the host one without removing it.
            vte_terminal_feed_child(this.Control.Handle, (string.IsNullOrEmpty(secret) ? this.passwords.Count > 1 ? this.passwords.Dequeue() : this.passwords.Peek() : secret) + "\n", (IntPtr)(-1));
        }

        private void Spawn()
        {
            var environment = new List<string>();
            var arguments = this.GetArguments(environment);
            // Both arrays end with null because the native call expects NULL-terminated string
            // arrays.
            environment.Add(null);
            arguments.Add(null);
            // The spawn runs synchronously and stores ssh's pid for EndSession; running is true
            // only if the spawn succeeded.
            this.running = vte_terminal_spawn_sync(this.Control.Handle, 0, null, arguments.ToArray(), environment.ToArray(), 4, IntPtr.Zero, IntPtr.Zero, out this.pid, IntPtr.Zero, IntPtr.Zero);
            if (!this.running)
            {
                // With no child there will be no child-exited signal, so ConnectSession is
                // released here.
                this.status = -1;
                this.connectDone.Set();
            }
        }
    }
}
