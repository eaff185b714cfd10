/*
 * Holds shared numeric values for pointer and keyboard input flags, Apple key codes, and a table
 * that maps an integer index to one of three Apple keyboard layout values. Every member is static,
 * so callers read them through the class name without creating an instance. The flag values are
 * single bits, meant to be combined with bitwise OR and tested with AND. The lookup table depends
 * on the three layout values being initialized before it.
 */
using Daldevel.RemoteDesktopManager;

namespace Daldevel.NativeSessions
{
    public class RDPConstants
    {

        /// <summary>
        /// Each pointer flag occupies its own bit, so one value can carry several of them. For
        /// example, PTRFLAGS_DOWN | PTRFLAGS_LBUTTON gives 0x8000 | 0x1000 = 0x9000, and
        /// PTRFLAGS_WHEEL | PTRFLAGS_WHEEL_NEGATIVE gives 0x0300. These are static readonly rather
        /// than const, so they cannot be used as switch case labels.
        /// </summary>
        public static readonly int PTRFLAGS_WHEEL = 0x0200;
        public static readonly int PTRFLAGS_WHEEL_NEGATIVE = 0x0100;
        public static readonly int PTRFLAGS_MOVE = 0x0800;
        public static readonly int PTRFLAGS_DOWN = 0x8000;
        public static readonly int PTRFLAGS_LBUTTON = 0x1000;
        public static readonly int PTRFLAGS_RBUTTON = 0x2000;
        public static readonly int PTRFLAGS_MBUTTON = 0x4000;

