/*
 * Abstract base for the on-canvas geometry of an iterator object: it keeps the owning object and
 * asks subclasses for position, bounds, hit tests, selection state and per-channel rendering.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Octopus.Loop
{
    public abstract class IteratorObjectLayout
    {
        protected IteratorObject owner;

        /// <summary>
        /// The owner is fixed at construction; IterSurrogateLayout casts it to IterSurrogate.
        /// </summary>
        public IteratorObjectLayout(IteratorObject owner)
        {
            this.owner = owner;
        }

        public abstract PointF Pivot
        {
            get;
            set;
        }
        public abstract RectangleF Bounds
        {
            get;
            set;
        }

        public IteratorObject Owner
        {
            get
            {
                return owner;
            }
        }

        public abstract void render(IterCanvasRenderArgs args);
        public abstract bool insideArea(RectangleF rect, bool touching);
        public abstract void ExpireLayout();
        public abstract bool boundContain(PointF pt);
        public abstract bool Selected
        {
            get;
            set;
        }

    }
}
