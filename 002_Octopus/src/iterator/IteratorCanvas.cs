/*
 * A WinForms control that draws an iterator document under a pannable, zoomable camera and turns
 * mouse and key input into edits. Painting draws the background, surrogates, nodes and wires in
 * camera space, then the active interaction, then the side parameter panels in screen space. Mouse
 * down picks a gesture by hit order: active interaction, side panels, parameter grip, node, wire,
 * else a CanvasInteraction. The chosen Interaction then gets moves, keys and render calls until
 * mouse up clears it. Selection lives in two lists whose items' Selected flags the select helpers
 * keep in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using iterator.graph;
using iterator.grasshopper_native;
using Rhino;

namespace iterator
{
    public class IteratorCanvas : Control
    {
        /// <summary>
        /// Layer passes for a layout render; render and drawObjects call them in a fixed order so
        /// later passes paint over earlier ones.
        /// </summary>
        public enum Render_Channel
        {
            FIRST = 0,
            OBJECTS = 1,
            WIRES = 2,
            NODEBOT = 3,
            NODETOP = 4
        }

        private Camera active_camera;
        /// <summary>
        /// Set on mouse down and cleared on mouse up; while non-null it takes all mouse, wheel and
        /// key input and draws above the objects.
        /// </summary>
        private Interaction active_interaction;
        private IteratorDocument active_document;

        /// <summary>
        /// Input and output parameter panels, rebuilt from the document and re-laid out on resize
        /// and camera change.
        /// </summary>
        private IteratorCanvasSections areas;

        /// <summary>
        /// When true, wires are drawn from the document's edge list; when false, each node layout
        /// draws its wires itself on the WIRES pass.
        /// </summary>
        private bool augment_grasshopper_wires = true;
        private List<IteratorObjectLayout> selected_objects;
        private List<EdgeLayout> selected_wires;
        private CMTimer ctx_timer;
        /// <summary>
        /// Wire highlighted by hover; cleared and recomputed on each move while no interaction is
        /// active.
        /// </summary>
        private IterEdge active_highlight;

        public IteratorCanvas()
        {
            active_camera = new Camera();
            active_camera.Changed += active_camera_Changed;

            // Custom painting with double buffering, so every frame is drawn by OnPaint without
            // flicker.
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);


            areas = new IteratorCanvasSections(this);

            augment_grasshopper_wires = true;

            this.Resize += IteratorCanvas_Resize;
            selected_objects = new List<IteratorObjectLayout>();
            selected_wires = new List<EdgeLayout>();


            ctx_timer = new CMTimer();
            ctx_timer.Elapsed += ctx_timer_Elapsed;
        }

        
        protected void ctx_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            RhinoApp.WriteLine("SHOW");
        }
        


        /// <summary>
        /// Returns the live list, not a copy; a node drag moves exactly these layouts.
        /// </summary>
        public List<iterator.IteratorObjectLayout> SelectedObjects {
            get
            {
                return this.selected_objects;
            }
        }


        public List<iterator.graph.EdgeLayout> SelectedWires
        {
            get
            {
                return this.selected_wires;
            }
        }
        /// <summary>
        /// Unflags the old selection, flags the new one and keeps the caller's list itself, so
        /// later changes to that list change the selection.
        /// </summary>
        public void select(List<IteratorObjectLayout> nodes)
        {
            foreach (var lay in selected_objects)
            {
                lay.Selected = false;
            }
            foreach (var lay in nodes)
            {
                lay.Selected = true;
            }
            selected_objects = nodes;
        }
        public void selectWires(List<EdgeLayout> wires)
        {
            foreach (var lay in selected_wires)
            {
                lay.Selected = false;
            }
            foreach (var lay in wires)
            {
                lay.Selected = true;
            }
            selected_wires = wires;
        }
        /// <summary>
        /// Only items flagged Selected are unflagged and removed; others in objs are ignored.
        /// </summary>
        public void deselect(List<IteratorObjectLayout> objs)
        {
            foreach (var lay in objs)
            {
                if (lay.Selected)
                {
                    lay.Selected = false;
                    selected_objects.Remove(lay);
                }
            }
        }
        /// <summary>
        /// Unflags and empties both lists in place, so any holder of these list references sees
        /// them empty.
        /// </summary>
        public void clearSelection()
        {
            foreach (var lay in selected_objects)
            {
                lay.Selected = false;
            }
            selected_objects.Clear();
            foreach (var lay in selected_wires)
            {
                lay.Selected = false;
            }
            selected_wires.Clear();
        }
        /// <summary>
        /// All old flags are cleared before the flips. Example: with A selected and objs = [A, B],
        /// A is cleared then flipped back on and B flipped on, so the new selection is [A, B],
        /// while old items not in objs end deselected.
        /// </summary>
        public void toggleSelect(List<IteratorObjectLayout> objs)
        {
            List<IteratorObjectLayout> lst = new List<IteratorObjectLayout>();
            foreach (var lay in selected_objects)
            {
                lay.Selected = false;
            }
            foreach (var lay in objs)
            {
                lay.Selected = !lay.Selected;
                if (lay.Selected) lst.Add(lay);
            }
            selected_objects = lst;
        }


        public event CameraChangedEventHandler CameraChanged;

         /// <summary>
         /// The object events are raised in camera space around the node pass, the interface events
         /// in screen space around the panel pass, each with EventArgs.Empty.
         /// </summary>
         public event CanvasRenderHandler PreRenderObject;
        public event CanvasRenderHandler PostRenderObject;
        public event CanvasRenderHandler PreRenderInterface;
        public event CanvasRenderHandler PostRenderInterface;

        public Interaction ActiveInteraction
        {
            get { return active_interaction; }
            set { active_interaction = value; }
        }

        private void active_camera_Changed(object sender, EventArgs e)
        {
            if (CameraChanged != null) CameraChanged(sender, e);

            // The side panels are re-laid out on every camera change as well as on control resize.
            areas.onResize(this);
        }

        public IteratorDocument ActiveDocument
        {
            get { return active_document; }
            set
            {
                active_document = value;
                // Rebuilds the side panels from the new document; a null document leaves them
                // empty.
                areas.setParameters(active_document);
            }
        }


        public Camera ActiveCamera
        {
            get { return this.active_camera; }
            set
            {
                // Moves the Changed subscription to the new camera so the old one no longer drives
                // this canvas.
                active_camera.Changed -= active_camera_Changed;
                active_camera = value; // must be a : Camera
                active_camera.Changed += active_camera_Changed;
            }
        }


        private void IteratorCanvas_Resize(object sender, EventArgs e)
        {
            areas.onResize(this);
            

            // Keeps the camera viewport equal to the control's client size.
            active_camera.ViewportBounds = new RectangleF(0, 0, Width, Height);
        }

        public Camera getActiveCamera()
        {
            return active_camera;
        }


        /// <summary>
        /// Camera-space layers come first, in the order panel wires, surrogate wires, nodes and
        /// edges, surrogate objects, interaction overlay. The transform is then popped so the
        /// panels, drawn on the FIRST channel, land in screen pixels.
        /// </summary>
        public void render(Graphics g)
        {
            active_camera.pushTransform(g);
            drawBackground(g);


            areas.render(new IterCanvasRenderArgs(this, null, g, Render_Channel.WIRES));
            
            // Surrogate wires are drawn before nodes and surrogate objects after them.
            for (int i = 0; active_document != null && i < active_document.Surrogates.Count; i++)
            {
                active_document.Surrogates[i].Layout.render(new IterCanvasRenderArgs(this, null, g, Render_Channel.WIRES));
            }
            // draw objects
            if (PreRenderObject != null)
            {
                PreRenderObject(this, EventArgs.Empty);
            }
            // An exception while drawing nodes is written to the Rhino command line and swallowed,
            // so the rest of the frame still draws and the camera transform is still popped.
            try
            {

                drawObjects(g);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.Message);
            }
            for (int i = 0; active_document != null && i < active_document.Surrogates.Count; i++)
            {
                active_document.Surrogates[i].Layout.render(new IterCanvasRenderArgs(this, null, g, Render_Channel.OBJECTS));
            }
            // draw ui
            if (PostRenderObject != null)
            {
                PostRenderObject(this, EventArgs.Empty);
            }

            if (active_interaction != null) active_interaction.onRender(this, g);
            active_camera.popTransform(g);

            if (PreRenderInterface != null)
            {
                PreRenderInterface(this, EventArgs.Empty);
            }
            areas.render(new IterCanvasRenderArgs(this, null, g, Render_Channel.FIRST));
            
            if (PostRenderInterface != null)
            {
                PostRenderInterface(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fills the visible region, then draws a grid every 100 canvas units whose opacity and pen
        /// width follow the zoom.
        /// </summary>
        private void drawBackground(Graphics g)
        {
            var viz = active_camera.VisibleRegion;
            g.FillRectangle(new SolidBrush(Color.FromArgb(168,153,168)),viz.X, viz.Y, viz.Width, viz.Height);

            var cy = 100f;
            var cx = 100f;

            // Nothing is drawn at zoom 0.5 or below. Example: zoom 0.75 gives alpha (0.75 - 0.5) *
            // 255 = 63 and a pen 0.75 wide.
            var alpha = active_camera.zoom;
            if (alpha > 1.0f) alpha = 1.0f;
            if (alpha <= 0.5) return;
            var pen = new Pen(new SolidBrush(Color.FromArgb((int) ((alpha - 0.5f)*255), 0, 0, 0)),
                alpha);

            var dy = 0f;
            var pana = 0f;
            // Four loops step outward from the origin, left, right, up and down; the decrement or
            // increment sits in the last argument, so both ends of each line use the index before
            // it changes.
            while (pana > viz.Left/cx)
                g.DrawLine(pen, pana*cx, viz.Top, pana--*cx, viz.Bottom);
            pana = 0;
            while (pana < viz.Right/cx)
                g.DrawLine(pen, pana*cx, viz.Top, pana++*cx, viz.Bottom);
            while (dy > viz.Top/cx)
                g.DrawLine(pen, viz.Left, dy*cx, viz.Right, dy--*cx);
            dy = 0;
            while (dy < viz.Bottom/cx)
                g.DrawLine(pen, viz.Left, dy*cx, viz.Right, dy++*cx);
        }

        /// <summary>
        /// Each pass runs over every node before the next starts: FIRST, NODEBOT, wires, then
        /// OBJECTS, so every node's OBJECTS layer is drawn after all wires.
        /// </summary>
        private void drawObjects(Graphics g)
        {
            if (active_document == null) return;
            var nds = active_document.Nodes;

            if (nds == null) return;
            // Without a renderer from GHRessources nothing is drawn and a message is written.
            var rend = GHRessources.getRenderer();
            if (rend == null)
            {
                RhinoApp.WriteLine("Could not get renderer for current version."); return;
            }

            // prepareRender and finishRender bracket all passes; the early returns above skip
            // both.
            rend.prepareRender(new IterCanvasRenderArgs(this, rend, g, Render_Channel.FIRST));
            for (var i = 0; i < nds.Length; i++)
            {
                nds[i].Layout.render(new IterCanvasRenderArgs(this, rend, g, Render_Channel.FIRST));
            }

            for (var i = 0; i < nds.Length; i++)
            {
                nds[i].Layout.render(new IterCanvasRenderArgs(this, rend, g, Render_Channel.NODEBOT));
            }

            if (augment_grasshopper_wires)
            {
                var wires = active_document.Edges;
                // Edge layouts are drawn in two passes, all WIRES and then all OBJECTS.
                for (var i = 0; i < wires.Count; i++) wires[i].Layout.render(new IterCanvasRenderArgs(this, rend, g, Render_Channel.WIRES));
                for (var i = 0; i < wires.Count; i++)
                    wires[i].Layout.render(new IterCanvasRenderArgs(this, rend, g, Render_Channel.OBJECTS));
            }
            else
            {
                for (var i = 0; i < nds.Length; i++)
                {
                    nds[i].Layout.render(new IterCanvasRenderArgs(this, rend, g, Render_Channel.WIRES));
                }
            }
            for (var i = 0; i < nds.Length; i++)
            {
                nds[i].Layout.render(new IterCanvasRenderArgs(this, rend, g, Render_Channel.OBJECTS));
            }
            rend.finishRender();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Antialiasing for shapes and text is set on every paint before render.
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            render(g);
        }

        /// <summary>
        /// With no interaction active, the wheel scales zoom by 0.9 or 1/0.9 and translates the
        /// camera by the matching fraction of the vector from cursor to camera position. Example:
        /// camera (100, 50) and cursor (300, 250) give v = (-200, -200); scrolling down translates
        /// by about (20, 20).
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (active_interaction != null)
            {
                active_interaction.onMouseWheel(this, e);
            }
            else
            {
                PointF test = active_camera.getPointOnCanvas(e.Location);
                PointF campunto = active_camera.position;

                float v1 = campunto.X - (float)e.Location.X;
                float v2 = campunto.Y - (float)e.Location.Y;
                if (e.Delta < 0)
                {

                    active_camera.setZoom(active_camera.zoom * 0.9f);
                    active_camera.translate(v1 * -0.100000024f, v2 * -0.100000024f);
                }
                else if (e.Delta > 0)
                {
                    active_camera.setZoom(active_camera.zoom * 1.1111112f);
                    active_camera.translate(v1 * 0.11111114f, v2 * 0.11111114f);
                }

                Invalidate();
                Update();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (active_interaction != null)
            {

                active_interaction.onMouseDown(this, e);
                return;
            }
   

            // The panels live in screen pixels, so they are tested with the raw mouse location
            // before it is converted to canvas coordinates.
            if (areas != null && areas.inside(e.Location))
            {
                if (areas.onMouseDown(this, e))
                {
                    return;
                }
            }

          

            // no interface elements took input
            // keep handling that event
            // use a document instance
            if (active_document != null)
            {

                // get a mouse position converted on canvas
                var pt = active_camera.getPointOnCanvas(e.Location);

                // check for parameters first
                IterParameter param = active_document.FindParameter(pt, 10f, IteratorDocument.PARAM_SIDE.INOUT);
                // Only the left button starts a wire drag; other buttons go on to the node and
                // wire tests.
                if (param != null && e.Button == MouseButtons.Left)
                {
                    if (param is NodeParameter)
                    {
                        // A node parameter drags as from an output exactly when its type is
                        // Output.
                        active_interaction = new DragConnectionInteraction(this, param,
                            param.ParameterType == IterParameter.ParamType.Output);
                        return;
                    }
                    else
                    {
                        if (param is SurrogateParameter)
                        {
                            // Surrogate grips always drag as from an input, so the search looks
                            // for outputs; other parameters count as output-side when their type
                            // is Propagate.
                            active_interaction = new DragConnectionInteraction(this, param, false);
                        }
                        else
                        {
                            active_interaction = new DragConnectionInteraction(this, param,
                                param.ParameterType == IterParameter.ParamType.Propagate);
                        }
                        return;
                    }
                }

                // if nothing was hit, then check for objects
                IteratorObjectLayout node = active_document.FindObjectAtPoint(pt);
                if (node != null && e.Button == MouseButtons.Left)
                {
                    // Pressing a node that is already selected drags the whole selection;
                    // otherwise the selection is first replaced by that node alone.
                    if (node.Selected)
                    {
                        active_interaction = new DragObjectInteraction(this, selected_objects, e.Location);
                        return;
                    }
                    var lst = new List<IteratorObjectLayout>();
                    lst.Add(node);
                    select(lst);
                    active_interaction = new DragObjectInteraction(this, selected_objects, e.Location);
                    return;
                }

                // Clicking a wire with any button selects it alone and starts no interaction.
                var wire = active_document.FindWireAtPoint(pt, 10f);
                if (wire != null)
                {
                    var lst = new List<EdgeLayout>();
                    lst.Add(wire.Layout);
                    selectWires(lst);
                    Invalidate();
                    Update();
                    return;
                }
            }
            // no interface or document objects took input
            // probably wants to pan or rubberband
            active_interaction = new CanvasInteraction(this, e);
        }


        /// <summary>
        /// The interaction is dropped right after its onMouseUp, so each gesture ends at the next
        /// release.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (active_interaction != null) active_interaction.onMouseUp(this, e);
            active_interaction = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {

            bool repaint = false;
            if (active_interaction != null)
            {
                ctx_timer.stop();
                active_interaction.onMouseMove(this, e);
            }
            else if (active_document != null)
            {
                var pt = active_camera.getPointOnCanvas(e.Location);
                // Any previous highlight is cleared first, so at most one wire is highlighted, and
                // only when no parameter grip is under the cursor.
                if (active_highlight != null)
                {
                    active_highlight.Layout.Highlight = false;
                    active_highlight = null;
                    repaint = true;
                }
                // check for parameters first
                IterParameter param = active_document.FindParameter(pt, 10f, IteratorDocument.PARAM_SIDE.INOUT);
                if (param == null)
                {

                    var wire = active_document.FindWireAtPoint(pt, 10f);
                    if (wire != null)
                    {
                        active_highlight = wire;
                        active_highlight.Layout.Highlight = true;
                        repaint = true;
                    }
                }

                // Repaints only when a highlight was cleared or set, not on every idle move.
                if (repaint)
                {
                    Invalidate();
                    Update();
                }
            }
            
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While a gesture is active, keys go only to it.
            if (active_interaction != null)
            {
                active_interaction.onKeyDown(this, e);
            }
            else
            {
                if (e.KeyCode == Keys.Delete)
                {
                    var lst = new List<IteratorObject>();
                    for (var i = 0; i < selected_objects.Count; i++) lst.Add(selected_objects[i].Owner);
                    Invalidate();
                    Update();
                }
            }
        }
        


        /// <summary>
        /// Inverts RGB and keeps alpha; example: (255, 200, 10, 0) becomes (255, 55, 245, 255).
        /// </summary>
        public static Color getInverseColor(Color color)
        {
            return Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }

        /// <summary>
        /// Cubic bezier whose control points sit 50 units off each end horizontally: rightward from
        /// pt1 and leftward into pt2 when from_out, mirrored otherwise.
        /// </summary>
        public static GraphicsPath draw_wire(PointF pt1, PointF pt2, bool from_out)
        {
            GraphicsPath gp = new GraphicsPath();

            if (from_out)
            {
                gp.AddBezier(pt1, new PointF(pt1.X + 50, pt1.Y), new PointF(pt2.X - 50, pt2.Y), pt2);
            }
            else
            {
                gp.AddBezier(pt1, new PointF(pt1.X - 50, pt1.Y), new PointF(pt2.X + 50, pt2.Y), pt2);
            }

            return gp;
        }

        /// <summary>
        /// Builds a two-color gradient pen over the box spanned by the points. The coordinates are
        /// sorted so the box has positive size, zero spans become 1 so the brush rectangle is never
        /// empty, and the longer span sets the gradient direction.
        /// </summary>
        public static Pen getWirePen(PointF pt1, PointF pt2, Color c1, Color c2, float thick)
        {
            PointF p1 = pt1, p2 = pt2;

            bool x_inv = false, y_inv = false;
            float x1 = p1.X, y1 = p1.Y, x2 = p2.X, y2 = p2.Y;
            if (x1 > x2)
            {
                float t = x1;
                x1 = x2;
                x2 = t;
                x_inv = true;
            }
            if (y1 > y2)
            {
                float t = y1;
                y1 = y2;
                y2 = t;
                y_inv = true;
            }

            float dx = x2 - x1, dy = y2 - y1;
            if (dx == 0) dx = 1f;
            if (dy == 0) dy = 1f;

            // Pads by 15 on each side: along x only when the points run right to left and x is the
            // longer span, otherwise along y when y is at least as long.
            if (x_inv && dx >= dy)
            {
                x1 -= 15;
                x2 += 15;
                dx = dx + 30;
            }
            else if (dy >= dx)
            {
                y1 -= 15;
                y2 += 15;
                dy = dy + 30;
            }

            Color cx_1 = c1;
            Color cx_2 = c2;

            // Example: pt1 (100, 0) and pt2 (0, 10) set x_inv, and dx 100 beats dy 10. So x is
            // padded to -15..115, the colors swap, and the horizontal gradient starts with c2 on
            // the left, where pt2 lies.
            if (y_inv)
            {

                if (x_inv || dx < dy)
                {
                    Color cTemp = cx_1;
                    cx_1 = cx_2;
                    cx_2 = cTemp;
                }
            }
            else
            {
                if (x_inv && dx > dy)
                {
                    Color cTemp = cx_1;
                    cx_1 = cx_2;
                    cx_2 = cTemp;
                }
            }

            LinearGradientMode gv;
            if (dx >= dy)
            {
                gv = LinearGradientMode.Horizontal;
            }
            else
            {
                gv = LinearGradientMode.Vertical;
            }
            return new Pen(new LinearGradientBrush(new RectangleF(x1, y1, dx, dy),
                    cx_1, cx_2, gv), thick);
        }

        /// <summary>
        /// Traces four quarter arcs clockwise from the top-left corner and closes the figure;
        /// CornerRadius is passed as the arc's bounding size, so the drawn corner radius is half of
        /// it.
        /// </summary>
        public static GraphicsPath getRoundRectangle(Rectangle Bounds,
            int CornerRadius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(Bounds.X, Bounds.Y,
                            CornerRadius, CornerRadius, 180, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius,
                            Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius,
                            Bounds.Y + Bounds.Height - CornerRadius,
                            CornerRadius, CornerRadius, 0, 90);
            path.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius,
                            CornerRadius, CornerRadius, 90, 90);
            path.CloseAllFigures();
            return path;
        }
        /// <summary>
        /// Same outline as getRoundRectangle, built from float bounds.
        /// </summary>
        public static GraphicsPath getRoundRectangleF(RectangleF Bounds,
            int CornerRadius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(Bounds.X, Bounds.Y,
                            CornerRadius, CornerRadius, 180, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius,
                            Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius,
                            Bounds.Y + Bounds.Height - CornerRadius,
                            CornerRadius, CornerRadius, 0, 90);
            path.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius,
                            CornerRadius, CornerRadius, 90, 90);
            path.CloseAllFigures();
            return path;
        }
    }
}