        /// <summary>
        /// The keyboard flags reuse bits that the pointer flags also use: KBD_FLAGS_DOWN is 0x4000,
        /// the same value as PTRFLAGS_MBUTTON. A value built from one group must therefore never be
        /// tested against masks from the other group.
        /// </summary>
        public static readonly int KBD_FLAGS_DOWN = 0x4000;
        public static readonly int KBD_FLAGS_RELEASE = 0x8000;
        public static readonly int KBD_FLAGS_EXTENDED = 0x0100;
        /// <summary>
        /// KBDEXT is the same bit as KBD_FLAGS_EXTENDED but typed ushort. In C#, ushort | ushort
        /// yields an int, so 0x0048 | KBDEXT gives the int 0x0148 and needs a cast to be stored
        /// back in a ushort.
        /// </summary>
        public static readonly ushort KBDEXT = 0x0100;
        /// <summary>
        /// These are two distinct selectors, 1 and 2, so a zero or unset value matches neither of
        /// them.
        /// </summary>
        public static readonly uint KEYCODE_TYPE_APPLE = 1;
        public static readonly uint KEYCODE_TYPE_EVDEV = 2;
        /// <summary>
        /// The APPLE_VK_ key codes are typed uint, the same as the keycode type selectors above,
        /// rather than int like the flag fields.
        /// </summary>
        public static readonly uint APPLE_VK_CapsLock = 0x39;
        public static readonly uint APPLE_VK_ANSI_Grave = 0x32; // ~
        public static readonly uint APPLE_VK_ISO_Section = 0xA;
        /// <summary>
        /// These three layout values, 0, 1 and 2, are what APPLE_KEYBOARDS stores. They must stay
        /// declared above the table, because static initializers run in text order. If the table
        /// came first it would read all three as 0, and every ISO and JIS entry would silently
        /// become ANSI.
        /// </summary>
        public static readonly int APPLE_KEYBOARD_TYPE_ANSI = 0;
        public static readonly int APPLE_KEYBOARD_TYPE_ISO = 1;
        public static readonly int APPLE_KEYBOARD_TYPE_JIS = 2;
        /// <summary>
        /// Maps an index to a layout value. Valid indexes are 0 to 106, numbered in the trailing
        /// comments, and any other index throws IndexOutOfRangeException. For example,
        /// APPLE_KEYBOARDS[15] yields APPLE_KEYBOARD_TYPE_ISO (1), [22] yields
        /// APPLE_KEYBOARD_TYPE_JIS (2), and [0] yields APPLE_KEYBOARD_TYPE_ANSI (0).
        /// </summary>
        public static readonly int[] APPLE_KEYBOARDS = {
                APPLE_KEYBOARD_TYPE_ANSI, //0
                APPLE_KEYBOARD_TYPE_ANSI, //1
                APPLE_KEYBOARD_TYPE_ANSI, //2
                APPLE_KEYBOARD_TYPE_ANSI, //3
                APPLE_KEYBOARD_TYPE_ANSI, //4
                APPLE_KEYBOARD_TYPE_ANSI, //5
                APPLE_KEYBOARD_TYPE_ANSI, //6
                APPLE_KEYBOARD_TYPE_ANSI, //7
                APPLE_KEYBOARD_TYPE_ANSI, //8
                APPLE_KEYBOARD_TYPE_ANSI, //9
                APPLE_KEYBOARD_TYPE_ANSI, //10
                APPLE_KEYBOARD_TYPE_ANSI, //11
                APPLE_KEYBOARD_TYPE_ANSI, //12
                APPLE_KEYBOARD_TYPE_ANSI, //13
                APPLE_KEYBOARD_TYPE_ANSI, //14
                APPLE_KEYBOARD_TYPE_ISO,  //15
                APPLE_KEYBOARD_TYPE_ANSI, //16
                APPLE_KEYBOARD_TYPE_ANSI, //17
                APPLE_KEYBOARD_TYPE_ANSI, //18
                APPLE_KEYBOARD_TYPE_ANSI, //19
                APPLE_KEYBOARD_TYPE_ANSI, //20
                APPLE_KEYBOARD_TYPE_ISO,  //21
                APPLE_KEYBOARD_TYPE_JIS,  //22
                APPLE_KEYBOARD_TYPE_ANSI, //23
                APPLE_KEYBOARD_TYPE_ISO,  //24
                APPLE_KEYBOARD_TYPE_JIS,  //25
                APPLE_KEYBOARD_TYPE_ANSI, //26
                APPLE_KEYBOARD_TYPE_ISO,  //27
                APPLE_KEYBOARD_TYPE_JIS,  //28
                APPLE_KEYBOARD_TYPE_ANSI, //29
                APPLE_KEYBOARD_TYPE_ISO,  //30
                APPLE_KEYBOARD_TYPE_JIS,  //31
                APPLE_KEYBOARD_TYPE_ANSI, //32
                APPLE_KEYBOARD_TYPE_JIS,  //33
                APPLE_KEYBOARD_TYPE_JIS,  //34
                APPLE_KEYBOARD_TYPE_ANSI, //35
                APPLE_KEYBOARD_TYPE_ISO,  //36
                APPLE_KEYBOARD_TYPE_JIS,  //37
                APPLE_KEYBOARD_TYPE_ANSI, //38
                APPLE_KEYBOARD_TYPE_ANSI, //39
                APPLE_KEYBOARD_TYPE_ANSI, //40
                APPLE_KEYBOARD_TYPE_ANSI, //41
                APPLE_KEYBOARD_TYPE_ISO,  //42
                APPLE_KEYBOARD_TYPE_JIS,  //43
                APPLE_KEYBOARD_TYPE_ANSI, //44
                APPLE_KEYBOARD_TYPE_ANSI, //45
                APPLE_KEYBOARD_TYPE_ANSI, //46
                APPLE_KEYBOARD_TYPE_ANSI, //47
                APPLE_KEYBOARD_TYPE_ANSI, //48
                APPLE_KEYBOARD_TYPE_ISO,  //49
                APPLE_KEYBOARD_TYPE_JIS,  //50
                APPLE_KEYBOARD_TYPE_ANSI, //51
                APPLE_KEYBOARD_TYPE_ANSI, //52
                APPLE_KEYBOARD_TYPE_ANSI, //53
                APPLE_KEYBOARD_TYPE_ANSI, //54
                APPLE_KEYBOARD_TYPE_ISO,  //55
                APPLE_KEYBOARD_TYPE_JIS,  //56
                APPLE_KEYBOARD_TYPE_ANSI, //57
                APPLE_KEYBOARD_TYPE_ANSI, //58
                APPLE_KEYBOARD_TYPE_ANSI, //59
                APPLE_KEYBOARD_TYPE_ANSI, //60
                APPLE_KEYBOARD_TYPE_ANSI, //61
                APPLE_KEYBOARD_TYPE_ANSI, //62
                APPLE_KEYBOARD_TYPE_ANSI, //63
                APPLE_KEYBOARD_TYPE_ISO,  //64
                APPLE_KEYBOARD_TYPE_JIS,  //65
                APPLE_KEYBOARD_TYPE_ANSI, //66
                APPLE_KEYBOARD_TYPE_ISO,  //67
                APPLE_KEYBOARD_TYPE_JIS,  //68
                APPLE_KEYBOARD_TYPE_ANSI, //69
                APPLE_KEYBOARD_TYPE_ISO,  //70
                APPLE_KEYBOARD_TYPE_JIS,  //71
                APPLE_KEYBOARD_TYPE_ANSI, //72
                APPLE_KEYBOARD_TYPE_ANSI, //73
                APPLE_KEYBOARD_TYPE_ISO,  //74
                APPLE_KEYBOARD_TYPE_ANSI, //75
                APPLE_KEYBOARD_TYPE_ANSI, //76
                APPLE_KEYBOARD_TYPE_ISO,  //77
                APPLE_KEYBOARD_TYPE_ANSI, //78
                APPLE_KEYBOARD_TYPE_ANSI, //79
                APPLE_KEYBOARD_TYPE_ISO,  //80
                APPLE_KEYBOARD_TYPE_ANSI, //81
                APPLE_KEYBOARD_TYPE_ANSI, //82
                APPLE_KEYBOARD_TYPE_ISO,  //83
                APPLE_KEYBOARD_TYPE_JIS,  //84
                APPLE_KEYBOARD_TYPE_ANSI, //85
                APPLE_KEYBOARD_TYPE_ANSI, //86
                APPLE_KEYBOARD_TYPE_ANSI, //87
                APPLE_KEYBOARD_TYPE_ANSI, //88
                APPLE_KEYBOARD_TYPE_ANSI, //89
                APPLE_KEYBOARD_TYPE_ISO,  //90
                APPLE_KEYBOARD_TYPE_ANSI, //91
                APPLE_KEYBOARD_TYPE_ANSI, //92
                APPLE_KEYBOARD_TYPE_ANSI, //93
                APPLE_KEYBOARD_TYPE_ANSI, //94
                APPLE_KEYBOARD_TYPE_ANSI, //95
                APPLE_KEYBOARD_TYPE_ANSI, //96
                APPLE_KEYBOARD_TYPE_ANSI, //97
                APPLE_KEYBOARD_TYPE_ANSI, //98
                APPLE_KEYBOARD_TYPE_ISO,  //99
                APPLE_KEYBOARD_TYPE_ANSI, //100
                APPLE_KEYBOARD_TYPE_ANSI, //101
                APPLE_KEYBOARD_TYPE_ANSI, //102
                APPLE_KEYBOARD_TYPE_ANSI, //103
                APPLE_KEYBOARD_TYPE_ANSI, //104
                APPLE_KEYBOARD_TYPE_ANSI, //105
                APPLE_KEYBOARD_TYPE_ANSI, //106
        };
    }
}
