/*
 * Overlays are canvas-space hit regions that supply tooltips, and optionally click handling, for
 * the iterator widget. BaseOverlay holds a rectangle, contains points inside it and ignores clicks
 * by default. Subclasses describe an iterator node by its evaluation state, a wire between two
 * Grasshopper parameters, and a list of debug messages attached to a document object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Octopus.ghSharpNeatLib.Iterator;
using Octopus.ghSharpNeatLib.Iterator.graph;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using GalapagosComponents;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public abstract class BaseOverlay
    {
        /// <summary>
        /// Canvas-space rectangle. It stays empty until Bounds is set, and while empty, Contains
        /// matches no point.
        /// </summary>
        protected RectangleF bound;

        public abstract void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e);

        public BaseOverlay()
        {
            bound = new RectangleF();
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Ignore;
        }

        public System.Drawing.RectangleF Bounds
        {
            get { return bound; }
            set { bound = value; }
        }

        public virtual bool Contains(Point pt_control, PointF pt_canvas)
        {
            if (this.bound.Contains(pt_canvas))
            {
                return true;
            }

            return false;
        }
    }

    public class AugmentedGHObjectOverlay : BaseOverlay
    {        
        protected IterNode iter_node;        
        protected IGH_DocumentObject gh_obj;
        protected RectangleF orig_bound;
        protected RectangleF ext_bound;

        /// <summary>
        /// ob is the object's own bounds and eb the enlarged ones; the inherited Bounds is left
        /// empty.
        /// </summary>
        public AugmentedGHObjectOverlay(IterNode inode, IGH_DocumentObject obj, RectangleF ob, RectangleF eb)
        {
            iter_node = inode;
            gh_obj = obj;
            orig_bound = ob;
            ext_bound = eb;
        }

        /// <summary>
        /// Title names the object and its evaluation state. Description explains the state and
        /// stays unset for any state not listed.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            if (gh_obj == null || iter_node == null)
                return;

            e.Title = "Iterator object(" + gh_obj.Name + ") - " + iter_node.EvalState.ToString();
            e.Text = "This object is part of an iterator evaluate unit. ";

            switch (iter_node.EvalState)
            {
                case EvaluationContext.NodeEvalState.DataProvider:
                    e.Description = "Status:\n This node is a DATAPROVIDER. It will be executed only once at beginning since no iterator output is depending on this node.";
                    break;
                case EvaluationContext.NodeEvalState.Eval:
                    e.Description = "Status:\n This node must be evaluated.";
                    break;
                case EvaluationContext.NodeEvalState.NoDependents:
                    e.Description = "Status:\n This node is not connected to an iterator input. This means that no iterator input is depending on this node but it is found downstream from an iterator output. It wont be evaluated during execution.";
                    break;
                case EvaluationContext.NodeEvalState.NoEval:
                    e.Description = "Status:\n This node will not be evaluated.";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Matches only the ring between the two rectangles. With bounds (10, 20, 100, 40) and an
        /// 8-unit margin, (5, 30) matches but (50, 30), which lies on the object itself, does not.
        /// </summary>
        public override bool Contains(Point pt_control, PointF pt_canvas)
        {
            if (this.orig_bound.Contains(pt_canvas))
            {
                return false;
            }
            else if (this.ext_bound.Contains(pt_canvas))
            {
                return true;
            }

            return false;
        }
    }

    public class AugmentedEdgeOverlay : BaseOverlay
    {
        protected IGH_Param source;
        protected IGH_Param target;
        /// <summary>
        /// Leaves both ends null, in which case the tooltip shows only its title.
        /// </summary>
        public AugmentedEdgeOverlay() { }

        public AugmentedEdgeOverlay(IGH_Param source, IGH_Param target)
        {
            this.source = source;
            this.target = target;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Title = "Debug connection";
            
            if (source != null && target != null)
            {
                // Description reads NickName(Name) -> NickName(Name), source first, then target.
                e.Text = "This connection only exists inside grasshopper and can be used  for debugging puropses.\nIt will be ignored during iterator execution.";
                e.Description = source.NickName+"("+source.Name + ") -> "+target.NickName+"("+target.Name+")";
            }           
        }

        public IGH_Param Source
        {
            get { return source; }
            set { source = value; }
        }
        public IGH_Param Target
        {
            get { return target; }
            set { target = value; }
        }
    }

    public class AdditionalObjectData : BaseOverlay
    {
        protected IGH_DocumentObject doc_object;

        /// <summary>
        /// Only item_MouseLeave assigns it, and only to clear it.
        /// </summary>
        public bool draw_outline;

        protected List<String> data;

        public AdditionalObjectData(IGH_DocumentObject obj, List<String> data)
        {
            this.doc_object = obj;
            this.data = data;
        }

        /// <summary>
        /// Each message is appended to Description with a trailing newline, on top of whatever
        /// Description already holds. data must be non-null whenever doc_object is set.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Title = "Static iterator information";
            if (doc_object != null)
            {
                e.Title += " (" + this.doc_object.Name + ")";            
                e.Text = "This object contains the following warnings and errors.";

                for (int i = 0; i < data.Count; i++) 
                {
                    e.Description +=  data[i] + "\n";
                }

                e.Icon = Octopus.Properties.Resources.IterNodeBalloon;
            }
        }

        /// <summary>
        /// A left click on the balloon returns Handled, so GH_IteratorWidget returns that response
        /// instead of passing the click to its base. Other buttons return Ignore.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDown(sender, e);
        }

        void item_MouseLeave(object sender, EventArgs e)
        {
            draw_outline = false;
        }

        void item_MouseEnter(object sender, EventArgs e)
        {
            if (doc_object == null)
                return;
        }            

        public IGH_DocumentObject Object
        {
            get { return doc_object; }
            set { doc_object = value; }
        }
    }
}
