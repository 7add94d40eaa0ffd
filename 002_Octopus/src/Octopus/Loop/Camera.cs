/*
 * Holds a 2D pan offset and zoom that map screen pixels to canvas coordinates, and keeps a
 * canvas-space visible region in step with them. translate, setTranslation and setZoom each raise
 * Changed and then recompute that region. pushTransform and popTransform apply and undo the same
 * mapping on a Graphics.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Octopus.Loop
{
    public class Camera
    {
        public delegate void CameraChangedEventHandler(object sender, System.EventArgs e);
        public event CameraChangedEventHandler Changed;

        public PointF position;
        public float zoom;
        /// <summary>
        /// Cached 1/zoom, used by every screen-to-canvas conversion here and in the interactions.
        /// </summary>
        public float inv_zoom;

        private RectangleF visible_region;
        private RectangleF viewport_bounds;

        public Camera()
        {
            this.position = new PointF(0, 0);
            this.visible_region = new RectangleF();
            this.viewport_bounds = new RectangleF();
            setZoom(1);
        }

        /// <summary>
        /// maps an display position to the position on the canvas
        /// </summary>
        public PointF getPointOnCanvas(PointF pt)
        {
            // Subtracts the pan offset, then divides by zoom: with position (100,50) and zoom 2,
            // screen point (300,150) maps to canvas (100,50).
            return new PointF((pt.X - this.position.X) * inv_zoom, (pt.Y - this.position.Y) * inv_zoom);
        }


        /// <summary>
        /// Changed handlers run before update(), so VisibleRegion read inside a handler still holds
        /// the previous view.
        /// </summary>
        protected virtual void onChanged(System.EventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
            update();
        }

        public RectangleF VisibleRegion { get { return this.visible_region; } }
        public RectangleF ViewportBounds
        {
            get { return viewport_bounds; }
            set { this.viewport_bounds = value; update(); }
        }

        private void update()
        {
            // The viewport's top-left corner lies at -position*inv_zoom on the canvas, and the
            // size shrinks as zoom grows: an 800-pixel-wide viewport at zoom 2 covers 400 canvas
            // units.
            this.visible_region = new RectangleF(
                -position.X * inv_zoom,
                -position.Y * inv_zoom,
                viewport_bounds.Width * inv_zoom,
                viewport_bounds.Height * inv_zoom);

        }

        public bool isVisible(RectangleF rect)
        {
            return visible_region.IntersectsWith(rect);
        }

        public void translate(float x, float y)
        {
            this.position.X += x;
            this.position.Y += y;
            onChanged(System.EventArgs.Empty);
        }

        public void setTranslation(float x, float y)
        {
            this.position.X = x;
            this.position.Y = y;
            onChanged(System.EventArgs.Empty);
        }

        public void setZoom(float zoom)
        {
            this.zoom = zoom;
            // Zoom must be nonzero; 0 would make inv_zoom infinite.
            this.inv_zoom = 1 / zoom;
            onChanged(System.EventArgs.Empty);
        }

        public void pushTransform(Graphics g)
        {
            g.TranslateTransform(this.position.X, this.position.Y);
            g.ScaleTransform(this.zoom, this.zoom);
        }

        public void popTransform(Graphics g)
        {
            g.ScaleTransform(this.inv_zoom, this.inv_zoom);
            g.TranslateTransform(-this.position.X, -this.position.Y);
        }

    }
}
