/*
 * A Grasshopper canvas widget that, on every Render, rebuilds its list of hit-testable overlays
 * for each iterator component in the document. It adds an enlarged overlay around each Grasshopper
 * object that backs an iterator node. It also draws a balloon icon over objects with debug data
 * from the evaluation units, and a marker at the midpoint of each wire feeding a propagated
 * parameter's targets. Hit testing, tooltips and mouse-down handling then walk those overlays, so
 * they reflect the most recent render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Drawing2D = System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Octopus.Loop.graph;
using Octopus.Properties;
using Grasshopper.Kernel.Types;

namespace Octopus.Loop
{
    public class GH_IteratorWidget : GH_Widget
    {
        public GH_IteratorWidget()
        {
            overlays = new List<BaseOverlay>();
        }

        /// <summary>
        /// The widget claims a point when any overlay from the last render contains it; with no
        /// overlays it claims nothing.
        /// </summary>
        override public Boolean Contains(Point pt_control, PointF pt_canvas)
        {
            if (overlays == null) return false;

            for (int i = 0; i < overlays.Count; i++)
            {
                if (overlays[i].Contains(pt_control, pt_canvas))
                    return true;
            }
            return false;
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            GH_Document doc = this.Owner.Document;

            if (overlays == null) return;
            for (int i = 0; i < overlays.Count; i++)
            {
                // A default Point is passed as the control position, so only canvasPoint locates
                // the hover; every overlay that contains it gets to set up the tooltip, in list
                // order.
                if (overlays[i].Contains(new Point(), canvasPoint))
                    overlays[i].SetupTooltip(canvasPoint, e);
            }
        }

        override public string Name
        {
            get { return "Iterator"; }
        }
        override public string Description
        {
            get { return "Hi, Billy Mays here with a new fantastic product."; }
        }
        override public Bitmap Icon_24x24
        {
            get { return Octopus.Properties.Resources.IterNodeBalloon; }
        }

        protected List<BaseOverlay> overlays;

        /// <summary>
        /// Within each component, overlays are tried in the order Render added them: node frames,
        /// then debug balloons, then edge markers. The first overlay whose Bounds contain the
        /// location and that does not answer Ignore decides the response; otherwise the base widget
        /// handles the event.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            for (int i = 0; i < overlays.Count; i++)
            {
                if (overlays[i].Bounds.Contains(e.CanvasLocation))
                {
                    GH_ObjectResponse response = overlays[i].RespondToMouseDown(sender, e);
                    if (response != GH_ObjectResponse.Ignore)
                        return response;
                }
            }

            return base.RespondToMouseDown(sender, e);

        }

        /// <summary>
        /// Static, so the most recent canvas rendered by any widget instance is shared across all
        /// of them.
        /// </summary>
        public static GH_Canvas cached_canvas;
        private Boolean visible;


        override public void Render(GH_Canvas canvas)
        {
            // Overlays from the previous frame are dropped first, so an object that disappears
            // stops responding at the next render.
            overlays.Clear();
            GH_IteratorWidget.cached_canvas = canvas;
            GH_Document doc = canvas.Document;
            if (doc == null) return;

            Graphics g = canvas.Graphics;

            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                if (obj is IteratorComponent)
                {

                    IteratorComponent iter_comp = (IteratorComponent)obj;
                    IGH_Attributes attr = iter_comp.Attributes;
                    if (attr == null) continue;
                    // Components whose attributes are missing or of another type are skipped
                    // entirely, including their connection markers.
                    if (!(attr is IteratorComponentAttribute)) continue;
                    IteratorComponentAttribute iter_attr = (IteratorComponentAttribute)attr;

                    IteratorDocument iter_doc = iter_comp.Document;
                    if (iter_doc != null)
                    {
                        IterNode[] iter_nodes = iter_doc.Nodes;
                        if (iter_nodes != null)
                        {
                            for (int i = 0; i < iter_nodes.Length; i++)
                            {
                                // Nodes whose Grasshopper object cannot be found by InstanceGuid
                                // get no overlay.
                                IGH_DocumentObject obj2 = doc.FindObject(iter_nodes[i].GHObject.InstanceGuid, true);
                                if (obj2 != null)
                                {
                                    RectangleF bounds = obj2.Attributes.Bounds;
                                    // The outer bounds extend 8 units on every side: a 100 by 40
                                    // object at (10,10) yields (2,2,116,56).
                                    RectangleF bounds_expanded = new RectangleF(bounds.X - 8, bounds.Y - 8, bounds.Width + 16, bounds.Height + 16);

                                    AugmentedGHObjectOverlay aug = new AugmentedGHObjectOverlay(iter_nodes[i], obj2, bounds, bounds_expanded);

                                    overlays.Add(aug);

                                }
                            }
                        }

                        List<EvaluationUnit> euns = iter_comp.EvaluationUnits.EvalUnits;
                        if (euns != null)
                        {
                            for (int u = 0; u < euns.Count; u++)
                            {
                                Dictionary<Int64, List<String>> dict = euns[u].NodeDebugData;

                                // Balloons are drawn in screen pixels, so the current transform
                                // and interpolation mode are saved, reset to identity with
                                // nearest-neighbour sampling, and restored after each evaluation
                                // unit.
                                Drawing2D.InterpolationMode im = g.InterpolationMode;
                                Drawing2D.Matrix ctrans = g.Transform;

                                g.InterpolationMode = Drawing2D.InterpolationMode.NearestNeighbor;
                                g.ResetTransform();

                                Dictionary<Guid, List<String>> data_lists = new Dictionary<Guid, List<String>>();

                                foreach (KeyValuePair<Int64, List<String>> kvp in dict)
                                {
                                    // Debug data is keyed by node id; entries whose node or
                                    // Grasshopper object cannot be found are skipped.
                                    IterNode node = iter_doc.Graph.getNodeById(kvp.Key);
                                    if (node != null)
                                    {
                                        IGH_DocumentObject ghobject = doc.FindObject(node.GHObject.InstanceGuid, true);
                                        if (ghobject != null)
                                        {
                                            IGH_Attributes attrs = ghobject.Attributes;
                                            if (attrs != null)
                                            {
                                                List<String> data = null;

                                                data_lists.TryGetValue(node.GHObject.InstanceGuid, out data);
                                                if (data == null)
                                                {

                                                    RectangleF b = attrs.Bounds;
                                                    // The object's canvas bounds are projected to screen
                                                    // pixels, and the 24-pixel icon sits at the
                                                    // projected left edge, 21 pixels above the top: an
                                                    // object projected to (200,300) puts the icon at
                                                    // (200,279,24,24).
                                                    Rectangle proj = GH_Convert.ToRectangle(canvas.Viewport.ProjectRectangle(b));
                                                    Rectangle proj_expanded = new Rectangle(proj.X, proj.Y - 21, 24, 24);
                                                    // Only the drawing is skipped for off-screen
                                                    // objects; their overlay is still added.
                                                    if (canvas.ClientRectangle.IntersectsWith(proj))
                                                    {

                                                        g.DrawImage(Resources.IterNodeBalloon,
                                                           proj_expanded);

                                                    }

                                                    AdditionalObjectData add = new AdditionalObjectData(ghobject, kvp.Value);
                                                    // The icon rectangle is converted back to canvas
                                                    // coordinates so the overlay can be hit-tested
                                                    // against canvas locations like the other overlays.
                                                    add.Bounds = canvas.Viewport.UnprojectRectangle(proj_expanded);
                                                    overlays.Add(add);
                                                }
                                                else
                                                {
                                                    data.AddRange(kvp.Value);
                                                }

                                            }

                                        }
                                    }

                                }

                                // Restoring here means the connection markers below draw with the
                                // canvas transform again, in canvas units.
                                g.Transform = ctrans;
                                g.InterpolationMode = im;
                            }
                        }

                    }


                    // connections

                    List<ParameterWrapper> iter_parameters = iter_comp.Propagate.Params;
                    // This block runs even when the component has no iterator document.
                    for (int a = 0; a < iter_parameters.Count; a++)
                    {
                        ParameterWrapper param = iter_parameters[a];


                        for (int i = 0; i < param.Targets.Count; i++)
                        {
                            IGH_Param targ = param.Targets[i];
                            PointF p0 = new PointF(targ.Attributes.Bounds.Left, targ.Attributes.Bounds.Top + .5f * targ.Attributes.Bounds.Height);

                            for (int j = 0; j < targ.Sources.Count; j++)
                            {
                                IGH_Param sourc = targ.Sources[j];
                                // Each source wire of each target gets its own marker, halfway
                                // between the source output grip and the target input grip: grips
                                // (0,0) and (100,40) give (50,20).
                                PointF mid = new PointF((targ.Attributes.InputGrip.X + sourc.Attributes.OutputGrip.X) / 2,
                                    (targ.Attributes.InputGrip.Y + sourc.Attributes.OutputGrip.Y) / 2);
                                PointF p1 = new PointF(sourc.Attributes.Bounds.Right, sourc.Attributes.Bounds.Top + .5f * sourc.Attributes.Bounds.Height);

                                // The circle is 14 wide and centred at (mid.X, mid.Y - 2). All
                                // alphas follow GH_Canvas.ZoomFadeLow, so markers fade with the
                                // canvas zoom; the lower triangle uses 55% of that alpha.
                                g.FillEllipse(new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeLow, 255, 255, 255)),
                                        mid.X - 7, mid.Y - 9, 14, 14);
                                g.DrawEllipse(new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, 40, 40, 40), 1f),
                                  mid.X - 7, mid.Y - 9, 14, 14);

                                Drawing2D.GraphicsPath grp_up = IteratorComponentAttribute.createTriangle(mid, 16, 16, true);
                                Drawing2D.GraphicsPath grp_down = IteratorComponentAttribute.createTriangle(mid, .3f, 16, 16, true);

                                g.FillPath(new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeLow, 255, 150, 000)), grp_up);
                                g.FillPath(new SolidBrush(Color.FromArgb((int)(GH_Canvas.ZoomFadeLow * .55f), 255, 255, 255)), grp_down);

                                g.DrawPath(new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, 40, 40, 40), 1f), grp_up);

                                AugmentedEdgeOverlay aoe = new AugmentedEdgeOverlay(sourc, targ);
                                // The clickable area is a 20-unit square centred on the midpoint,
                                // slightly larger than the drawn circle.
                                aoe.Bounds = new RectangleF(mid.X - 10, mid.Y - 10, 20, 20);
                                overlays.Add(aoe);
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Visibility is only stored here; Render itself does not check it.
        /// </summary>
        public override Boolean Visible
        {
            get { return this.visible; }
            set
            {
                this.visible = value;
            }
        }



    }
}
