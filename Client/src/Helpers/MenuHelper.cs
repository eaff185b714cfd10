using System;
using Gtk;

namespace Client.Helpers
{
    /// <summary>
    /// Shows context menus.
    /// </summary>
    public static class MenuHelper
    {
        /// <summary>
        /// Shows the menu under the mouse pointer, over the widget. Unlike Menu.PopupAtPointer,
        /// it needs no event, so it also works from a callback run after the click was handled.
        /// </summary>
        public static void PopupAtPointer(Menu menu, Widget widget)
        {
            var window = widget?.Window;
            var pointer = widget?.Display?.DefaultSeat?.Pointer;
            if (window == null || pointer == null)
            {
                menu.PopupAtPointer(null);
                return;
            }

            window.GetDevicePosition(pointer, out var x, out var y, out _);
            // With no event, the menu does not know when the click that asked for it was made and
            // takes its release for a click outside it: a release within half a second is ignored.
            var shown = DateTime.UtcNow;
            [GLib.ConnectBefore]
            void OnButtonRelease(object sender, ButtonReleaseEventArgs args) => args.RetVal = DateTime.UtcNow - shown < TimeSpan.FromMilliseconds(500);
            menu.ButtonReleaseEvent += OnButtonRelease;
            menu.PopupAtRect(window, new Gdk.Rectangle(x, y, 1, 1), Gdk.Gravity.NorthWest, Gdk.Gravity.NorthWest, null);
        }
    }
}
