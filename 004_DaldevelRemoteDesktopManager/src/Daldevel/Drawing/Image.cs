using System;
using Core.Graphics;
using Gdk;

namespace Daldevel.Drawing
{
    /// <summary>
    /// A bitmap held as a GDK pixbuf.
    /// </summary>
    public class Image : Pixbuf, IImage
    {
        /// <summary>
        /// A blank (fully transparent) image of the given size.
        /// </summary>
        public Image(int width, int height) : base(Colorspace.Rgb, true, 8, width, height)
        {
            this.Fill(0);
        }

        public Image(IntPtr raw) : base(raw)
        {
        }

        public Pixbuf ToPixbuf()
        {
            return this;
        }
    }
}
