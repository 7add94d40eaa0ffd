/*
 * Draws and hit-tests a single wire between a source and a target parameter grip on the canvas.
 * Bounds come from the two grip points, padded by 4 units. contains checks those bounds first,
 * then tests the point against the wire path. render returns early when the camera cannot see the
 * bounds. On the wires channel it strokes the wire, coloured by each end node's evaluation state
 * and outlined in gold when highlighted; on the objects channel it labels the midpoint when the
 * two parameters' data types differ.
 */
using iterator.graph;
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace iterator.graph
{
    public class EdgeLayout 
    {
        IterEdge parent;
        bool selected;
        bool highlight;

        public EdgeLayout(IterEdge parent)
        {
            this.parent = parent;
        }

        public IterEdge Owner
        {
            get { return parent; }
            set { parent = value; }
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        public bool Highlight
        {
            get { return highlight; }
            set { highlight = value; }
        }

        /// <summary>
        /// Sorts the grip coordinates so min is never above max, then pads each side by 4. For
        /// example, grips (10,50) and (30,20) give x 6..34 and y 16..54, so the rectangle is
        /// (6,16,28,38).
        /// </summary>
        public RectangleF getBounds()
        {
            PointF src_grip = parent.SourceParam.GetGrip();
            PointF tar_grip = parent.TargetParam.GetGrip();

            float minx = src_grip.X;
            float miny = src_grip.Y;
            float maxx = tar_grip.X;
            float maxy = tar_grip.Y;

            if (src_grip.X > tar_grip.X)
            {
                float tmpx = src_grip.X;
                minx = tar_grip.X;
                maxx = tmpx;
            }
            if (src_grip.Y > tar_grip.Y)
            {
                float tmpy = src_grip.Y;
                miny = tar_grip.Y;
                maxy = tmpy;
            }

            minx -= 4;
            maxx += 4;
            miny -= 4;
            maxy += 4;

            return new RectangleF(minx, miny, maxx - minx, maxy - miny);
        }

        public bool contains(PointF pt)
        {
            PointF src_grip = parent.SourceParam.GetGrip();
            PointF tar_grip = parent.TargetParam.GetGrip();

            GraphicsPath edgepath = IteratorCanvas.draw_wire(src_grip, tar_grip, true);
            // The cheap rectangle test runs before the outline test on the path. The 20-wide pen
            // makes points near the line count as hits, not just points under the drawn stroke.
            if (getBounds().Contains(pt)) return edgepath.IsOutlineVisible(pt, new Pen(new SolidBrush(Color.Black), 20));
            return false;
        }

        /// <summary>
        /// Bounds and paths are rebuilt from the grips on every call, so this class holds no cached
        /// layout to discard.
        /// </summary>
        public void ExpireLayout()
        {
        }

        public void render(IterCanvasRenderArgs args)
        {
            Graphics g = args.g;
            if (!args.canvas.ActiveCamera.isVisible(getBounds()))
                return;

            if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {
                PointF src_grip = parent.SourceParam.GetGrip();
                PointF tar_grip = parent.TargetParam.GetGrip();
                float pen_width = 4;
                // Selection doubles the stroke from 4 to 8.
                if (selected) pen_width = 8;
                Pen wire_pen = IteratorCanvas.getWirePen(src_grip, tar_grip, ((NodeLayout)(parent.SourceParam.Owner.Layout)).getEvalStateColor(200), ((NodeLayout)(parent.TargetParam.Owner.Layout)).getEvalStateColor(200), pen_width);
                GraphicsPath edgepath = IteratorCanvas.draw_wire(src_grip, tar_grip, true);
                g.DrawPath(wire_pen, edgepath);

                if (highlight)
                {
                    // CompoundArray splits the gold pen into two edge bands, each glow_size wide,
                    // with an empty middle so the wire stays visible. For example, inv_zoom 1 and
                    // a 4-wide wire give glow_size 2, hl_width 8 and glow 0.25, so the bands span
                    // 0–0.25 and 0.75–1.
                    float glow_size = args.canvas.ActiveCamera.inv_zoom * 2;
                    float hl_width = pen_width + glow_size * 2;
                    float glow = glow_size / hl_width;
                    Pen hlpen = new Pen(new SolidBrush(Color.Gold), hl_width); hlpen.CompoundArray = new float[] { 0f, glow, 1f - glow, 1f };
                    g.DrawPath(hlpen, edgepath);
                }
            }

            if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
            {
                PointF src_grip = parent.SourceParam.GetGrip();
                PointF tar_grip = parent.TargetParam.GetGrip();
                // The label appears only when the source and target data types are not equal.
                if (!parent.SourceParam.DataType.Equals(parent.TargetParam.DataType))
                {
                    string castname = "Cast needed";
                    float x = (src_grip.X + tar_grip.X) / 2;
                    float y = (src_grip.Y + tar_grip.Y) / 2;

                    Font basefont = new Font("Arial", 10);
                    StringFormat frmt = new StringFormat();
                    frmt.Alignment = StringAlignment.Center;
                    frmt.LineAlignment = StringAlignment.Center;

                    SizeF textsize = g.MeasureString(castname, basefont);
                    // The box is centred on the wire's midpoint and is 2 units larger than the
                    // measured text on each side.
                    RectangleF rct = new RectangleF(x - textsize.Width / 2 - 2, y - textsize.Height / 2 - 2, textsize.Width + 4, textsize.Height + 4);
                    g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200, 200)), rct);

                    Pen outpen = new Pen(new SolidBrush(Color.Black), 1);
                    g.DrawRectangle(outpen, rct.X, rct.Y, rct.Width, rct.Height);
                    g.DrawString(castname, new Font("Arial", 10), new SolidBrush(Color.Black), new PointF(x, y), frmt);
                }
            }
        }
    }
}
