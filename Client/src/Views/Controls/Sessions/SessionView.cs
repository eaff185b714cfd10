using Client.Enums;
using Daldevel.RemoteDesktopManager.Renderers;
using Gtk;

namespace Client.Views.Controls.Sessions
{
    /// <summary>
    /// The area that shows a remote session's desktop through its renderer.
    /// </summary>
    public class SessionView : DrawingArea
    {
        public SessionView(RendererType rendererType, DisplayStyle displayStyle)
        {
            this.DisplayStyle = displayStyle;
            switch (rendererType)
            {
                default:
                    this.Renderer = new CairoRenderer(this, displayStyle);
                    break;
            }

            this.Hexpand = true;
            this.Vexpand = true;
        }

        public DisplayStyle DisplayStyle { get; }

        public IRenderer Renderer { get; }

        /// <summary>
        /// The remote desktop position under a position of the view.
        /// </summary>
        public (int x, int y) ScaleInput(int x, int y)
        {
            return this.Renderer.ScaleInput(x, y);
        }

        /// <summary>
        /// The size of the remote desktop: a view at the desktop's own size asks for it (its tab
        /// then scrolls), a scaled view takes whatever space it gets.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (this.DisplayStyle == DisplayStyle.Scaled)
            {
                this.SetSizeRequest(-1, -1);
            }
            else
            {
                this.SetSizeRequest(width, height);
            }
        }

        protected override bool OnDrawn(Cairo.Context cr)
        {
            this.Renderer.Draw(cr, this.AllocatedWidth, this.AllocatedHeight);
            return true;
        }
    }
}
