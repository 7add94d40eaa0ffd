/*
 * Layout for an IterNode that reads and writes bounds, pivot and selection directly on the
 * Grasshopper object's attributes instead of storing its own geometry. It adds hit testing with a
 * 10-unit margin, rectangle selection tests, and rendering. Rendering either paints a colored halo
 * for the node's evaluation state or hands the object to the Grasshopper renderer.
 */
using System;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.Windows.Forms;

using Grasshopper.Kernel;


namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class NodeLayout : IteratorObjectLayout
    {
        public NodeLayout(IterNode parent) : base(parent) { }

        public override RectangleF Bounds
        {
            get
            {
                return ((IterNode)owner).GHObject.Attributes.Bounds;
            }
            set
            {
                ((IterNode)owner).GHObject.Attributes.Bounds = value;
            }
        }

        public override bool boundContain(PointF pt)
        {
            IGH_Attributes attrib = ((IterNode)owner).GHObject.Attributes;
            if (attrib == null) return false;
            bool box_contains = attrib.Bounds.Contains(pt);

            // The hull is the bounds grown by 10 on every side and contains the box itself, so the
            // result equals the hull test. Bounds (0,0,100,50) give a hull of (-10,-10,120,70),
            // and point (105,20) is a hit.
            RectangleF convex_hull = new RectangleF(attrib.Bounds.Left - 10, attrib.Bounds.Top - 10, attrib.Bounds.Width + 20, attrib.Bounds.Height + 20);
           
            return box_contains || convex_hull.Contains(pt);
        }

        public override PointF Pivot
        {
            get { return ((IterNode)owner).GHObject.Attributes.Pivot; }
            set { ((IterNode)owner).GHObject.Attributes.Pivot = value; }
        }

        public override bool insideArea(RectangleF rect, bool touching)
        {
            RectangleF bounds = ((IterNode)owner).GHObject.Attributes.Bounds;

            // Rejects rectangles that do not overlap at all; shared edges still count as overlap
            // because the comparisons are strict.
            if (bounds.X > rect.Right) return false;
            if (bounds.Right < rect.X) return false;
            if (bounds.Bottom < rect.Y) return false;
            if (bounds.Y > rect.Bottom) return false;

            if (touching) return true;

            // Without touching, the bounds must lie fully inside rect: bounds (10,10,20,20) pass
            // for rect (0,0,50,50) but fail for (15,0,50,50).
            if (bounds.Right > rect.Right) return false;
            if (bounds.X < rect.X) return false;
            if (bounds.Bottom > rect.Bottom) return false;
            if (bounds.Y < rect.Y) return false;

            return true;
        }

        public override bool Selected
        {
            get
            {
                return ((IterNode)owner).GHObject.Attributes.Selected;
            }
            set
            {
                ((IterNode)owner).GHObject.Attributes.Selected = value;
            }
        }

        public override void ExpireLayout()
        {
            ((IterNode)owner).GHObject.Attributes.ExpireLayout();
        }

        public System.Drawing.Color getEvalStateColor(int alpha)
        {

            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.NoEval)
                return Color.FromArgb(alpha, 255, 60, 60);

            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.Eval)
                return Color.FromArgb(alpha, 150, 255, 0);

            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.NoDependents)
                return Color.FromArgb(alpha, 255, 150, 0);

            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.DataProvider)
                return Color.FromArgb(alpha, 0, 150, 255);

            // Any other state falls back to dark gray.
            return Color.FromArgb(alpha, 80, 80, 80);
        }

        public override void render(IterCanvasRenderArgs args)
        {

            // The NODEBOT channel only paints the state halo, at alpha 150 and with the same
            // 10-unit margin as the hit test; every other channel draws the Grasshopper object
            // itself.
            if (args.channel == IteratorCanvas.Render_Channel.NODEBOT)
            {
                Graphics g = args.g;

                RectangleF bounds = ((IterNode)owner).GHObject.Attributes.Bounds;
                Color color = getEvalStateColor(150);
                g.FillRectangle(new SolidBrush(color), bounds.Left - 10, bounds.Top - 10, bounds.Width + 20, bounds.Height + 20);
                return;
            }

            args.ghr.renderObject(((IterNode)owner).GHObject, args);
        }
    }
}
