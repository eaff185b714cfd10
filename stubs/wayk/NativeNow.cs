// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// The library's plain functions. The stand-in translates no text and no key, and every
    /// status reads as "not available".
    /// </summary>
    public static class NativeNow
    {
        /// <summary>
        /// The status every connection of the stand-in ends with.
        /// </summary>
        public const uint StatusNotAvailable = 0xFFFFFFFF;

        private static readonly IntPtr NotAvailableText = (IntPtr)(NativeUtf8String)"The Wayk protocol library is not part of this program: Wayk sessions can't be opened.";

        private static readonly IntPtr I18n = (IntPtr)(NativeUtf8String)"en";

        public static IntPtr NowI18n_Get(bool create)
        {
            return I18n;
        }

        public static void NowI18n_Init(IntPtr i18n)
        {
        }

        public static void NowI18n_SetLanguage(IntPtr i18n, IntPtr language)
        {
        }

        public static IntPtr NowStatus_GetText(uint status)
        {
            return NotAvailableText;
        }

        /// <summary>
        /// The text itself: the stand-in has no translations.
        /// </summary>
        public static IntPtr NowT(IntPtr text)
        {
            return text;
        }

        /// <summary>
        /// The key code itself: the stand-in has no key tables.
        /// </summary>
        public static uint NowTie_GetVirtualKeyCodeFromKeyCode(uint keyCode, uint definition)
        {
            return keyCode;
        }
    }
}
