using System;
using System.Drawing;

using Grasshopper.Kernel;

namespace Octopus.Loop.graph
{
    /// <summary>
    /// Hands layout state straight to the Grasshopper attributes of the owning IterNode, so this
    /// class holds no state of its own.
    /// </summary>
    public class NodeLayout : IteratorObjectLayout
    {
        public NodeLayout(IterNode parent) : base(parent)
        {}

        public override RectangleF Bounds
        {
            get
            {
                return ((IterNode)this.owner).GHObject.Attributes.Bounds;
            }
            set
            {
                ((IterNode)this.owner).GHObject.Attributes.Bounds = value;
            }
        }
        
        public override bool boundContain(PointF pt)
        {
            IGH_Attributes a = ((IterNode)this.owner).GHObject.Attributes;

            if (a == null)
                return false;
            
            // Hits in a 10-unit margin count too; for example, bounds (0,0,100,40) accept points
            // from (-10,-10) to (110,50).
            bool contained = a.Bounds.Contains(pt.X, pt.Y);

            //crete another area around a, that is bigger to test collision with the  pt
            RectangleF area = new RectangleF(a.Bounds.Left - 10,
                                             a.Bounds.Top - 10,
                                             a.Bounds.Width + 20,
                                             a.Bounds.Height + 20);

            return contained || area.Contains(pt.X, pt.Y);
        }

        public override PointF Pivot
        {
            get
            {
                return ((IterNode)this.owner).GHObject.Attributes.Pivot;
            }
            set
            {
                ((IterNode)this.owner).GHObject.Attributes.Pivot = value;
            }
        }

        public override bool insideArea(RectangleF rect, bool touching)
        {
            RectangleF b = ((IterNode)this.owner).GHObject.Attributes.Bounds;

            // Rejects only boxes that are fully disjoint; edges that touch still count as
            // overlapping.
            if(b.X > rect.Right) return false;
            if(b.Right < rect.X) return false;
            if(b.Bottom < rect.Y) return false;
            if(b.Y > rect.Bottom) return false;

            //touch means only one corner of the bid box is inside
            if(touching) return true;

            if(b.Right > rect.Right) return false;
            if(b.X < rect.X) return false;
            if(b.Bottom > rect.Bottom) return false;
            if(b.Y < rect.Y) return false;

            //contain means that the bbox is wit the input rect

            return true;
        }


        /// <summary>
        /// Test if the iterNode is selected in the GH canvas
        /// </summary>
        public override bool Selected
        {
            get
            {
                return ((IterNode)this.owner).GHObject.Attributes.Selected;
            }
            set
            {
                ((IterNode)this.owner).GHObject.Attributes.Selected = value;
            }
        }

        public override void ExpireLayout()
        {
            ((IterNode)this.owner).GHObject.Attributes.ExpireLayout();
        }

        /// <summary>
        /// Maps each evaluation state to a fixed RGB with the caller's alpha. Unknown states are
        /// drawn dark grey.
        /// </summary>
        public Color getEvalStateColor(int alpha)
        {
            EvaluationContext.NodeEvalState givenEvalState = ((IterNode)this.owner).EvalState;
            
            if (givenEvalState == EvaluationContext.NodeEvalState.NoEval)
                return Color.FromArgb(alpha, 255, 60, 60);
            else if (givenEvalState == EvaluationContext.NodeEvalState.Evaluated)
                return Color.FromArgb(alpha, 150, 255, 0);
            else if (givenEvalState == EvaluationContext.NodeEvalState.NoDependents)
                return Color.FromArgb(alpha, 255, 150, 0);
            else if (givenEvalState == EvaluationContext.NodeEvalState.DataProvider)
                return Color.FromArgb(alpha, 0, 150, 255);
            else
                return Color.FromArgb(alpha, 80, 80, 80);
        }

        /// <summary>
        /// Render the node with the IteratorCanvas channel. The render will mostly just draw 
        /// a highlight around the node showing its eval stated assigned by the context traversal.
        /// </summary>
        /// <param name="args"></param>
        public override void render(IterCanvasRenderArgs args)
        {
            // The NODEBOT channel draws the state highlight under the node; every other channel
            // draws the Grasshopper object itself.
            if (args.channel == IteratorCanvas.Render_Channel.NODEBOT)
            {
                Graphics g = args.g;

                //draw the highlight around the geometry
                RectangleF b = ((IterNode)this.owner).GHObject.Attributes.Bounds;
            
                //the alpha is sort of fixed
                Color value = getEvalStateColor(150);

                // Pads by 10 on each side, matching the hit margin in boundContain. A new brush is
                // created on every call.
                g.FillRectangle(new SolidBrush(value),
                                  b.Left - 10,
                                  b.Top - 10,
                                  b.Width + 20,
                                  b.Height + 20);
            }
            else
            {
                args.ghr.renderObject(((IterNode)this.owner).GHObject, args);
            }
        }
    }
}
