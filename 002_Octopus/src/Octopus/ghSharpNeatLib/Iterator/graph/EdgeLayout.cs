/*
 * Draws and hit-tests the wire for one iterator graph edge, running between the grip points of its
 * source and target parameters. The bounds are the box spanned by the two grips, padded by 4 on
 * each side. Hit-testing and camera culling both use that box before any path work is done.
 * Rendering happens in two channel passes: WIRES draws the coloured wire with an optional gold
 * outline, and OBJECTS draws a "Cast needed" label when the two data types differ.
 */
using System;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class EdgeLayout
    {
        //Field_s_
        private IterEdge parent;
        private bool selected; public bool Selected { get { return selected; } set { selected = value; } }
        private bool highlight; public bool Highlight { get { return highlight; } set { highlight = value; } }

        //Constructo_r_
        public EdgeLayout(IterEdge parent)
        {
            this.parent = parent;
        }

        //Propertie_s_
        public IterEdge Owner { get { return parent; } set { parent = value; } }

        //Method_s_
        public RectangleF getBounds()
        {
            PointF P0 = parent.SourceParam.GetGrip();
            PointF P1 = parent.TargetParam.GetGrip();
            float x0 = P0.X;
            float y0 = P0.Y;
            float x1 = P1.X;
            float y1 = P1.Y;
            // The grips can be in any order, so each axis is swapped into min/max. For example,
            // grips (100,50) and (20,80) give x 16..104 and y 46..84, a rectangle of 88 by 38.
            if (x0 > x1) {
                float q = x0;
                x0 = x1;
                x1 = q;
            }
            if (y0 > y1) {
                float q = y0;
                y0 = y1;
                y1 = q;
            }
            x0 -= 4;
            x1 += 4;
            y0 -= 4;
            y1 += 4;
            return new RectangleF(x0, y0, x1 - x0, y1 - y0);
        }

        public bool contains(PointF pt)
        {
            // This is a cheap rectangle test that rejects far points before a path is built.
            if (getBounds().Contains(pt) == false)
                return false;
            
            PointF P0 = parent.SourceParam.GetGrip();
            PointF P1 = parent.TargetParam.GetGrip();
            GraphicsPath path = IteratorCanvas.draw_wire(P0, P1, true);
            // The pen is 20 wide, so a point within about 10 units of the wire's centreline counts
            // as a hit.
            return path.IsOutlineVisible(pt, new Pen(new SolidBrush(Color.Black), 20));
        }

        public void ExpireLayout() { }

        public void render(IterCanvasRenderArgs args)
        {
            Graphics gp = args.g;
            // Culling uses the padded bounds and runs before either channel draws, so an
            // off-screen edge skips both passes.
            if (args.canvas.ActiveCamera.isVisible(getBounds()) == false)
                return;
            if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {
                PointF P0 = parent.SourceParam.GetGrip();
                PointF P1 = parent.TargetParam.GetGrip();
                float width = 4;
                if (this.selected)
                    width = 8;
                // The gradient runs from the source node's evaluation colour to the target node's,
                // both with alpha 200. Both owners' layouts must be NodeLayout instances or the
                // cast throws.
                Pen wire_pen = IteratorCanvas.getWirePen(P0, P1, ((NodeLayout)parent.SourceParam.Owner.Layout).getEvalStateColor(200), ((NodeLayout)parent.TargetParam.Owner.Layout).getEvalStateColor(200), width);
                GraphicsPath gp_wire = IteratorCanvas.draw_wire(P0, P1, true);
                gp.DrawPath(wire_pen, gp_wire);

                if (this.highlight)
                {
                    // The scalar scales with inv_zoom, so the gold bands keep a steady on-screen
                    // thickness. At inv_zoom 1 and width 4, the scalar is 2, width2 is 8 and the
                    // fraction is 0.25.
                    float scalar = args.canvas.ActiveCamera.inv_zoom * 2;
                    float width2 = width + scalar * 2;
                    float relWidthFraction = scalar / width2;
                    Pen p_hl = new Pen(new SolidBrush(Color.Gold), width2);
                    // The compound array fills only the outer strips (0 to 0.25 and 0.75 to 1),
                    // leaving the middle open so the wire underneath stays visible.
                    p_hl.CompoundArray = new float[] { 0.0f, relWidthFraction, 1.0f - relWidthFraction, 1.0f };
                    gp.DrawPath(p_hl, gp_wire);
                }
            }
            if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
            {

                PointF P0 = parent.SourceParam.GetGrip();
                PointF P1 = parent.TargetParam.GetGrip();
                //DISPLAY CAST
                if (parent.SourceParam.DataType.Equals(parent.TargetParam.DataType) == false)
                {
                    string name = "Cast needed";
                    float x = (P0.X + P1.X) / 2;
                    float y = (P0.Y + P1.Y) / 2;
                    Font fnt = new Font("Arial", 10);
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    SizeF size = gp.MeasureString(name, fnt);
                    // The label box is centred on the midpoint between the grips, with 2 units of
                    // margin around the measured text.
                    RectangleF rect = new RectangleF(x - size.Width / 2 - 2, y - size.Height / 2 - 2,
                        size.Width + 4, size.Height + 4);
                    gp.FillRectangle(new SolidBrush(Color.FromArgb(            200, 200, 200, 200)),    rect);
                    Pen p = new Pen(new SolidBrush(Color.Black), 1);
                    gp.DrawRectangle(p, rect.X,rect.Y,rect.Width,rect.Height);
                    gp.DrawString(name, new Font("Arial", 10), new SolidBrush(Color.Black), new PointF(x, y), format);
                }

            }
        }

    }
}
