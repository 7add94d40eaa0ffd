/*
 * Abstract layout tied to one owner object. Subclasses supply its position through Pivot and
 * Bounds, point hit testing, the area selection test, selection state and rendering per canvas
 * channel.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace iterator
{
    public abstract class IteratorObjectLayout {
        protected IteratorObject owner = null;

        public IteratorObjectLayout(IteratorObject owner) {
            this.owner = owner;
        }

        public IteratorObject Owner {
            get { return owner; }
        }

        public abstract PointF Pivot { get; set; }
        public abstract RectangleF Bounds { get; set; }
        public abstract void render(IterCanvasRenderArgs args);
        public abstract bool insideArea(RectangleF rect, bool touching);
        public abstract void ExpireLayout();
        public abstract bool boundContain(PointF pt);
        public abstract bool Selected { get; set; }
    }
}
