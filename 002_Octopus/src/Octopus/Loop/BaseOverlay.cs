/*
 * Hover and click overlays for objects and wires of iterator evaluation units on the Grasshopper
 * canvas. BaseOverlay keeps a canvas-space rectangle, hit-tests points against it and ignores
 * mouse presses by default. Each subclass fills in the title, text and description of a
 * GH_TooltipDisplayEventArgs. The object overlay reports the evaluation state of its IterNode and
 * narrows its hit area to a ring around the object. The edge overlay names the two parameters of a
 * connection, and the data overlay lists stored messages and swallows left clicks. Controller has
 * nothing beyond an empty constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using System.Drawing;

using Octopus.OctopusOriginal.graph;
using Octopus.Loop.graph;

using Grasshopper;
using Grasshopper.Kernel.Serialization;
using System.Diagnostics;

namespace Octopus.Loop
{
    public class Controller
    {
        public Controller()
        {
        }
    }
}
namespace Octopus.Loop
{
    public abstract class BaseOverlay
    {
        /// <summary>
        /// Canvas-space rectangle used by the default Contains; it starts empty, so a base overlay
        /// hits nothing until Bounds is set.
        /// </summary>
        protected RectangleF bound;

        public abstract void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e);

        public BaseOverlay()
        {
            bound = new RectangleF();
        }

        public virtual Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDown(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            return Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore;
        }

        public RectangleF Bounds
        {
            get { return bound; }
            set { bound = value; }
        }
        public virtual bool Contains(Point pt_control, PointF pt_canvas)
        {
            // Only the canvas point is tested; the control-space point plays no part here.
            if(bound.Contains(pt_canvas)){
                return true;
            }
            return false;
        }
    }
}
namespace Octopus.Loop
{
    public class AugmentedGHObjectOverlay : BaseOverlay
    {
        protected IterNode iter_node;
        protected IGH_DocumentObject gh_obj;
        /// <summary>
        /// orig_bound is the object's own rectangle and ext_bound the larger one around it, both in
        /// canvas coordinates because Contains tests them against the canvas point.
        /// </summary>
        protected RectangleF orig_bound, ext_bound;

        public AugmentedGHObjectOverlay(IterNode inode, IGH_DocumentObject obj, RectangleF ob, RectangleF eb)
        {
            iter_node = inode;
            gh_obj = obj;
            orig_bound = ob;
            ext_bound = eb;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            if (gh_obj != null && iter_node != null)
            {
                // The title carries the object name and the enum name of its evaluation state; a
                // state outside the four handled below gets a title and text but no description.
                e.Title = "Iterator object(" + gh_obj.Name + ") - " + iter_node.EvalState.ToString();
                e.Text = "This object is part of an iterator evaluate unit. ";
                if (iter_node.EvalState == EvaluationContext.NodeEvalState.DataProvider)
                {
                    e.Description = "Status:\n This node is a DATAPROVIDER. It will be executed only once at beginning since no iterator output is depending on this node.";
                }
                else if (iter_node.EvalState == EvaluationContext.NodeEvalState.Normal)
                {
                    e.Description = "Status:\n This node must be evaluated.";
                }
                else if (iter_node.EvalState == EvaluationContext.NodeEvalState.NoDependents)
                {
                    e.Description = "Status:\n This node is not connected to an iterator input. This means that no iterator input is depending on this node but it is found downstream from an iterator output. It wont be evaluated during execution.";
                }
                else if(iter_node.EvalState == EvaluationContext.NodeEvalState.NoEval){
                    e.Description = "Status:\n This node will not be evaluated.";
                }
            }
        }

        public override bool Contains(Point pt_control, PointF pt_canvas)
        {
            // A hit needs the band between the two rectangles: with ob = (10,10,50,20) and eb =
            // (5,5,60,30), point (12,15) lies in ob and returns false, while (7,7) lies only in eb
            // and returns true; points over the object itself never count.
            if (orig_bound.Contains(pt_canvas))
            {
                return false;
            }
            else if (ext_bound.Contains(pt_canvas))
            {
                return true;
            }
            return false;
        }
    }
}
namespace Octopus.Loop
{
    public class AugmentedEdgeOverlay : BaseOverlay
    {
        protected IGH_Param source;
        protected IGH_Param target;


        public AugmentedEdgeOverlay(){
        }

        public AugmentedEdgeOverlay(IGH_Param source, IGH_Param target){
            this.source = source;
            this.target = target;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            // The title is set even when a parameter is missing; text and description need both
            // ends of the connection.
            e.Title = "Debug connection";
            if (source != null && target != null)
            {
                e.Text = "This connection only exists inside grasshopper and can be used " +
                          " for debugging puropses.\nIt will be ignored during iterator execution.";
                e.Description = source.NickName + "(" + source.Name + ") -> " + target.NickName + "(" + target.Name + ")";
            }
        }

        public IGH_Param Source{
            get { return source; }
            set { source = value; }
        }

        public IGH_Param Target{
            get { return target; }
            set { target = value;}
        }
    }
}
namespace Octopus.Loop
{
    public class AdditionalObjectData : BaseOverlay
    {
        protected IGH_DocumentObject doc_object;
        public bool draw_outline;
        protected List<string> data;

        //for simple append of iteratorcomponents
        public AdditionalObjectData( IGH_DocumentObject obj, List<string> data)
        {
            // The list is held by reference, so later changes to the caller's list show up in the
            // next tooltip.
            doc_object = obj;
            this.data = data;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Title = "Static iterator information";
            if(doc_object != null){
                e.Title += " ("+doc_object.Name+")";
                e.Text = "This object contains the following warnings and errors.";
                // Each message is appended with its own trailing newline onto any description
                // already present; data must be non-null whenever doc_object is set.
                for (int i = 0; i < data.Count; i++)
                {
                    e.Description += data[i] + "\n";
                }
                e.Icon = Octopus.Properties.Resources.IterNodeBalloon;
            }
        }

        //also called by the overlay management
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Left clicks are reported as handled so they go no further; any other button falls
            // back to the base response, Ignore.
            if (e.Button == MouseButtons.Left)
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        void item_MouseLeave(object sender, EventArgs e)
        {
            // Resets the public draw_outline flag when the pointer leaves the item.
            draw_outline = false;
        }

        void item_MouseEnter(object sender, EventArgs e)
        {
        }

        public IGH_DocumentObject Object{
            get{return doc_object;}
            set{doc_object = value;}
        }
    }
}
