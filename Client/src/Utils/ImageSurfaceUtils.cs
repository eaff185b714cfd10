/*
 * Copies a rectangle of a Cairo image surface into a GDK pixbuf by calling GDK 3's native
 * gdk_pixbuf_get_from_surface on the surface handle and wrapping the returned pointer.
 */
using System;
using System.Runtime.InteropServices;
using Cairo;
using Gdk;

namespace Client.Utils
{
	public static class ImageSurfaceUtils
	{	
		[DllImport("libgdk-3.so.0", EntryPoint = "gdk_pixbuf_get_from_surface")]
		static extern IntPtr gdk_pixbuf_get_from_surface(IntPtr surface, int x, int y, int width, int height);

		public static Pixbuf ToPixbuf(this ImageSurface surface, int x, int y, int width, int height)
		{
			return new Pixbuf(gdk_pixbuf_get_from_surface(surface.Handle, x, y, width, height));
		}
	}
}
