/*
 * Grasshopper canvas widget that draws iterator markers on each render and rebuilds the overlays
 * used for hit testing, tooltips and clicks. For each IteratorComponent with
 * IteratorComponentAttribute, it adds a margin overlay around every iterator node's object. It
 * also draws a balloon above objects that have debug messages from an evaluation unit, and a
 * marker at the midpoint of each wire into a propagated parameter's target. Contains, SetupTooltip
 * and RespondToMouseDown consult only the overlays from the last render.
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
using Grasshopper.GUI.Widgets;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class GH_IteratorWidget : GH_Widget
    {
        /// <summary>
        /// Static, so every widget instance shares the last canvas passed to Render, replaced on
        /// each render.
        /// </summary>
        public static GH_Canvas cached_canvas;
        protected List<BaseOverlay> overlays;
        private bool visible;

        public GH_IteratorWidget()
        {
            overlays = new List<BaseOverlay>();
        }

        /// <summary>
        /// True when any overlay from the last render contains the canvas point; false when there
        /// are none.
        /// </summary>
        public override bool Contains(Point pt_control, PointF pt_canvas)
        {
            if (this.overlays == null)
            {
                return false;
            }

            for (int i = 0; i < overlays.Count; i++)
            {
                if (this.overlays[i].Contains(pt_control, pt_canvas))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each overlay that contains the point writes to the same event args in list order, so a
        /// later overlay overwrites Title and Text. A dummy control point is passed because every
        /// overlay class here tests only the canvas point.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            var doc = this.Owner.Document;

            if (this.overlays == null)
            {
                return;
            }

            for (int i = 0; i < this.overlays.Count; i++)
            {
                if (this.overlays[i].Contains(new Point(0, 0), canvasPoint))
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
        /// Tests each overlay's Bounds rather than Contains. Bounds is set for balloon and wire
        /// overlays but left empty for node overlays, so node overlays never get clicks here. The
        /// first response other than Ignore wins; otherwise the base widget handles the click.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            for (int i = 0; i < this.overlays.Count; i++)
            {
                if (this.overlays[i].Bounds.Contains(e.CanvasLocation))
                {
                    GH_ObjectResponse response = overlays[i].RespondToMouseDown(sender, e);
                    if (response != GH_ObjectResponse.Ignore)
                    {
                        return response;
                    }
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override void Render(GH_Canvas canvas)
        {
            // Overlays are rebuilt from scratch every render, so hit tests between renders use
            // this frame's geometry.
            overlays.Clear();
            GH_IteratorWidget.cached_canvas = canvas;

            GH_Document doc = canvas.Document;
            if (doc == null)
                return;

            Graphics graphics = canvas.Graphics;

            foreach (IGH_DocumentObject temp in doc.Objects)
            {
                if (!(temp is IteratorComponent))
                    continue;

                
                IteratorComponent iterator = (IteratorComponent)temp;
                IGH_Attributes o = iterator.Attributes;
                // A component with any other attributes is skipped entirely, including its wire
                // markers.
                if (o == null || !(o is IteratorComponentAttribute))
                {
                    continue;
                }
                IteratorComponentAttribute attr = (IteratorComponentAttribute)o;
                GH_Document gh_doc = canvas.Document;


                if (iterator.Document != null)
                {
                    var nodes = iterator.Document.Nodes;
                    if (nodes != null)
                    {
                        for (int i = 0; i < nodes.Length; i++)
                        {

                            // Each iterator node is looked up by its Grasshopper instance Guid; a
                            // node whose object is no longer in the document is skipped.
                            IGH_DocumentObject id_obj = gh_doc.FindObject(nodes[i].GHObject.InstanceGuid, true);

                            if (id_obj == null)
                                continue;

                            RectangleF r = id_obj.Attributes.Bounds;
                            // Adds an 8-unit margin on every side: an object at (10, 20) sized 100
                            // by 40 gets an outer rectangle at (2, 12) sized 116 by 56.
                            RectangleF ext_r = new RectangleF(r.X - 8, r.Y - 8, r.Width + 16, r.Height + 16);

                            AugmentedGHObjectOverlay overlay = new AugmentedGHObjectOverlay(nodes[i], id_obj, r, ext_r);

                            overlays.Add(overlay);
                        }
                    }



                    var evalUnits = iterator.EvaluationUnits.EvalUnits;

                    if (evalUnits != null)
                    {
                        for (int i = 0; i < evalUnits.Count; i++)
                        {
                            Dictionary<long, List<String>> debug_data = evalUnits[i].NodeDebugData;

                            // Saves the interpolation mode and transform, then resets the
                            // transform so the balloon is drawn in control pixels at native size.
                            // NearestNeighbor avoids smoothing the icon. Both settings are
                            // restored after this unit's messages.
                            InterpolationMode origM = graphics.InterpolationMode;
                            Matrix origT = graphics.Transform;
                            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                            graphics.ResetTransform();
                            Dictionary<Guid, List<String>> drawnAugm = new Dictionary<Guid, List<String>>();
                            foreach (long pair_key in debug_data.Keys)
                            {
                                // Debug entries are keyed by node id. An id that no longer
                                // resolves to a graph node, document object or attributes is
                                // skipped.
                                var nd_key = iterator.Document.Graph.getNodeById(pair_key);

                                if (nd_key == null)
                                    continue;
                                IGH_DocumentObject ob = gh_doc.FindObject(nd_key.GHObject.InstanceGuid, true);
                                if (ob == null)
                                    continue;
                                IGH_Attributes attributes = ob.Attributes;
                                if (attributes == null)
                                    continue;

                                List<String> data = null;
                                drawnAugm.TryGetValue(nd_key.GHObject.InstanceGuid, out data);
                                if (data == null)
                                {
                                    RectangleF r = attributes.Bounds;
                                    // The object's bounds are projected to control pixels. The 24
                                    // by 24 balloon sits 21 pixels above the top-left corner, so
                                    // an object whose top-left is at (200, 100) gets a balloon
                                    // spanning (200, 79) to (224, 103).
                                    Rectangle test = GH_Convert.ToRectangle(canvas.Viewport.ProjectRectangle(r));
                                    Rectangle Balloon = new Rectangle(test.X, test.Y - 21, 24, 24);
                                    // The icon is drawn only when the object is on screen, but its
                                    // overlay is added either way.
                                    if (canvas.ClientRectangle.IntersectsWith(test))
                                    {
                                        graphics.DrawImage(Octopus.Properties.Resources.IterNodeBalloon, Balloon);
                                    }
                                    AdditionalObjectData overlay = new AdditionalObjectData(ob, debug_data[pair_key]);
                                    // The balloon is unprojected back to canvas units so the
                                    // canvas-space hit tests match the drawn icon.
                                    overlay.Bounds = canvas.Viewport.UnprojectRectangle(Balloon);

                                    overlays.Add(overlay);
                                }
                                else
                                {
                                    data.AddRange(debug_data[pair_key]);
                                }
                            }
                            graphics.Transform = origT;
                            graphics.InterpolationMode = origM;
                        }
                    }
                }

                // For each propagated parameter, every source wire into each of its targets gets a
                // marker at the midpoint between the target's input grip and the source's output
                // grip.
                List<ParameterWrapper> wrapers = iterator.Propagate.Params;
                for (int i = 0; i < wrapers.Count; i++)
                {
                    ParameterWrapper pw = wrapers[i];
                    IGH_Param GHParam = pw.Parameter;

                    for (int j = 0; j < pw.Targets.Count; j++)
                    {
                        IGH_Param target = (IGH_Param)pw.Targets[j];
                        PointF inGrip = new PointF(target.Attributes.Bounds.Left, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);

                        for (int k = 0; k < target.Sources.Count; k++)
                        {
                            IGH_Param source = (IGH_Param)target.Sources[k];
                            PointF pt = new PointF((target.Attributes.InputGrip.X + source.Attributes.OutputGrip.X) / 2, (target.Attributes.InputGrip.Y + source.Attributes.OutputGrip.Y) / 2);
                            PointF outGrip = new PointF(source.Attributes.Bounds.Right, source.Attributes.Bounds.Top + 0.5f * source.Attributes.Bounds.Height);

                            // The 14-unit circle is centred 2 units above the midpoint (pt.Y - 9 +
                            // 7). Every fill and outline takes its alpha from
                            // GH_Canvas.ZoomFadeLow; the inner highlight uses 55 percent of it.
                            graphics.FillEllipse(new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeLow, 255, 255, 255)), pt.X - 7, pt.Y - 9, 14, 14);
                            graphics.DrawEllipse(new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, 40, 40, 40), 1.0f), pt.X - 7, pt.Y - 9, 14, 14);

                            GraphicsPath triangle = IteratorComponentAttribute.createTriangle(pt, 16, 16, true);
                            GraphicsPath trianguled = IteratorComponentAttribute.createTriangle(pt, 0.3f, 16, 16, true);
                            graphics.FillPath(new SolidBrush(Color.FromArgb(GH_Canvas.ZoomFadeLow, 255, 150, 0)), triangle);
                            graphics.FillPath(new SolidBrush(Color.FromArgb((int)(GH_Canvas.ZoomFadeLow*0.55f), 255, 255, 255)), trianguled);
                            graphics.DrawPath(new Pen(Color.FromArgb(GH_Canvas.ZoomFadeLow, 40, 40, 40),1f), triangle);


                            
                            AugmentedEdgeOverlay augment = new AugmentedEdgeOverlay(source, target);
                            // A 20 by 20 hit area centred on the midpoint, a little larger than
                            // the circle, carries the connection tooltip.
                            augment.Bounds = new RectangleF(pt.X - 10, pt.Y - 10, 20, 20);

                            overlays.Add(augment);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A plain stored flag; Render does not read it.
        /// </summary>
        public override bool Visible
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
