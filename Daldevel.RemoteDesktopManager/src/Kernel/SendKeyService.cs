using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Types text into the window that has the keyboard focus (e.g. the terminal of an external
    /// session just opened), through the X server's XTEST extension. In the text, {ENTER} presses
    /// Enter, {TAB} presses Tab and {DELAY} waits; the entry's variables ($HOST$, $USERNAME$, ...)
    /// are replaced first.
    /// </summary>
    public static class SendKeyService
    {
        private const string DelayToken = "{DELAY}";

        private const ulong KeysymReturn = 0xff0d;

        private const ulong KeysymTab = 0xff09;

        private static readonly object sync = new object();

        private static readonly string[] Tokens = { "{ENTER}", "{TAB}", DelayToken };

        /// <summary>
        /// Types the text at once.
        /// </summary>
        public static void Send(string keys)
        {
            Send(keys, 0, 0, null, false);
        }

        /// <summary>
        /// Types the text after waiting initialDelay milliseconds; each {DELAY} waits delay
        /// milliseconds. With an entry, its variables are replaced first, the password ones only
        /// when resolvePassword is set.
        /// </summary>
        public static void Send(string keys, int delay, int initialDelay, Connection connection, bool resolvePassword)
        {
            if (string.IsNullOrEmpty(keys))
            {
                return;
            }

            if (connection != null)
            {
                keys = VariableManager.ReplaceVariables(keys, connection, 0, resolvePassword);
            }

            if (initialDelay > 0)
            {
                Thread.Sleep(initialDelay);
            }

            lock (sync)
            {
                using (var keyboard = X11Keyboard.Open())
                {
                    if (keyboard == null)
                    {
                        LogManager.LogError("Keys cannot be sent: no X display is available.");
                        return;
                    }

                    var text = new StringBuilder();
                    var index = 0;
                    while (index < keys.Length)
                    {
                        var token = Array.Find(Tokens, t => string.Compare(keys, index, t, 0, t.Length, StringComparison.OrdinalIgnoreCase) == 0);
                        if (token == null)
                        {
                            text.Append(keys[index]);
                            index++;
                            continue;
                        }

                        keyboard.Type(text.ToString());
                        text.Clear();
                        index += token.Length;

                        if (token == DelayToken)
                        {
                            if (delay > 0)
                            {
                                Thread.Sleep(delay);
                            }
                        }
                        else
                        {
                            keyboard.Press(token == "{TAB}" ? KeysymTab : KeysymReturn);
                        }
                    }

                    keyboard.Type(text.ToString());
                }
            }
        }

        public static void SendEnter()
        {
            Send("{ENTER}");
        }

        /// <summary>
        /// The keyboard of the X display named by DISPLAY, driven with XTEST. A character that no
        /// key of the keyboard makes is typed through a spare key code mapped to it for the time
        /// of the key press.
        /// </summary>
        private sealed class X11Keyboard : IDisposable
        {
            private const ulong KeysymIsoLevel3Shift = 0xfe03;

            private const ulong KeysymShiftL = 0xffe1;

            private readonly IntPtr display;

            private X11Keyboard(IntPtr display)
            {
                this.display = display;
            }

            public static X11Keyboard Open()
            {
                try
                {
                    var display = XOpenDisplay(IntPtr.Zero);
                    return display == IntPtr.Zero ? null : new X11Keyboard(display);
                }
                catch (DllNotFoundException)
                {
                    return null;
                }
            }

            public void Dispose()
            {
                XCloseDisplay(this.display);
            }

            public void Press(ulong keysym)
            {
                var keycode = XKeysymToKeycode(this.display, (UIntPtr)keysym);
                if (keycode != 0)
                {
                    this.Stroke(keycode, this.LevelOf(keycode, keysym));
                    return;
                }

                // No key makes the character: map it on a key code that has no symbol, press it,
                // and free the key code again.
                var spare = this.FindSpareKeycode();
                if (spare == 0)
                {
                    LogManager.LogError("Keys cannot be sent: the keyboard has no free key for U+" + ((long)keysym & 0xffffff).ToString("X4") + ".");
                    return;
                }

                this.Map(spare, keysym);
                this.Stroke(spare, 0);

                // The window reads the key code with the mapping it knows when the event arrives;
                // give it time before the key code is freed.
                Thread.Sleep(20);
                this.Map(spare, 0);
            }

            public void Type(string text)
            {
                foreach (var c in text)
                {
                    if (c == '\r')
                    {
                        continue;
                    }

                    this.Press(KeysymOf(c));
                }
            }

            [DllImport("libX11.so.6")]
            private static extern int XChangeKeyboardMapping(IntPtr display, int firstKeycode, int keysymsPerKeycode, UIntPtr[] keysyms, int numCodes);

            [DllImport("libX11.so.6")]
            private static extern int XCloseDisplay(IntPtr display);

            [DllImport("libX11.so.6")]
            private static extern int XDisplayKeycodes(IntPtr display, out int minKeycodes, out int maxKeycodes);

            [DllImport("libX11.so.6")]
            private static extern int XFree(IntPtr data);

            [DllImport("libX11.so.6")]
            private static extern IntPtr XGetKeyboardMapping(IntPtr display, byte firstKeycode, int keycodeCount, out int keysymsPerKeycode);

            [DllImport("libX11.so.6")]
            private static extern UIntPtr XkbKeycodeToKeysym(IntPtr display, byte keycode, int group, int level);

            [DllImport("libX11.so.6")]
            private static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);

            [DllImport("libX11.so.6")]
            private static extern IntPtr XOpenDisplay(IntPtr displayName);

            [DllImport("libX11.so.6")]
            private static extern int XSync(IntPtr display, bool discard);

            [DllImport("libXtst.so.6")]
            private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, UIntPtr delay);

            /// <summary>
            /// The X keysym of a character: Latin-1 characters are their own keysym, new lines are
            /// Return, the others the Unicode keysym range.
            /// </summary>
            private static ulong KeysymOf(char c)
            {
                if (c == '\n')
                {
                    return KeysymReturn;
                }

                if (c == '\t')
                {
                    return KeysymTab;
                }

                if ((c >= 0x20 && c <= 0x7e) || (c >= 0xa0 && c <= 0xff))
                {
                    return c;
                }

                return 0x01000000UL | c;
            }

            private byte FindSpareKeycode()
            {
                XDisplayKeycodes(this.display, out var min, out var max);
                var count = max - min + 1;
                var mapping = XGetKeyboardMapping(this.display, (byte)min, count, out var perKeycode);
                if (mapping == IntPtr.Zero)
                {
                    return 0;
                }

                try
                {
                    for (var i = count - 1; i >= 0; i--)
                    {
                        var empty = true;
                        for (var j = 0; j < perKeycode && empty; j++)
                        {
                            empty = Marshal.ReadIntPtr(mapping, ((i * perKeycode) + j) * IntPtr.Size) == IntPtr.Zero;
                        }

                        if (empty)
                        {
                            return (byte)(min + i);
                        }
                    }

                    return 0;
                }
                finally
                {
                    XFree(mapping);
                }
            }

            /// <summary>
            /// The shift level the keysym is on: 0 plain, 1 with Shift, 2 with AltGr, 3 with both.
            /// </summary>
            private int LevelOf(byte keycode, ulong keysym)
            {
                for (var level = 0; level < 4; level++)
                {
                    if ((ulong)XkbKeycodeToKeysym(this.display, keycode, 0, level) == keysym)
                    {
                        return level;
                    }
                }

                return 0;
            }

            private void Map(byte keycode, ulong keysym)
            {
                XChangeKeyboardMapping(this.display, keycode, 1, new[] { (UIntPtr)keysym }, 1);
                XSync(this.display, false);
            }

            private void Stroke(byte keycode, int level)
            {
                var shift = (level & 1) != 0 ? XKeysymToKeycode(this.display, (UIntPtr)KeysymShiftL) : (byte)0;
                var altGr = (level & 2) != 0 ? XKeysymToKeycode(this.display, (UIntPtr)KeysymIsoLevel3Shift) : (byte)0;

                if (shift != 0)
                {
                    XTestFakeKeyEvent(this.display, shift, true, UIntPtr.Zero);
                }

                if (altGr != 0)
                {
                    XTestFakeKeyEvent(this.display, altGr, true, UIntPtr.Zero);
                }

                XTestFakeKeyEvent(this.display, keycode, true, UIntPtr.Zero);
                XTestFakeKeyEvent(this.display, keycode, false, UIntPtr.Zero);

                if (altGr != 0)
                {
                    XTestFakeKeyEvent(this.display, altGr, false, UIntPtr.Zero);
                }

                if (shift != 0)
                {
                    XTestFakeKeyEvent(this.display, shift, false, UIntPtr.Zero);
                }

                XSync(this.display, false);
            }
        }
    }
}
