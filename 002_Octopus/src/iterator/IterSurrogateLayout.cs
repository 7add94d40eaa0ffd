/*
 * Places a surrogate parameter on the iterator canvas and draws it. IterSurrogate pairs a
 * SurrogateParameter with an IterSurrogateLayout. Moving the layout through Bounds or Pivot keeps
 * the bounds corner equal to the pivot and moves the parameter's grip to the middle of the left
 * edge. render draws either the wires from that grip to each target's grip or the box itself,
 * depending on the render channel.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using iterator.graph;

namespace iterator
{
    public class IterSurrogate : IteratorObject
    {
        protected SurrogateParameter parameter;
        protected IterSurrogateLayout layout;

        public IterSurrogate(SurrogateParameter param) {
            parameter = param;
            createLayout();
        }

        public SurrogateParameter Parameter { get { return parameter; } }

        public void createLayout() {
            layout = new IterSurrogateLayout(this);
        }

        public IteratorObjectLayout Layout {
            get { return layout; }
            // Assigning a layout of any other type throws InvalidCastException.
            set { layout = (IterSurrogateLayout) value; }
        }
    }

    public class IterSurrogateLayout : IteratorObjectLayout
    {
        private PointF pivot;
        private RectangleF bounds;
        private bool selected;

        public IterSurrogateLayout(IterSurrogate parent) : base(parent) {
            bounds = new RectangleF();
            pivot = new PointF();
        }

        public override RectangleF Bounds {
            get { return bounds; }
            set {
                bounds = value;
                // Going through Pivot keeps the parameter grip in step with the new bounds.
                Pivot = new PointF(bounds.X, bounds.Y);
            }
        }

        public override bool boundContain(PointF pt) {
            return bounds.Contains(pt);
        }

        public override PointF Pivot {
            get { return pivot; }
            set {
                // Only the position moves; width and height are kept. With bounds 100 wide and 30
                // high and a new pivot of (10, 20), the grip becomes (10, 35).
                pivot = value;
                bounds.X = pivot.X;
                bounds.Y = pivot.Y;

                ((IterSurrogate)owner).Parameter.setGrip(new PointF(bounds.X, bounds.Y + bounds.Height/2));
            }
        }

        public override bool insideArea(RectangleF rect, bool touching) {
            // Any of these four tests means there is no overlap at all; edges that only touch
            // still count as overlap.
            if (bounds.X > rect.Right) return false;
            if (bounds.Right < rect.X) return false;
            if (bounds.Bottom < rect.Y) return false;
            if (bounds.Y > rect.Bottom) return false;

            if (touching) return true;

            // Without touching, the bounds must lie fully inside rect. For example, bounds
            // (0,0,10,10) against rect (5,5,20,20) overlap and pass when touching, but fail here
            // because X is left of rect.X.
            if (bounds.Right > rect.Right) return false;
            if (bounds.X < rect.X) return false;
            if (bounds.Bottom > rect.Bottom) return false;
            if (bounds.Y < rect.Y) return false;
            return true;
        }

        public override bool Selected {
            get { return selected; }
            set { selected = value; }
        }

        public override void ExpireLayout() {}

        public override void render(IterCanvasRenderArgs args) {
            SurrogateParameter param = ((IterSurrogate)owner).Parameter;
            PointF parent_io_grip = param.GetGrip();

            if (args.channel == IteratorCanvas.Render_Channel.WIRES){
                // One wire per target, each ending at that target's own grip.
                for (int i = 0; i < param.Targets.Count; i++) {
                    GraphicsPath wire = IteratorCanvas.draw_wire(parent_io_grip, param.Targets[i].GetGrip(), false);
                    args.g.DrawPath(new Pen(Color.FromArgb(200, 0, 0, 0), 4), wire);
                }
                return;

            } else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS){
                RectangleF inner_bounds = new RectangleF(
                    bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
                GraphicsPath outer_path = IteratorCanvas.getRoundRectangleF(bounds, 6);
                GraphicsPath inner_path = IteratorCanvas.getRoundRectangleF(inner_bounds, 3);

                // The grip is drawn as an 8-pixel circle centred on the grip point.
                args.g.FillEllipse(new SolidBrush(Color.White), parent_io_grip.X - 4, parent_io_grip.Y - 4, 8, 8);
                args.g.DrawEllipse(new Pen(Color.Black, 2), parent_io_grip.X - 4, parent_io_grip.Y - 4, 8, 8);

               
                LinearGradientBrush gradient = new LinearGradientBrush(bounds, Color.FromArgb(200, 250, 250, 250), Color.FromArgb(100, 0, 0, 0), LinearGradientMode.Vertical);
                Color rimcol = Color.White;
                // Selection only changes the rim fill colour.
                if (selected) {
                    rimcol  = Color.FromArgb(255,150,255,0);
                } else {
                    rimcol = Color.FromArgb(255, 255, 150, 0);
                } 
                args.g.FillPath(new SolidBrush(rimcol), outer_path);
                args.g.DrawPath(new Pen(gradient,2), inner_path);
                args.g.DrawPath(new Pen(new SolidBrush(Color.Black),1), outer_path);

                StringFormat strFormat = new StringFormat();
                strFormat.FormatFlags = StringFormatFlags.NoWrap;
                strFormat.Alignment = StringAlignment.Center;
                strFormat.LineAlignment = StringAlignment.Center;
                
                // The name is centred in the full bounds and not wrapped, so a long name can run
                // past the box.
                args.g.DrawString(
                    param.Name, 
                    new Font("Arial",10), 
                    new SolidBrush(Color.Black), 
                    bounds,
                    strFormat);
            }
        }
    }
}
