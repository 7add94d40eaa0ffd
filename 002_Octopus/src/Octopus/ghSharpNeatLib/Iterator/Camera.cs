/*
 * Holds a 2D view transform, a pixel offset and a uniform zoom, that maps between control and
 * canvas coordinates and caches the canvas rectangle the viewport shows. translate, setTranslation
 * and setZoom each raise Changed and then recompute that region; setting ViewportBounds recomputes
 * it too. pushTransform and popTransform apply the same transform to a Graphics and undo it.
 */
using System;
using System.Drawing;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class Camera
    {
        public PointF position;

        public float zoom;
        /// <summary>
        /// Cached 1/zoom. setZoom keeps it in step with zoom, so assigning zoom directly leaves the
        /// two out of sync.
        /// </summary>
        public float inv_zoom;

        public event CameraChangedEventHandler Changed;

        private RectangleF visible_region;

        private RectangleF viewport_bounds;

        public Camera()
        {
            position = new PointF(0.0f, 0.0f);

            visible_region = new RectangleF();
            viewport_bounds = new RectangleF();
            setZoom(1.0f);
        }

        /// <summary>
        /// Removes the offset, then divides by the zoom. With position (100, 50) and zoom 2,
        /// control point (300, 150) maps to canvas (100, 50).
        /// </summary>
        public PointF getPointOnCanvas(PointF pt)
        {
            return new PointF((pt.X - position.X) * inv_zoom, (pt.Y - position.Y) * inv_zoom);
        }

        /// <summary>
        /// Handlers run before update, so a handler that reads VisibleRegion still sees the region
        /// from before this change.
        /// </summary>
        protected virtual void onChanged(EventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }

            update();
        }

        public RectangleF VisibleRegion
        {
            get { return visible_region; }
        }

        public RectangleF ViewportBounds
        {
            set
            {
                viewport_bounds = value;

                update();
            }
            get { return viewport_bounds; }
        }

        private void update()
        {
            // The origin is the canvas point under control pixel (0, 0), and the size is the
            // viewport size divided by the zoom.
            visible_region = new RectangleF(-position.X * inv_zoom, -position.Y * inv_zoom, viewport_bounds.Width * inv_zoom, viewport_bounds.Height * inv_zoom);
        }

        public bool isVisible(RectangleF rect)
        {
            return visible_region.IntersectsWith(rect);
        }

        public void translate(float x, float y)
        {
            position.X += x;
            position.Y += y;

            onChanged(EventArgs.Empty);
        }

        public void setTranslation(float x, float y)
        {
            position.X = x;
            position.Y = y;

            onChanged(EventArgs.Empty);
        }

        public void setZoom(float zoom)
        {
            this.zoom = zoom;
            this.inv_zoom = 1.0f / zoom;

            onChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Translate then scale, both prepended, so a canvas point p is drawn at p * zoom +
        /// position on the control, which is the inverse of getPointOnCanvas.
        /// </summary>
        public void pushTransform(Graphics g)
        {
            g.TranslateTransform(position.X, position.Y);
            g.ScaleTransform(zoom, zoom);
        }

        /// <summary>
        /// Undoes pushTransform in reverse order: the inverse scale first, then the negated offset.
        /// </summary>
        public void popTransform(Graphics g)
        {
            g.ScaleTransform(inv_zoom, inv_zoom);
            g.TranslateTransform(-position.X, -position.Y);
        }
    }
}
