/*
 * Session threads report work through Initialize and RegionUpdated, and both feed QueueRedraw.
 * QueueRedraw merges rectangles under dirtyLock and keeps at most one idle callback pending at a
 * time. Draw and GetThumbnail run on the UI side while holding the buffer's lock. They read the
 * frame through GetSurface, which wraps the buffer's memory in a Cairo surface and builds a new
 * one when the buffer's handle changes. ScaleInput undoes the scaling that Draw applies, turning
 * widget pointer positions into frame pixels.
 */
using System;
using Client.Enums;
using Client.Utils;
using Daldevel.NativeSessions;
using Daldevel.NativeSessions.Linux;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Renderers
{
    /// <summary>
    /// Draws a session's frame buffer with Cairo: at its own size from the top left corner
    /// (Fullscreen) or stretched over the widget (Scaled). Redraws asked from the session's
    /// threads are gathered into one redraw of the widget on the UI thread.
    /// </summary>
    public class CairoRenderer : IRenderer
    {
        /// <summary>
        /// Guards dirty and redrawQueued. In Initialize it also covers the swap of buffer, size and
        /// surface.
        /// </summary>
        private readonly object dirtyLock = new object();

        private readonly DisplayStyle displayStyle;

        private readonly Widget widget;

        /// <summary>
        /// The union of the regions reported since the last idle redraw. It only means something
        /// while redrawQueued is true; otherwise the next region replaces it.
        /// </summary>
        private Gdk.Rectangle dirty;

        /// <summary>
        /// True from the moment the idle callback is posted until that callback has read dirty.
        /// While it is true, new regions are only merged into dirty.
        /// </summary>
        private bool redrawQueued;

        private Cairo.ImageSurface surface;

        /// <summary>
        /// The buffer handle the current surface was built over, or zero when there is no surface.
        /// When the buffer reports a different handle, GetSurface builds a new surface.
        /// </summary>
        private IntPtr surfaceHandle;

        public CairoRenderer(Widget widget, DisplayStyle displayStyle)
        {
            this.widget = widget;
            this.displayStyle = displayStyle;
        }

        public IMemoryBuffer MemoryBuffer { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Paints nothing when there is no buffer or no surface. In Scaled mode each axis gets its
        /// own factor: a 1920x1080 frame drawn into a 960x540 area is scaled by 0.5 on both axes.
        /// Fullscreen paints at 1:1 from the origin, as does Scaled when the area has no positive
        /// size.
        /// </summary>
        public void Draw(Cairo.Context context, int areaWidth, int areaHeight)
        {
            var buffer = this.MemoryBuffer;
            if (buffer == null)
            {
                return;
            }

            // The lock is held from getting the surface until the fill ends, because GetSurface
            // requires it.
            lock (buffer.Lock)
            {
                var source = this.GetSurface();
                if (source == null)
                {
                    return;
                }

                // Save and Restore keep the scale from carrying into later drawing on the same
                // context.
                context.Save();
                if (this.displayStyle == DisplayStyle.Scaled && areaWidth > 0 && areaHeight > 0)
                {
                    context.Scale((double)areaWidth / this.Width, (double)areaHeight / this.Height);
                }

                context.SetSourceSurface(source, 0, 0);
                // The rectangle is given in frame pixels, so under the scale it covers the whole
                // area.
                context.Rectangle(0, 0, this.Width, this.Height);
                context.Fill();
                context.Restore();
            }
        }

        public Gdk.Pixbuf GetThumbnail(int width, int height)
        {
            var buffer = this.MemoryBuffer;
            if (buffer == null || width <= 0 || height <= 0)
            {
                return null;
            }

            // Fits the frame inside the requested box and keeps its aspect ratio. For a 1920x1080
            // frame into 200x200, scale = min(0.104, 0.185) = 0.104, which gives a 200x112
            // thumbnail. Max(…, 1) keeps a zero frame size from dividing by zero.
            var scale = Math.Min((double)width / Math.Max(this.Width, 1), (double)height / Math.Max(this.Height, 1));
            var thumbWidth = Math.Max((int)(this.Width * scale), 1);
            var thumbHeight = Math.Max((int)(this.Height * scale), 1);
            using (var thumbnail = new Cairo.ImageSurface(Cairo.Format.Rgb24, thumbWidth, thumbHeight))
            {
                lock (buffer.Lock)
                {
                    var source = this.GetSurface();
                    if (source == null)
                    {
                        return null;
                    }

                    using (var context = new Cairo.Context(thumbnail))
                    {
                        context.Scale(scale, scale);
                        context.SetSourceSurface(source, 0, 0);
                        context.Paint();
                    }
                }

                // Flush completes Cairo's drawing on the surface before its pixels are read into
                // the Pixbuf.
                thumbnail.Flush();
                return thumbnail.ToPixbuf(0, 0, thumbWidth, thumbHeight);
            }
        }

        /// <summary>
        /// Dropping the surface makes the next GetSurface build one over the new memory and size. A
        /// full-frame redraw is then queued outside the lock.
        /// </summary>
        public void Initialize(IMemoryBuffer memoryBuffer, int width, int height)
        {
            lock (this.dirtyLock)
            {
                this.MemoryBuffer = memoryBuffer;
                this.Width = width;
                this.Height = height;
                this.DropSurface();
            }

            this.QueueRedraw(new Gdk.Rectangle(0, 0, width, height));
        }

        public void RegionUpdated(Gdk.Rectangle region)
        {
            this.QueueRedraw(region);
        }

        /// <summary>
        /// In Scaled mode a widget point is mapped to a frame pixel: with the widget 960 wide and
        /// the frame 1920, x = 480 becomes 960. The long product keeps large values from
        /// overflowing int. The result is then clamped to 0..Width-1, so x = -5 becomes 0. With no
        /// frame size, only negatives are clamped.
        /// </summary>
        public (int x, int y) ScaleInput(int x, int y)
        {
            if (this.Width <= 0 || this.Height <= 0)
            {
                return (Math.Max(x, 0), Math.Max(y, 0));
            }

            if (this.displayStyle == DisplayStyle.Scaled && this.widget.AllocatedWidth > 0 && this.widget.AllocatedHeight > 0)
            {
                x = (int)((long)x * this.Width / this.widget.AllocatedWidth);
                y = (int)((long)y * this.Height / this.widget.AllocatedHeight);
            }

            return (Math.Max(0, Math.Min(x, this.Width - 1)), Math.Max(0, Math.Min(y, this.Height - 1)));
        }

        private void DropSurface()
        {
            this.surface?.Dispose();
            this.surface = null;
            this.surfaceHandle = IntPtr.Zero;
        }

        /// <summary>
        /// The surface over the current buffer, made again when the buffer's memory changed;
        /// null while the buffer is released or too small. Called with the buffer's lock held.
        /// </summary>
        private Cairo.ImageSurface GetSurface()
        {
            var buffer = this.MemoryBuffer;
            if (buffer == null || buffer.Handle == IntPtr.Zero)
            {
                // A buffer with no memory handle also loses its surface, so no surface is kept for
                // it.
                this.DropSurface();
                return null;
            }

            if (this.surface == null || this.surfaceHandle != buffer.Handle)
            {
                this.DropSurface();
                this.surface = FrameBufferSurface.Create(buffer, this.Width, this.Height);
                // The handle is recorded only when Create returns a surface, so a failed attempt
                // is tried again on the next call.
                this.surfaceHandle = this.surface == null ? IntPtr.Zero : buffer.Handle;
            }

            // The session wrote into the memory behind Cairo's back.
            this.surface?.MarkDirty();
            return this.surface;
        }

        /// <summary>
        /// Coalesces redraw requests. For example, (0,0,10,10) followed by (20,20,10,10) before the
        /// idle callback runs gives a single redraw of their union, (0,0,30,30). The callback
        /// returns false, so GLib runs it once.
        /// </summary>
        private void QueueRedraw(Gdk.Rectangle region)
        {
            lock (this.dirtyLock)
            {
                this.dirty = this.redrawQueued ? this.dirty.Union(region) : region;
                if (this.redrawQueued)
                {
                    return;
                }

                this.redrawQueued = true;
            }

            GLib.Idle.Add(() =>
            {
                Gdk.Rectangle area;
                lock (this.dirtyLock)
                {
                    // Reading dirty and clearing the flag under the same lock means a region
                    // arriving after this point posts a new callback instead of being lost.
                    area = this.dirty;
                    this.redrawQueued = false;
                }

                // In Scaled mode frame coordinates don't match widget coordinates, so the whole
                // widget is redrawn. An empty area also redraws the whole widget. In Fullscreen
                // the frame lies 1:1 from the top left, so the area is used as it is.
                if (this.displayStyle == DisplayStyle.Scaled || area.Width <= 0 || area.Height <= 0)
                {
                    this.widget.QueueDraw();
                }
                else
                {
                    this.widget.QueueDrawArea(area.X, area.Y, area.Width, area.Height);
                }

                return false;
            });
        }
    }
}
