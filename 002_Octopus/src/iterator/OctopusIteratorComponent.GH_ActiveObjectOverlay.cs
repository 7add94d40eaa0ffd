/*
 * Draws an overlay on the Grasshopper canvas that marks objects belonging to iterator components
 * and answers tooltip and click queries about them. On every Render the widget empties its overlay
 * list and rebuilds it. For each IteratorComponent with IteratorComponentAttribute and a document,
 * it adds a ring region around each iterator node's canvas object. It draws a balloon icon, with a
 * hit region, for each object that carries debug messages from an evaluation unit. It also draws a
 * marker, with a hit region, at the midpoint of each wire feeding a propagated parameter's
 * targets. Contains, SetupTooltip and RespondToMouseDown then walk that list, so they reflect only
 * the most recent render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Graphs;
using Grasshopper.GUI.Canvas.Interaction;
using iterator;
using iterator.graph;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Widgets;

namespace iterator
{
    /// <summary>
    /// Base for the hit regions held by GH_IteratorWidget: a canvas-space rectangle, a tooltip
    /// filler, and a click handler that by default returns Ignore so the click passes on.
    /// </summary>
    public abstract class BaseOverlay
    {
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

        public RectangleF Bounds
        {
            get { return bound; }
            set { bound = value; }
        }

        /// <summary>
        /// pt_control is not used here; the test uses only the canvas point against Bounds.
        /// </summary>
        public virtual bool Contains(Point pt_control, PointF pt_canvas)
        {
            if (!bound.Contains(pt_canvas))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Hit region shaped as a ring around a Grasshopper object, with a tooltip describing that
    /// object's evaluation state in the iterator graph.
    /// </summary>
    public class AugmentedGHObjectOverlay : BaseOverlay
    {
        protected IterNode iter_node;
        protected IGH_DocumentObject gh_obj;
        protected RectangleF orig_bound;
        protected RectangleF ext_bound;


        public AugmentedGHObjectOverlay(IterNode inode, IGH_DocumentObject obj, RectangleF ob, RectangleF eb)
        {
            iter_node = inode;
            gh_obj = obj;
            orig_bound = ob;
            ext_bound = eb;
        }

        /// <summary>
        /// The title combines the object name with the EvalState name; states other than the four
        /// tested leave Description unset.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            if (gh_obj != null && iter_node != null)
            {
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
                else if (iter_node.EvalState == EvaluationContext.NodeEvalState.NoEval)
                {
                    e.Description = "Status:\n This node will not be evaluated.";
                }
            }
        }

        /// <summary>
        /// Hits only the band between the object's own bounds and the enlarged bounds. With bounds
        /// (0,0,100,50) and extended (-8,-8,116,66), (-4,10) is a hit, (10,10) is not because it
        /// lies on the object, and (-20,0) is not. Bounds stays empty for this overlay, so the
        /// widget's click routing, which tests Bounds, never reaches it.
        /// </summary>
        public override bool Contains(Point pt_control, PointF pt_canvas)
        {
            if (orig_bound.Contains(pt_canvas))
            {
                return false;
            }
            else
            {
                if (ext_bound.Contains(pt_canvas))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Hit region at the midpoint of a wire, whose tooltip names the parameters at both ends.
    /// </summary>
    public class AugmentedEdgeOverlay : BaseOverlay
    {
        protected IGH_Param source;
        protected IGH_Param target;

        /// <summary>
        /// Leaves source and target null, so the tooltip shows only its title until both are set
        /// through the properties.
        /// </summary>
        public AugmentedEdgeOverlay() : base()
        {
            
        }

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
                e.Text = "This connection only exists inside grasshopper and can be used " +
                         " for debugging puropses.\nIt will be ignored during iterator execution.";
                e.Description = source.NickName + "(" + source.Name + ") -> " + target.NickName + "(" + target.Name + ")";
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

    /// <summary>
    /// Hit region on a balloon icon, whose tooltip lists the warning and error messages collected
    /// for one Grasshopper object.
    /// </summary>
    public class AdditionalObjectData : BaseOverlay
    {
        protected IGH_DocumentObject doc_object;
        public Boolean draw_outline;
        protected List<String> data;

        public AdditionalObjectData(IGH_DocumentObject obj, List<String> data)
        {
            doc_object = obj;
            this.data = data;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Title = "Static iterator information";

            if (doc_object != null)
            {
                e.Title += " (" + doc_object.Name + ")";
                e.Text = "This object contains the following warnings and errors.";
                // Messages are appended to Description one per line, each followed by a newline.
                for (int i = 0; i < data.Count; i++)
                {
                    e.Description += data[i] + "\n";
                }
                // we cannot change the size of the tooptip. so we use the default icon size
                e.Icon = Octopus.Properties.Resources.IterNodeBalloon;
            }
        }

        /// <summary>
        /// A left click on the balloon returns Handled, which stops the widget's search and
        /// consumes the click; other buttons give Ignore through the base class.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        private void item_MouseLeave(object sender, EventArgs e)
        {
            draw_outline = false;
        }

        private void item_MouseEnter(object sender, EventArgs e)
        {
            IGH_DocumentObject iObj = this.doc_object;
        }

        public IGH_DocumentObject Object
        {
            get { return doc_object; }
            set { doc_object = value; }
        }
    }

    /// <summary>
    /// Canvas widget that owns the overlay list: Render rebuilds it and draws the markers, and the
    /// hit, tooltip and click methods consult it.
    /// </summary>
    public class GH_IteratorWidget : GH_Widget
    {
        private Boolean visible;
        protected List<BaseOverlay> overlays;
        /// <summary>
        /// Static, so every widget instance shares the canvas passed to the most recent Render.
        /// </summary>
        public static GH_Canvas cached_canvas;

        public GH_IteratorWidget() : base()
        {
            overlays = new List<BaseOverlay>();
        }

        /// <summary>
        /// The widget claims a point only if some overlay's own hit test accepts it; the rest of
        /// the canvas stays free for normal interaction.
        /// </summary>
        public override bool Contains(Point pt_control, PointF pt_canvas)
        {
            // this is just an overlay we dont wantto lock it
            if (overlays == null)
            {
                return false;
            }

            for (int i = 0; i < overlays.Count; i++)
            {
                if (overlays[i].Contains(pt_control, pt_canvas))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This methods sets up a ToolTipData object (TitleBar, Description)
        /// if no tootip should be shown then no information is inserted into e variable.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            GH_Document hdoc = this.Owner.Document as GH_Document;

            // this is just an overlay we dont wantto lock it
            if (overlays == null)
            {
                return;
            }

            // Every matching overlay writes into e in list order, so where regions overlap a later
            // match overwrites Title and Text. AdditionalObjectData appends to Description instead
            // of replacing it.
            for (int i = 0; i < overlays.Count; i++)
            {
                // find the tooltip object and set up the richtext tooltip
                if (overlays[i].Contains(new Point(), canvasPoint))
                {
                    overlays[i].SetupTooltip(canvasPoint, e);
                }
            }
        }

        public override string Name
        {
            get
            {
                return "Iterator";
            }
        }

        public override string Description
        {
            get
            {
                return "Hi, Billy Mays here with a new fantastic product.";
            }
        }

        public override Bitmap Icon_24x24
        {
            get
            {
                return Octopus.Properties.Resources.IterNodeBalloon;
            }
        }

        /// <summary>
        /// This method answers clicks on the overlay geometry. As this one and its drawings is only rendered on the owner it's read only.
        /// No undo is needed as we are not changing and data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Tests Bounds directly rather than each overlay's Contains. The first overlay in list
            // order whose answer is not Ignore decides the response; otherwise the base widget
            // handles the click.
            for (int i = 0; i < overlays.Count; i++)
            {
                if (overlays[i].Bounds.Contains(e.CanvasLocation))
                {
                    GH_ObjectResponse response = overlays[i].RespondToMouseDown(sender, e);

                    if(response != GH_ObjectResponse.Ignore)
                        return response;
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override void Render(GH_Canvas canvas)
        {
            // Cleared before the document check, so a canvas with no document leaves no stale hit
            // regions behind.
            overlays.Clear();

            // cache the current canvas for updating the icon.
            cached_canvas = canvas;

            GH_Document doc = canvas.Document as GH_Document;

            if (doc == null)
            {
                return;
            }

            Graphics g = canvas.Graphics;

            // go through all objects
            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                // Only iterator components with IteratorComponentAttribute contribute overlays;
                // other objects are skipped.
                if (obj is IteratorComponent)
                {
                    IteratorComponent comp = (IteratorComponent)obj;
                    IGH_Attributes att = comp.Attributes;

                    if (att != null && att is IteratorComponentAttribute)
                    {
                        IteratorComponentAttribute cAtt = (IteratorComponentAttribute)att;

                        IteratorDocument iDoc = comp.Document;

                        if (iDoc != null)
                        {
                            // the widget rendering vor the individu al iterator objects

                            IterNode[] nodes = iDoc.Nodes;

                            // create an overlay for each of the objects on the canvas
                            if (nodes != null)
                            {
                                for (int j = 0; j < nodes.Length; j++)
                                {
                                    // find the object in the document
                                    IGH_DocumentObject oAtt = doc.FindObject(nodes[j].GHObject.InstanceGuid, true);

                                    // Nodes whose Grasshopper object is not found in the canvas
                                    // document get no ring.
                                    if (oAtt != null)
                                    {
                                        RectangleF rec = oAtt.Attributes.Bounds;
                                        // Grows the bounds by 8 on each side, e.g. (100,200,60,40)
                                        // becomes (92,192,76,56), which forms the ring used by
                                        // AugmentedGHObjectOverlay.Contains.
                                        RectangleF erec = new RectangleF(rec.X - 8, rec.Y - 8, rec.Width + 16, rec.Height + 16);

                                        AugmentedGHObjectOverlay ap = new AugmentedGHObjectOverlay(nodes[j], oAtt, rec, erec);
                                        overlays.Add(ap);
                                    }
                                }
                            }

                            // Each evaluation unit carries debug messages keyed by graph node id.
                            List<EvaluationUnit> eus = comp.EvaluationUnits.EvalUnits;

                            // for each eu create ther rendering for thier objects
                            if (eus != null)
                            {
                                for (int i = 0; i < eus.Count; i++)
                                {

                                    Dictionary<Int64, List<String>> data = eus[i].NodeDebugData;

                                    // we need to flip the transformation at the end

                                    InterpolationMode interpolation = g.InterpolationMode;
                                    // The canvas transform and interpolation mode are saved, then
                                    // reset, so the icon is drawn in screen pixels at a fixed
                                    // 24x24 size whatever the zoom. Nearest-neighbour draws the
                                    // bitmap without smoothing. Both settings are restored after
                                    // this unit's entries.
                                    Matrix path = g.Transform;

                                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    g.ResetTransform();

                                    /*
                                     * Each node id points to potentialy more than one gh object as DataMatching can cause
                                     * multiple infos for each id
                                     * */
                                    Dictionary<Guid, List<String>> attach = new Dictionary<Guid, List<String>>();

                                    // Each entry's node id is resolved through the iterator graph,
                                    // then to the canvas object by instance guid; entries whose
                                    // node, object or attributes are missing are skipped.
                                    foreach (KeyValuePair<Int64, List<String>> pair in data)
                                    {
                                        IterNode node = iDoc.Graph.getNodeById(pair.Key);

                                        if (node != null)
                                        {
                                            IGH_DocumentObject gh_obj = doc.FindObject(node.GHObject.InstanceGuid, true);

                                            if (gh_obj != null)
                                            {
                                                IGH_Attributes gh_att = gh_obj.Attributes;

                                                if (gh_att != null)
                                                {

                                                    List<String> saved_att = null;
                                                    attach.TryGetValue(node.GHObject.InstanceGuid, out saved_att);

                                                    if (saved_att == null)
                                                    {
                                                        // draw the icon next to the node
                                                        RectangleF recf = gh_att.Bounds;

                                                        // Projects the object's bounds to control pixels.
                                                        // The icon's top-left sits at the object's top-left
                                                        // corner raised by 21 pixels, e.g. a projected
                                                        // corner (300,120) puts the 24x24 icon at (300,99).
                                                        Rectangle rtrans = GH_Convert.ToRectangle(canvas.Viewport.ProjectRectangle(recf));
                                                        Rectangle rloc = new Rectangle(rtrans.X, rtrans.Y - 21, 24, 24);

                                                        // draw the icon only if the object is visible on the canvas


                                                        if (canvas.ClientRectangle.IntersectsWith(rtrans))
                                                        {
                                                            // Drawn only when the projected bounds overlap the
                                                            // visible client area; the hit region below is added
                                                            // in either case.
                                                            g.DrawImage(Octopus.Properties.Resources.IterNodeBalloon, rloc);
                                                        }

                                                        AdditionalObjectData Aoda = new AdditionalObjectData(gh_obj, pair.Value);

                                                        // Unprojected back to canvas units so it can be
                                                        // compared with the canvas points given to Contains
                                                        // and RespondToMouseDown.
                                                        Aoda.Bounds = canvas.Viewport.UnprojectRectangle(rloc);

                                                        overlays.Add(Aoda);
                                                    }
                                                    else
                                                    {
                                                        saved_att.AddRange(pair.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    g.Transform = path;
                                    g.InterpolationMode = interpolation;
                                }
                            }
                        }

                        // the debug edges between the parameter nodes

                        List<ParameterWrapper> paramWrappers = comp.Propagate.Params;

                        // Edge markers are drawn with the canvas transform, which the balloon pass
                        // restores, so their coordinates are canvas units.
                        for (int i = 0; i < paramWrappers.Count; i++)
                        {
                            ParameterWrapper pw = paramWrappers[i];

                            IGH_Param param = pw.Parameter;

                            for (int j = 0; j < pw.Targets.Count; j++)
                            {
                                IGH_Param target = pw.Targets[j];

                                for (int k = 0; k < target.Sources.Count; k++)
                                {
                                    // draw the edge type symbol

                                    IGH_Param source = target.Sources[k];

                                    // Midpoint between the source's output grip and the target's
                                    // input grip, e.g. (10,20) and (110,60) give (60,40).
                                    PointF ptt = new PointF((target.Attributes.InputGrip.X + source.Attributes.OutputGrip.X) / 2f,
                                                            (target.Attributes.InputGrip.Y + source.Attributes.OutputGrip.Y) / 2f);

                                    // A 14-unit circle whose centre lies 2 units above the
                                    // midpoint; its alpha is taken from GH_Canvas.ZoomFadeLow.
                                    g.FillEllipse(new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeLow, 255, 255, 255)),
                                                            ptt.X - 7, ptt.Y - 9, 14, 14);

                                    g.DrawEllipse(new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, 40, 40, 40), 1.0f),
                                               ptt.X - 7, ptt.Y - 9, 14, 14);

                                    GraphicsPath path = IteratorComponentAttribute.createTriangle(ptt, 16, 16, true);
                                    GraphicsPath path2 = IteratorComponentAttribute.createTriangle(ptt, 0.3f, 16,16,true);

                                    g.FillPath(new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeLow, 255, 150, 0)), path);
                                    // The highlight triangle uses 55% of the marker's alpha, e.g.
                                    // 200 becomes 110 after truncation.
                                    g.FillPath(new SolidBrush(Color.FromArgb((int)(GH_Canvas.ZoomFadeLow * 0.55f ), 255, 255, 255)), path2);
                                    g.DrawPath(new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, 40, 40, 40), 1.0f), path);



                                    AugmentedEdgeOverlay aeo = new AugmentedEdgeOverlay(source, target);

                                    // The clickable region is 20 by 20 and centred on the
                                    // midpoint, slightly larger than the drawn circle.
                                    aeo.Bounds = new RectangleF(ptt.X - 10, ptt.Y - 10, 20, 20);
                                    overlays.Add(aeo);

                               }
                           }
                        }
                    }
                }
            }
        }

        public override Boolean Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }
    }
}
