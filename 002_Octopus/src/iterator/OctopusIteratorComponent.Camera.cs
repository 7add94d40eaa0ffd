using System;
using System.Drawing;

namespace iterator
{
    /// <summary>
    /// Camera - For describing the viewing properties of the Iterator
    /// </summary>
    public class Camera
    {
        //-- Variables
        public PointF position;
        /// <summary>
        /// inv_zoom must always equal 1/zoom; set zoom only through setZoom so the two stay in
        /// step.
        /// </summary>
        public float zoom;
        public float inv_zoom;

        private RectangleF visible_region;
        private RectangleF viewport_bounds;

        public event CameraChangedEventHandler Changed;

        /// <summary>
        /// Constructor for the Camera object. Starts at the origin with a zoom of 1.
        /// </summary>
        public Camera()
        {
            position = new PointF(0, 0);

            visible_region = new RectangleF();
            viewport_bounds = new RectangleF();

            setZoom( 1.0f );
        }

        /// <summary>
        /// Obtains the point relative to the canvas. (In other works, their index)
        /// </summary>
        public PointF getPointOnCanvas(PointF pt)
        {
            // Converts a screen point to canvas coordinates by removing the translation, then the
            // scale, e.g. pt (110,60), position (10,10), zoom 2 gives (50,25).
            return new PointF((pt.X - position.X) * inv_zoom, (pt.Y - position.Y) * inv_zoom);
        }

        /// <summary>
        /// Handlers run before update(), so during Changed, VisibleRegion still shows the previous
        /// view.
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
            get
            {
                return visible_region;
            }
        }

        public RectangleF ViewportBounds
        {
            get
            {
                return viewport_bounds;
            }
            set
            {
                viewport_bounds = value;
                update();
            }
        }

        private void update()
        {
            // The visible rectangle in canvas units; with zoom 2 a viewport 800 wide covers 400
            // units.
            visible_region = new RectangleF(-position.X * inv_zoom, -position.Y * inv_zoom, viewport_bounds.Width * inv_zoom, viewport_bounds.Height * inv_zoom);
        }

        /// <summary>
        /// Boolean method for checking whether something is visible to the camera.
        /// </summary>
        public Boolean isVisible(RectangleF rect)
        {
            return visible_region.IntersectsWith(rect);
        }

        /// <summary>
        /// These simple methods adjust the translation or zoom transforms
        /// of the camera.
        /// </summary>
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
            // A zoom of 0 gives an infinite inv_zoom, and every later conversion is then
            // meaningless.
            this.inv_zoom = 1.0f / zoom;

            onChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Pushes a new transform on a Graphics device, typically called
        /// when rendering occurs so that the Camera is taken into account.
        /// </summary>
        public void pushTransform(Graphics g)
        {
            g.TranslateTransform(position.X, position.Y);
            g.ScaleTransform(zoom, zoom);
        }

        /// <summary>
        /// Pops a transform off a Graphics device when the Camera transform
        /// has concluded.
        /// </summary>
        public void popTransform(Graphics g)
        {
            g.ScaleTransform(inv_zoom, inv_zoom);
            g.TranslateTransform(-position.X, -position.Y);
        }
    }
}
