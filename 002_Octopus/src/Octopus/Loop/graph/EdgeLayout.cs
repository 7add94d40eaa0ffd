/*
 * Draws and hit-tests the wire that links two parameter grips on the iterator canvas. EdgeLayout
 * reads both grip points from its owning IterEdge on every call and does not cache them. getBounds
 * gives the padded box around the wire, which both contains and render use as a cheap first test.
 * render draws the wire in the WIRES channel, and in the OBJECTS channel draws a label where the
 * source and target data types differ.
 */
using System;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace Octopus.Loop.graph
{
    public class EdgeLayout
    {
        private IterEdge parent;
        private bool selected = false;
        private bool highlight = false;
        public  EdgeLayout(IterEdge parent)
        {
            this.parent = parent;
        }
        public IterEdge Owner
        {
            get { return this.parent; }
            set { this.parent = value; }
        }
        public bool Selected
        {
            get { return this.selected; }
            set { this.selected = value; }
        }
        public bool Highlight
        {
            get { return this.highlight; }
            set { this.highlight = value; }
        }

        /// <summary>
        /// The grips are ordered on each axis and then padded by 4 units on every side. For
        /// example, a source at (10,50) and a sink at (30,20) give min (6,16) and max (34,54), so
        /// the rectangle is (6,16,28,38).
        /// </summary>
        public RectangleF getBounds()
        {
            PointF src = parent.SourceParam.GetGrip();
            PointF sink = parent.TargetParam.GetGrip();

            float min_x = src.X;
            float min_y = src.Y;
            float max_x = sink.X;
            float max_y = sink.Y;

            if (min_x > max_x)
            {
                float swap = min_x;
                min_x = max_x;
                max_x = swap;
            }
            if (min_y > max_y)
            {
                float swap = min_y;
                min_y = max_y;
                max_y = swap;
            }

            min_x -= 4.0f; min_y -= 4.0f;
            max_x += 4.0f; max_y += 4.0f;

            return new RectangleF(min_x, min_y, max_x - min_x, max_y - min_y);
        }
        
        /// <summary>
        /// Points outside the padded box are rejected before the more costly path test runs. Inside
        /// it, a point counts as a hit when it lies within the outline of a 20-unit pen drawn along
        /// the wire path.
        /// </summary>
        public bool contains(PointF pt)
        {
            if (!getBounds().Contains(pt)) return false;

            PointF src = parent.SourceParam.GetGrip();
            PointF sink = parent.TargetParam.GetGrip();

            GraphicsPath shape = IteratorCanvas.draw_wire(src, sink, true);
            return shape.IsOutlineVisible(pt, new Pen(new SolidBrush(Color.Black), 20.0f));
        }

        public void ExpireLayout()
        {

        }
        
        public void render(IterCanvasRenderArgs args)
        {
            Graphics g = args.g;
            
            // Edges whose box the active camera does not report as visible are skipped in every
            // channel.
            if (!args.canvas.ActiveCamera.isVisible(getBounds())) return;

            if (args.channel == IteratorCanvas.Render_Channel.WIRES)
            {
                PointF src = parent.SourceParam.GetGrip();
                PointF sink = parent.TargetParam.GetGrip();
                
                float  width = 4.0f;
                if (selected) width = 8.0f;

                // The pen blends the evaluation-state colours of the nodes that own the source and
                // target parameters.
                Pen pen = IteratorCanvas.getWirePen(src, sink, ((NodeLayout)parent.SourceParam.Owner.Layout).getEvalStateColor(200), ((NodeLayout)parent.TargetParam.Owner.Layout).getEvalStateColor(200), width);

                GraphicsPath shape = IteratorCanvas.draw_wire(src, sink, true);
                g.DrawPath(pen, shape);

                if (highlight)
                {
                    // The gold pen is o units wider on each side than the wire. The compound array
                    // keeps only its two outer bands, each o wide, so the wire stays visible
                    // between them. For example, width 4 and inv_zoom 1 give o=2, wr=8 and
                    // rw=0.25, which draws bands from 0 to 0.25 and from 0.75 to 1.
                    float o = args.canvas.ActiveCamera.inv_zoom * 2.0f;
                    float wr = (width + o * 2.0f);
                    float rw = o / wr;

                    Pen shadow = new Pen(new SolidBrush(System.Drawing.Color.Gold), wr);
                    shadow.CompoundArray = new float[] { 0.0f, rw, 1 - rw, 1.0f };

                    g.DrawPath(shadow, shape);
                }
            }

            if (args.channel == IteratorCanvas.Render_Channel.OBJECTS)
            {
                PointF src = parent.SourceParam.GetGrip();
                PointF sink = parent.TargetParam.GetGrip();

                //Draw type cast;
                if (!parent.SourceParam.DataType.Equals(parent.TargetParam.DataType))
                {
                    string text = "Cast needed";

                    float cx = (src.X + sink.X) / 2.0f;
                    float cy = (src.Y + sink.Y) / 2.0f;
                    
                    Font font = new Font("Arial", 10.0f);
                    StringFormat frm = new StringFormat();
                    frm.Alignment = StringAlignment.Center;
                    frm.LineAlignment = StringAlignment.Center;
                    

                    SizeF bds = g.MeasureString(text, font);
                    
                    // The box is centred on the midpoint between the grips and extends 2 units
                    // beyond the measured text on each side.
                    RectangleF bounds = new RectangleF(cx - bds.Width / 2.0f - 2.0f, cy - bds.Height / 2.0f - 2.0f, bds.Width + 4.0f, bds.Height + 4.0f);
                    g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200, 200)), bounds);
                    Pen pen = new Pen(new SolidBrush(Color.Black),1.0f);
                    g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    g.DrawString(text, new Font("Arial", 10.0f), new SolidBrush(Color.Black), new PointF(cx, cy), frm);
                }
            }
        }
    }
}
