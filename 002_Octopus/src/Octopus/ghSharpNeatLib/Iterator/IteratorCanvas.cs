/*
 * Windows Forms control that draws an iterator document through a pan-and-zoom camera and turns
 * mouse and key input into selection changes or gestures. Each paint runs render, which pushes the
 * camera transform, draws the grid, margin wires, surrogates and document nodes and edges in a
 * fixed layer order, then pops the transform and draws the parameter margins in control pixels.
 * Input goes first to the active Interaction if there is one. Otherwise a press hit-tests the
 * margins, then the document's parameters, objects and wires to pick or start a gesture, and every
 * mouse release ends it. Selection is kept both as lists here and as Selected flags on the
 * layouts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Octopus.ghSharpNeatLib.Iterator.grasshopper_native;
using Octopus.ghSharpNeatLib.Iterator.graph;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class IteratorCanvas : Control
    {
        /// <summary>
        /// Layers a layout can be asked to draw; render and drawObjects call layouts once per
        /// channel in a fixed sequence, so that call sequence, not the enum order, decides what
        /// ends up on top.
        /// </summary>
        public enum Render_Channel
        {
            FIRST,          // first engaged
            OBJECTS,        // drawn on top of links
            WIRES,          // links
            NODEBOT,        // bottom layer of node
            NODETOP,        // top layer of node
        }

        // active camera transformation
        private Camera active_camera;

        // active parameter canvases
        private IteratorCanvasSections areas;

        // active interaction on this control
        private Interaction active_interaction;

        // active document we are rendering from
        private IteratorDocument active_document;

        // should the control render the grasshopper wires ?
        private bool augment_grasshopper_wires;

        // selected objects on this control
        private List<IteratorObjectLayout> selected_objects;
        /// <summary>
        /// Wires picked by clicking, kept apart from objects, so a wire click leaves the object
        /// selection as it is and clearSelection empties both.
        /// </summary>
        private List<EdgeLayout> selected_wires;

        // events

        public event CameraChangedEventHandler CameraChanged;
        /// <summary>
        /// Raised during render just before and just after the document objects are drawn, while
        /// the camera transform is still applied.
        /// </summary>
        public event CanvasRenderHandler PreRenderObject;
        public event CanvasRenderHandler PostRenderObject;
        /// <summary>
        /// Raised around the margin drawing, after the camera transform has been popped, so
        /// handlers draw in control pixels.
        /// </summary>
        public event CanvasRenderHandler PreRenderInterface;
        public event CanvasRenderHandler PostRenderInterface;

        // constructor

        public IteratorCanvas()
        {
            // The canvas subscribes to its own camera, so any pan or zoom is reported through
            // CameraChanged and re-lays out the margins.
            this.active_camera = new Camera();
            this.active_camera.Changed += new CameraChangedEventHandler(active_camera_Changed);

            // User painting into an optimized double buffer, with all painting done in WM_PAINT,
            // lets render redraw the whole control each time without a separate background erase.
            this.SetStyle(
                   ControlStyles.UserPaint |
                   ControlStyles.AllPaintingInWmPaint |
                   ControlStyles.OptimizedDoubleBuffer,
                   true);

            // The margins start empty; setting ActiveDocument fills them.
            this.areas = new IteratorCanvasSections(this);
            this.augment_grasshopper_wires = true;
            this.selected_objects = new List<IteratorObjectLayout>();
            this.selected_wires = new List<EdgeLayout>();

            this.Resize += new EventHandler(IteratorCanvas_Resize);

            // Stopped whenever an interaction receives a mouse move; its elapsed handler writes a
            // line to the Rhino command line.
            this.ctx_timer = new CMTimer();
            this.ctx_timer.Elapsed += new CMTimerElapsedEventHandler(ctx_timer_Elapsed);
        }

        // private methods ---

        protected void ctx_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Rhino.RhinoApp.WriteLine("SHOW");
        }

        /// <summary>
        /// Listeners hear of the change first, then both margins are asked to re-lay out for the
        /// new view.
        /// </summary>
        private void active_camera_Changed(object sender, EventArgs e)
        {
            if (this.CameraChanged != null) this.CameraChanged(sender, e);
            this.areas.onResize(this);
        }

        /// <summary>
        /// Keeps the camera viewport equal to the control size, so a 400 by 300 control gets the
        /// viewport (0,0,400,300).
        /// </summary>
        private void IteratorCanvas_Resize(object sender, EventArgs e)
        {
            this.areas.onResize(this);
            this.active_camera.ViewportBounds = new RectangleF(0, 0, this.Width, this.Height);
        }

        // =============================================================
        // STATIC METHODS

        public static Color getInverseColor(Color color)
        {
            // Keeps alpha and flips each RGB channel, e.g. (10,20,30) becomes (245,235,225).
            return Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }

        /// <summary>
        /// Builds a cubic Bezier whose inner control points sit 50 units horizontally from each
        /// end; with from_out the curve leaves pt1 to the right and enters pt2 from the left,
        /// otherwise the reverse. For example (0,0) to (200,40) with from_out uses the control
        /// points (50,0) and (150,40).
        /// </summary>
        public static GraphicsPath draw_wire(PointF pt1, PointF pt2, bool from_out)
        {
            GraphicsPath path = new GraphicsPath();
            if (from_out)
                path.AddBezier(pt1, new PointF(pt1.X + 50, pt1.Y), new PointF(pt2.X - 50, pt2.Y), pt2);
            else
                path.AddBezier(pt1, new PointF(pt1.X - 50, pt1.Y), new PointF(pt2.X + 50, pt2.Y), pt2);

            return path;
        }

        /// <summary>
        /// Returns a pen whose linear gradient spans the box between the two points. The box is
        /// normalised to min and max, and a zero range becomes 1 so the brush rectangle is never
        /// empty. X is widened by 15 on each side when it was swapped and is at least as long as Y;
        /// otherwise Y is widened when it is at least as long as X. Example: pt1 (100,0) and pt2
        /// (0,10) swap X, and 100 &gt;= 10, so X becomes -15..115 with range 130.
        /// </summary>
        public static Pen getWirePen(PointF pt1, PointF pt2, Color c1, Color c2, float thick)
        {
            PointF fromPin = pt1;
            PointF toPin = pt2;
            bool changedX = false;
            bool changedY = false;

            float minX = fromPin.X;
            float minY = fromPin.Y;
            float maxX = toPin.X;
            float maxY = toPin.Y;

            if (minX > maxX)
            {
                float temp = minX;
                minX = maxX;
                maxX = temp;
                changedX = true;
            }

            if (minY > maxY)
            {
                float temp = minY;
                minY = maxY;
                maxY = temp;
                changedY = true;
            }

            float rangeX = maxX - minX;
            float rangeY = maxY - minY;

            if (rangeX == 0)
                rangeX = 1;

            if (rangeY == 0)
                rangeY = 1;

            if (changedX && rangeX >= rangeY)
            {
                minX -= 15;
                maxX += 15;
                rangeX += 30;
            }
            else
                if (rangeY >= rangeX)
                {
                    minY -= 15;
                    maxY += 15;
                    rangeY += 30;
                }



            Color col1 = c1;
            Color col2 = c2;

            // When Y was reversed, the colours swap if X was reversed too or Y is the longer
            // range; when only X was reversed, they swap if X is strictly longer. In the (100,0)
            // to (0,10) example X was reversed and 130 > 10, so c2 starts the gradient on the left
            // and c1 ends it at the right, near pt1.
            if (changedY)
            {
                if (changedX || rangeX < rangeY)
                {
                    Color temp = col1;
                    col1 = col2;
                    col2 = temp;
                }
            }
            else
                if (changedX && rangeX > rangeY)
                {
                    Color temp = col1;
                    col1 = col2;
                    col2 = temp;
                }

            LinearGradientMode mode = LinearGradientMode.Horizontal;
            if (rangeX >= rangeY) mode = LinearGradientMode.Horizontal; else mode = LinearGradientMode.Vertical;

            return new Pen(new LinearGradientBrush(new RectangleF(minX, minY, rangeX, rangeY), col1, col2, mode), thick);
        }

        /// <summary>
        /// CornerRadius is used as the arc's width and height, so it is really the corner diameter;
        /// the four 90 degree arcs run clockwise from top-left and CloseAllFigures joins them with
        /// straight sides. Example: bounds (0,0,100,20) with 6 put the top-right arc in (94,0,6,6).
        /// </summary>
        public static GraphicsPath getRoundRectangle(Rectangle Bounds, int CornerRadius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            path.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            path.CloseAllFigures();
            return (path);
        }

        /// <summary>
        /// Same outline as getRoundRectangle, for float bounds.
        /// </summary>
        public static GraphicsPath getRoundRectangleF(RectangleF Bounds, int CornerRadius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            path.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            path.CloseAllFigures();
            return (path);
        }

        // PUBLIC METHODS ---

        // object selection methods

        public void select(List<IteratorObjectLayout> nodes)
        {
            // Flags are cleared on the old selection before the new one is flagged, so objects in
            // both lists end up selected. The caller's list becomes the selection itself, so later
            // changes to that list change the selection.
            foreach (IteratorObjectLayout obj in this.selected_objects) obj.Selected = false;
            foreach (IteratorObjectLayout obj in nodes) obj.Selected = true;
            this.selected_objects = nodes;
        }

        public void selectWires(List<EdgeLayout> wires)
        {
            // Same replacement rule as select, applied to wires.
            foreach (EdgeLayout obj in this.selected_wires) obj.Selected = false;
            foreach (EdgeLayout obj in wires) obj.Selected = true;
            this.selected_wires = wires;
        }

        public void deselect(List<IteratorObjectLayout> objs)
        {
            // Only objects currently flagged are removed, so passing unselected objects leaves the
            // list untouched.
            foreach (IteratorObjectLayout obj in objs)
                if (obj.Selected)
                {
                    obj.Selected = false;
                    this.selected_objects.Remove(obj);
                }
        }

        public void clearSelection()
        {
            // Each list is unflagged before it is emptied, because after Clear the layouts to
            // reset would no longer be known.
            foreach (IteratorObjectLayout obj in this.selected_objects) obj.Selected = false;
            this.selected_objects.Clear();

            foreach (EdgeLayout obj in this.selected_wires) obj.Selected = false;
            this.selected_wires.Clear();
        }

        public void toggleSelect(List<IteratorObjectLayout> objs)
        {
            List<IteratorObjectLayout> select = new List<IteratorObjectLayout>();

            // Old flags are cleared before flipping, so anything selected but not passed in is
            // dropped, and a passed object that was already in the selection flips from false back
            // to true and stays selected.
            foreach (IteratorObjectLayout obj in this.selected_objects) obj.Selected = false;
            foreach (IteratorObjectLayout obj in objs)
            {
                obj.Selected = !obj.Selected;
                if (obj.Selected)
                    select.Add(obj);
            }

            this.selected_objects = select;
        }

        // property setters / getters

        public List<IteratorObjectLayout> SelectedObjects
        {
            get
            {
                return this.selected_objects;
            }
        }

        public List<EdgeLayout> SelectedWires
        {
            get
            {
                return this.selected_wires;
            }
        }

        /// <summary>
        /// Set by the canvas on mouse down and by margin boxes; OnMouseUp resets it to null.
        /// </summary>
        public Interaction ActiveInteraction
        {
            get
            {
                return this.active_interaction;
            }
            set
            {
                this.active_interaction = value;
            }
        }

        public IteratorDocument ActiveDocument
        {
            get
            {
                return this.active_document;
            }
            set
            {
                // Setting a document, or null, rebuilds both margins from its Propagate and
                // Receive lists.
                this.active_document = value;
                this.areas.setParameters(this.active_document);
            }
        }

        public Camera ActiveCamera
        {
            get
            {
                return this.active_camera;
            }
            set
            {
                // The handler is detached from the old camera before the swap, so changes to that
                // camera no longer reach this canvas.
                this.active_camera.Changed -= new CameraChangedEventHandler(this.active_camera_Changed);
                this.active_camera = value;
                this.active_camera.Changed += new CameraChangedEventHandler(this.active_camera_Changed);
            }
        }

        public Camera getActiveCamera()
        {
            return this.active_camera;
        }

        // RENDERING ---

        public void render(System.Drawing.Graphics g)
        {
            // Everything drawn until popTransform uses canvas coordinates.
            this.active_camera.pushTransform(g);

            // draw background grid
            this.drawBackground(g);

            // we render the wire updates
            this.areas.render(new IterCanvasRenderArgs(this, null, g, IteratorCanvas.Render_Channel.WIRES));
            // Surrogates get their WIRES pass before the nodes and their OBJECTS pass after them,
            // so their wires sit under the nodes and their bodies above.
            for (int i = 0; this.active_document != null && i < this.active_document.Surrogates.Count; i++) this.active_document.Surrogates[i].Layout.render(new IterCanvasRenderArgs(this, null, g, IteratorCanvas.Render_Channel.WIRES));

            // event report
            if (this.PreRenderObject != null) this.PreRenderObject(this, EventArgs.Empty);

            // draw all the objects
            try
            {
                // A failure during node drawing is written to the Rhino command line, and painting
                // continues with surrogates, the interaction and the margins.
                this.drawObjects(g);
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.Message);
            }

            for (int i = 0; this.active_document != null && i < this.active_document.Surrogates.Count; i++) this.active_document.Surrogates[i].Layout.render(new IterCanvasRenderArgs(this, null, g, IteratorCanvas.Render_Channel.OBJECTS));

            // event report
            if (this.PostRenderObject != null) this.PostRenderObject(this, EventArgs.Empty);

            // draw interactions
            if (this.active_interaction != null) this.active_interaction.onRender(this, g);

            // we can pop the transform
            this.active_camera.popTransform(g);

            // event report
            if (this.PreRenderInterface != null) this.PreRenderInterface(this, EventArgs.Empty);

            // render ui surrounding document
            this.areas.render(new IterCanvasRenderArgs(this, null, g, IteratorCanvas.Render_Channel.FIRST));

            // event report
            if (this.PostRenderInterface != null) this.PostRenderInterface(this, EventArgs.Empty);
        }

        private void drawBackground(System.Drawing.Graphics g)
        {
            // Fills only the visible region, given in canvas coordinates because the transform is
            // already pushed.
            RectangleF VR = this.active_camera.VisibleRegion;
            g.FillRectangle(new SolidBrush(Color.FromArgb(168, 153, 168)), VR.X, VR.Y, VR.Width, VR.Height);

            float dx = 100.0f;
            float dy = 100.0f;


            // Grid opacity follows zoom: it is capped at 1, and no grid is drawn at 0.5 or below.
            // Example: zoom 0.75 gives a line alpha of (0.75-0.5)*255 = 63 and a pen width of
            // 0.75.
            float alpha = this.active_camera.zoom;

            if (alpha > 1.0) alpha = 1.0f;

            if (alpha <= 0.5f) return;

            Pen p = new Pen(new SolidBrush(Color.FromArgb((int)((alpha - 0.5f) * 255), 0, 0, 0)), alpha);

            // Lines every 100 units start at the origin and step outward to each visible edge, so
            // the grid stays fixed to canvas coordinates while panning.
            for (float x = 0; x > VR.Left / dx; x--)
                g.DrawLine(p, x * dx, VR.Top, x * dx, VR.Bottom);
            for (float x = 0; x < VR.Right / dy; x++)
                g.DrawLine(p, x * dx, VR.Top, x * dx, VR.Bottom);

            for (float y = 0; y > VR.Top / dy; y--)
                g.DrawLine(p, VR.Left, y * dy, VR.Right, y * dy);
            for (float y = 0; y < VR.Bottom / dy; y++)
                g.DrawLine(p, VR.Left, y * dy, VR.Right, y * dy);
        }

        // this renders all the visible objects to the window
        // wires first
        private void drawObjects(System.Drawing.Graphics g)
        {
            if (this.active_document == null) return;

            IterNode[] nodes = this.active_document.Nodes;
            if (nodes == null)
                return;

            // begin rendering with grasshopper
            GHRender ghr = GHRessources.getRenderer();
            // Without a Grasshopper renderer the whole node and edge pass is skipped.
            if (ghr == null)
            {
                Rhino.RhinoApp.WriteLine("Could not get renderer for current version.");
                return;
            }

            // prepareRender and finishRender bracket all the node and edge passes below.
            ghr.prepareRender(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.FIRST));

            // render the bottom of the objects (bodies)
            for (int i = 0; i < nodes.Length; i++)
                nodes[i].Layout.render(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.FIRST));

            // draw wires portion of objects
            for (int i = 0; i < nodes.Length; i++)
                nodes[i].Layout.render(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.NODEBOT));

            // draw wires
            if (this.augment_grasshopper_wires)
            {
                // All edges draw their WIRES pass before any edge draws its OBJECTS pass, so every
                // edge's top layer lies over every wire.
                List<IterEdge> edges = this.active_document.Edges;
                // draw higher priority links on top
                for (int i = 0; i < edges.Count; i++)
                    edges[i].Layout.render(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.WIRES));
                for (int i = 0; i < edges.Count; i++)
                    edges[i].Layout.render(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.OBJECTS));
            }
            else
                // draw higher priority links on top
                for (int i = 0; i < nodes.Length; i++)
                    nodes[i].Layout.render(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.WIRES));

            // render ontop of all wires
            for (int i = 0; i < nodes.Length; i++)
                nodes[i].Layout.render(new IterCanvasRenderArgs(this, ghr, g, IteratorCanvas.Render_Channel.OBJECTS));

            // finalise rendering
            ghr.finishRender();
        }

        // CONTROL EVENTS ------------------------------------

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // prepare the graphics and text
            System.Drawing.Graphics g = e.Graphics;
            // Antialiasing for shapes and text is set before the full redraw.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            this.render(g);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (this.active_interaction != null)
            {
                this.active_interaction.onMouseWheel(this, e);
            }
            else
            {
                PointF origin_pt = this.active_camera.getPointOnCanvas(e.Location);
                PointF new_pos = this.active_camera.position;
                // Offset between the camera position and the cursor, scaled by the zoom change to
                // shift the camera. Example: position (0,0), cursor (200,100), wheel down: zoom is
                // multiplied by 0.9 and the camera translates by (-0.1*-200, -0.1*-100) = (20,10).
                float new_x = new_pos.X - (float)e.Location.X;
                float new_y = new_pos.Y - (float)e.Location.Y;

                if (e.Delta < 0)
                {
                    this.active_camera.setZoom(this.active_camera.zoom * 0.9f);
                    this.active_camera.translate(-0.100000024f * new_x, -0.100000024f * new_y);
                }
                else
                    if (e.Delta > 0)
                {
                    // 1.1111112 is close to 1/0.9, so one notch in after one notch out returns
                    // roughly to the previous zoom; the translation factor is again the zoom
                    // factor minus one.
                    this.active_camera.setZoom(this.active_camera.zoom * 1.1111112f);
                    this.active_camera.translate(0.11111114f * new_x, 0.11111114f * new_y);
                }

                this.Invalidate();
                this.Update();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // active interaction takes precendence
            if (this.active_interaction != null) this.active_interaction.onMouseDown(this, e);
            else
            {
                // check the areas first
                if (this.areas != null && this.areas.inside(e.Location))
                {
                    // A margin press that starts nothing, such as one on a handle, falls through
                    // to the document tests below.
                    bool done = this.areas.onMouseDown(this, e);
                    if (done) return;
                    
                }
                
                if (this.active_document != null)
                {
                    // Document hit tests use canvas coordinates, with a 10 unit tolerance for
                    // parameters and wires.
                    PointF pos = this.active_camera.getPointOnCanvas(e.Location);
                    IterParameter param = this.active_document.FindParameter(pos, 10, IteratorDocument.PARAM_SIDE.INOUT);

                    if (param != null)
                        if ((e.Button == MouseButtons.Left))
                        {
                            // The third argument is true for a node output, false for a surrogate
                            // and, for other parameters, true when they propagate.
                            if(param is NodeParameter)
                                this.active_interaction = new DragConnectionInteraction(this, param, param.ParameterType == IterParameter.ParamType.Output);
                            else
                                if (param is SurrogateParameter)
                                    this.active_interaction = new DragConnectionInteraction(this, param, false);
                            else
                                this.active_interaction = new DragConnectionInteraction(this, param, param.ParameterType == IterParameter.ParamType.Propagate);
                            // Only the left button starts a connection; other buttons on a
                            // parameter fall through to the object test.
                            return;
                        }

                    IteratorObjectLayout obj = this.active_document.FindObjectAtPoint(pos);
                    if (obj != null && (e.Button == MouseButtons.Left))
                    {
                        // Pressing an already selected object drags the whole selection; otherwise
                        // the selection is first replaced by that single object.
                        if (obj.Selected)
                        {
                            this.active_interaction = new DragObjectInteraction(this, this.selected_objects, e.Location);
                            return;
                        }
                        else
                        {
                            List<IteratorObjectLayout> objs = new List<IteratorObjectLayout>();
                            objs.Add(obj);
                            this.select(objs);
                            this.active_interaction = new DragObjectInteraction(this, this.selected_objects, e.Location);
                            return;
                        }
                    }

                    // A wire click starts no interaction, so the next mouse up has nothing to
                    // forward.
                    IterEdge wire = this.active_document.FindWireAtPoint(pos, 10.0f);
                    if (wire != null)
                    {
                        List<EdgeLayout> wires = new List<EdgeLayout>();
                        wires.Add(wire.Layout);
                        this.selectWires(wires);

                        this.Invalidate();
                        this.Update();
                        return;
                    }
                }

                // Empty space, and any press not taken above, hands the gesture to
                // CanvasInteraction.
                this.active_interaction = new CanvasInteraction(this, e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // active interaction takes precendence
            if (this.active_interaction != null) this.active_interaction.onMouseUp(this, e);
            // Every release ends the current gesture, so each interaction spans one press-release
            // pair.
            this.active_interaction = null;
        }

        // context menu

        CMTimer ctx_timer;
        /// <summary>
        /// Wire currently highlighted under the cursor; it is reset at the start of each idle mouse
        /// move.
        /// </summary>
        IterEdge active_highlight = null;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            bool hl_update = false;

            // active interaction takes precendence
            if (this.active_interaction != null)
            {
                this.ctx_timer.stop();
                this.active_interaction.onMouseMove(this, e);
            }
            else
            {
                PointF pos = this.active_camera.getPointOnCanvas(e.Location);

                // The old highlight is cleared on every idle move and set again if the cursor is
                // still on a wire, which triggers a repaint on each move over a wire.
                if (active_highlight != null)
                {
                    active_highlight.Layout.Highlight = false;
                    active_highlight = null;
                    hl_update = true;
                }

                // Wires are highlighted only when no parameter lies within 10 units, matching
                // OnMouseDown, where parameters win over wires.
                if (this.active_document != null && this.active_document.FindParameter(pos, 10, IteratorDocument.PARAM_SIDE.INOUT) == null)
                {
                    IterEdge wire = this.active_document.FindWireAtPoint(pos, 10.0f);
                    if (wire != null)
                    {
                        active_highlight = wire;
                        active_highlight.Layout.Highlight = true;
                        hl_update = true;
                    }

                 }

                    if (hl_update)
                    {
                        this.Invalidate();
                        this.Update();
                    }

            }

        }

        // keyboard events 

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // active interaction takes precendence
            if (this.active_interaction != null)
            {
                this.active_interaction.onKeyDown(this, e);
            }
            else
            {
                if (e.KeyCode == Keys.Delete)
                {
                    List<IteratorObject> deletion_list = new List<IteratorObject>();
                    for (int i = 0 ; i < this.selected_objects.Count ; i++)
                        deletion_list.Add(this.selected_objects[i].Owner);

                    this.Invalidate();
                    this.Update();
                }
            }
        }

    }
}
