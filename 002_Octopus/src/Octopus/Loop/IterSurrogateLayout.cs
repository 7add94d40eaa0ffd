/*
 * Lays out and draws an IterSurrogate on the iterator canvas. Bounds and Pivot stay in sync:
 * setting either moves the rectangle's corner and pushes a grip point to the owner's
 * SurrogateParameter. The render pass reads that grip back to place the connection dot and the
 * start of each wire. Hit tests use the rectangle alone.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace Octopus.Loop
{
    public class IterSurrogateLayout : IteratorObjectLayout
    {
        PointF pivot;
        RectangleF bounds;
        bool selected;

        public IterSurrogateLayout(IterSurrogate parent)
            : base(parent)
        {
            bounds = new RectangleF();
            pivot = new PointF();
        }

        public override RectangleF Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                bounds = value;
                // Bounds must be stored before Pivot is set, because the Pivot setter reads the
                // new height to place the grip.
                Pivot = new PointF(bounds.X, bounds.Y);
            }
        }

        public override bool boundContain(PointF pt)
        {
            return bounds.Contains(pt);
        }

        public override PointF Pivot
        {
            get
            {
                return pivot;
            }
            set
            {
                // The grip sits on the left edge at half height: bounds (10, 20, 40, 30) give grip
                // (10, 35). The owner must be an IterSurrogate or the cast throws.
                pivot = value;
                bounds.X = pivot.X;
                bounds.Y = pivot.Y;
                ((IterSurrogate)owner).Parameter.setGrip(new PointF(bounds.X, bounds.Y + bounds.Height / 2f));
            }
        }

        /// <summary>
        /// The first four tests reject rectangles with no overlap, and shared edges count as
        /// overlap. With touching true any overlap passes; otherwise the bounds must lie wholly
        /// inside rect. For example, bounds (0,0,10,10) against rect (5,5,20,20) pass only when
        /// touching.
        /// </summary>
        public override bool insideArea(RectangleF rect, bool touching)
        {
            if (bounds.X > rect.Right)
            {
                return false;
            }
            if (bounds.Right < rect.X)
            {
                return false;
            }
            if (bounds.Bottom < rect.Y)
            {
                return false;
            }
            if (bounds.Y > rect.Bottom)
            {
                return false;
            }
            if (touching)
            {
                return true;
            }
            if (bounds.Right > rect.Right)
            {
                return false;
            }
            if (bounds.X < rect.X)
            {
                return false;
            }
            if (bounds.Bottom > rect.Bottom)
            {
                return false;
            }
            if (bounds.Y < rect.Y)
            {
                return false;
            }
            return true;
        }

        public override bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }

        public override void ExpireLayout()
        {
        }

        /// <summary>
        /// Draws in two passes chosen by args.channel: the wires pass draws one path from the grip
        /// to each target's grip, and the objects pass draws the grip dot, the rounded box, its
        /// inner and outer borders and the centered name.
        /// </summary>
        public override void render(IterCanvasRenderArgs args)
        {

            SurrogateParameter param = ((IterSurrogate)owner).Parameter;
            PointF pt = param.GetGrip();

            if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {

                for (int i = 0; i < param.Targets.Count; i++)
                {
                    System.Drawing.Drawing2D.GraphicsPath path = IteratorCanvas.draw_wire(pt, param.Targets[i].GetGrip(), false);
                    args.g.DrawPath(new Pen(Color.FromArgb(200, 0, 0, 0), 4f), path);
                }

            }
            else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
            {
                // The inner outline is inset by one pixel on each side, so width and height shrink
                // by two.
                RectangleF iconBounds = new RectangleF(bounds.X + 1, bounds.Y + 1, bounds.Width-2, bounds.Height-2);
                GraphicsPath path = IteratorCanvas.getRoundRectangleF(bounds, 6);
                GraphicsPath inner_path = IteratorCanvas.getRoundRectangleF(iconBounds, 3);

                // The 8-pixel dot is centered on the grip by offsetting 4 in each direction.
                args.g.FillEllipse(new SolidBrush(Color.White), pt.X - 4, pt.Y - 4, 8, 8);
                args.g.DrawEllipse(new Pen(Color.Black, 2), pt.X - 4, pt.Y - 4, 8, 8);

                LinearGradientBrush activated_color = new LinearGradientBrush(bounds, Color.FromArgb(200, 250, 250, 250), Color.FromArgb(100, 0, 0, 0), LinearGradientMode.Vertical);

                Color color = Color.White;
                // Selection picks one of two fill colors.
                if (selected)
                {
                    color = Color.FromArgb(255, 150, 255, 0);
                }
                else
                {
                    color = Color.FromArgb(255, 255, 150, 0);
                }

                args.g.FillPath(new SolidBrush(color), path);
                args.g.DrawPath(new Pen(activated_color, 2), inner_path);
                args.g.DrawPath(new Pen(new SolidBrush(Color.Black), 1), path);

                StringFormat f = new StringFormat();
                f.FormatFlags = StringFormatFlags.NoWrap;
                f.Alignment = StringAlignment.Center;
                f.LineAlignment = StringAlignment.Center;
                args.g.DrawString(param.Name, new Font("Arial", 10), new SolidBrush(Color.Black), bounds,f);

            }


        }

    }
}
