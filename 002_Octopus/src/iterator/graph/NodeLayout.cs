/*
 * Layout adapter for an IterNode that forwards bounds, pivot, selection and layout expiry to the
 * Grasshopper object's attributes, so the iterator canvas and Grasshopper share one geometry. It
 * adds two hit tests and a color for each evaluation state. It renders on two channels: a tinted
 * halo behind the node, and the object itself drawn through the canvas's Grasshopper renderer.
 */
using System;
using System.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using iterator.Iterator.Gui;

namespace iterator.graph
{
    public class NodeLayout : aux_ctrl.IteratorObjectLayout
    {
        public NodeLayout(IterNode parent)
            : base(parent)
        {

        }

        /// <summary>
        /// Reads and writes the attributes' bounds directly; no copy is kept here.
        /// </summary>
        public override RectangleF Bounds
        {
            get
            {
                return ((IterNode)owner).GHObject.Attributes.Bounds;
            }
            set
            {
                IGH_Attributes atts=((IterNode)owner).GHObject.Attributes;
                atts.Bounds = value;
            }
        }

        /// <summary>
        /// Evalues if a point contains within the bounds of the object.
        /// This is done in page space coordinates.
        /// </summary>
        public override bool boundContain(PointF pt)
        {
            // Returns false when the object has no attributes.
            IGH_Attributes atts = ((IterNode)owner).GHObject.Attributes;
            if (atts == null)
            {
                return false;
            }

            // The rectangle grown by 10 units on every side already contains the plain bounds, so
            // it decides the result. For example, bounds (0,0,100,50) accept points from (-10,-10)
            // up to, but not including, (110,60).
            bool valid = atts.Bounds.Contains(pt);
            RectangleF rect2 = new RectangleF(atts.Bounds.Left - 10, atts.Bounds.Top - 10, atts.Bounds.Width + 20, atts.Bounds.Height + 20);
            return valid || rect2.Contains(pt);
        }

        public override PointF Pivot
        {
            get
            {
                return ((IterNode)owner).GHObject.Attributes.Pivot;
            }
            set
            {
                ((IterNode)owner).GHObject.Attributes.Pivot = value;
            }
        }

        /// <summary>
        /// Rejects first on any separation along either axis; edges that only touch count as
        /// overlap because the comparisons are strict. With touching set, overlap is enough;
        /// otherwise the bounds must lie fully inside rect. For example, with rect (0,0,100,100)
        /// and bounds (90,10,20,20), the overlap checks pass, so touching returns true, but Right
        /// 110 &gt; 100 rejects full containment.
        /// </summary>
        public override bool insideArea(RectangleF rect, bool touching)
        {
            IGH_Attributes atts = ((IterNode)owner).GHObject.Attributes;
            RectangleF bounds = atts.Bounds;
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


        /// <summary>
        /// Maps NoEval to red, ReadyToEval to green, NoDependents to orange and DataProvider to
        /// blue, using the given alpha. Any other state falls back to gray.
        /// </summary>
        public System.Drawing.Color getEvalStateColor(int alpha)
        {
            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.NoEval)
            {
                return Color.FromArgb(alpha, 255, 60, 60);
            }
            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.ReadyToEval)
            {
                return Color.FromArgb(alpha, 150, 255, 0);
            }
            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.NoDependents)
            {
                return Color.FromArgb(alpha, 255, 150, 0);
            }
            if (((IterNode)owner).EvalState == EvaluationContext.NodeEvalState.DataProvider)
            {
                return Color.FromArgb(alpha, 0, 150, 255);
            }
            return Color.FromArgb(alpha, 80, 80, 80);
        }

        /// <summary>
        /// On the NODEBOT channel only the halo is drawn: the state color at alpha 150, filled over
        /// the bounds grown by 10 units, the same rectangle boundContain accepts. Every other
        /// channel delegates to the Grasshopper renderer.
        /// </summary>
        public override void render(iterator.Iterator.Gui.IterCanvasRenderArgs args)
        {
            if (args.channel == IteratorCanvas.Render_Channel.NODEBOT)
            {
                Graphics g = args.g;

                RectangleF bounds = ((IterNode)owner).GHObject.Attributes.Bounds;

                Color c = this.getEvalStateColor(150);

                g.FillRectangle(new SolidBrush(c), bounds.Left - 10, bounds.Top - 10, bounds.Width + 20, bounds.Height + 20);
            }
            else
            {
                args.ghr.renderObject(((IterNode)owner).GHObject, args);
            }
        }

    }

}
