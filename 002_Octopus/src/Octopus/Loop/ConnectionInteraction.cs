/*
 * Two drag interactions that draw a temporary wire from a parameter to the pointer and snap it to
 * a parameter within 10 canvas units. DragConnectionInteraction starts from a node parameter; on
 * release it adds a connection in the document or, with Ctrl held, removes one.
 * DragExternalConnectionInteraction starts from a parameter box and, on release, adds the hit node
 * parameter as a target of the box's parameter. from_out decides which side is searched and which
 * end the wire leaves from.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Octopus.Loop.graph;
using Rhino;

namespace Octopus.Loop
{
    public class DragConnectionInteraction : Interaction
    {
        private bool draw_wire;
        private PointF mouse_pos;

        private IterParameter source;
        IterParameter target;

        bool from_out;

        IteratorCanvas canvas;

        /// <summary>
        /// Set and cleared by key events while the drag is active, and read only on mouse up.
        /// </summary>
        bool ctrl_down;


        public DragConnectionInteraction(IteratorCanvas c, IterParameter param, bool from_out)
        {
            this.from_out = from_out;
            this.source = param;
            this.canvas = c;
            this.draw_wire = true;
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            PointF mouse_pos = (PointF)e.Location;
            this.mouse_pos = c.getActiveCamera().getPointOnCanvas(mouse_pos);

            // The target is cleared and searched again on every move, so leaving a parameter's
            // 10-unit radius drops the snap. An output source looks for input parameters, and an
            // input source looks for outputs.
            this.target = null;
            IterParameter param = null;
            if (this.from_out) param = c.ActiveDocument.FindParameter(this.mouse_pos, 10, IteratorDocument.PARAM_SIDE.IN);
            else param = c.ActiveDocument.FindParameter(this.mouse_pos, 10, IteratorDocument.PARAM_SIDE.OUT);

            if (param != null)
            {
                this.target = param;
            }

            c.Invalidate();
            c.Update();
        }


        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {

            // A release away from any parameter ends the drag without changing the document.
            if (this.target != null)
            {
                if (ctrl_down)
                {
                    // Arguments are reordered so the output-side parameter is always passed first,
                    // whichever end the drag began at.
                    if (this.from_out)
                    {
                        this.canvas.ActiveDocument.removeConnection(this.source, this.target);
                    }
                    else
                    {
                        this.canvas.ActiveDocument.removeConnection(this.target, this.source);
                    }
                }
                else if (this.from_out)
                {
                    this.canvas.ActiveDocument.addConnection(this.source, this.target);
                }
                else
                {
                    this.canvas.ActiveDocument.addConnection(this.target, this.source);
                }



            }

            this.draw_wire = false;
            c.Invalidate();
            c.Update();
        }

        public override void onKeyDown(IteratorCanvas c, KeyEventArgs e)
        {
            // ctrl_down goes true on any key press made with Ctrl down, and back to false on a key
            // release once Ctrl is no longer held.
            if (e.Control)
            {
                this.ctrl_down = true;
            }
        }

        public override void onKeyUp(IteratorCanvas c, KeyEventArgs e)
        {
            if (!e.Control)
            {
                this.ctrl_down = false;
            }
        }

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            // draw_wire is false after mouse up, so the final repaint no longer shows the wire.
            if (!this.draw_wire) return;

            if (this.source.GHParam == null)
            {
                RhinoApp.WriteLine("source param is null");
                return;
            }
            Color wire_color = Color.Black;

            PointF end = this.mouse_pos;

            // When snapped, the wire ends on the target's grip instead of at the pointer.
            if (this.target != null)
            {
                end = this.target.GetGrip();
                wire_color = Color.Beige;
            }

            PointF start = this.source.GetGrip();

            Pen p1 = new Pen(Color.Black, 4);
            Single[] dashValues = { 2, 2 };
            // An unsnapped wire is drawn dashed (2 on, 2 off) and a snapped one solid; both are 4
            // wide.
            if (this.target == null)
            {
                p1.DashPattern = dashValues;
            }

            g.DrawPath(p1, IteratorCanvas.draw_wire(
                start,
                end,
                this.from_out
                ));
        }

    }

    public class DragExternalConnectionInteraction : Interaction
    {
        private bool draw_wire;
        private PointF mouse_pos;

        private IteratorParameterBox source;
        IterParameter target;

        bool from_out;

        public DragExternalConnectionInteraction(IteratorCanvas c, IteratorParameterBox param, bool from_out)
        {
            this.from_out = from_out;
            this.source = param;
            this.draw_wire = true;
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            PointF mouse_pos = (PointF)e.Location;
            this.mouse_pos = c.getActiveCamera().getPointOnCanvas(mouse_pos);

            this.target = null;
            IterParameter param = null;
            if (this.from_out) param = c.ActiveDocument.FindParameter(this.mouse_pos, 10, IteratorDocument.PARAM_SIDE.IN);
            else param = c.ActiveDocument.FindParameter(this.mouse_pos, 10, IteratorDocument.PARAM_SIDE.OUT);

            if (param != null)
            {
                this.target = param;
            }

            c.Invalidate();
            c.Update();
        }


        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            // Only NodeParameter targets are accepted; any other parameter found under the pointer
            // is ignored on release.
            if (this.target != null && this.target is NodeParameter)
            {
                this.source.Param.AddTarget((NodeParameter)this.target, true);
            }

            this.draw_wire = false;
            c.Invalidate();
            c.Update();
        }

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            if (!this.draw_wire) return;

            if (this.source.Param == null)
            {
                RhinoApp.WriteLine("source param is null");
                return;
            }
            Color wire_color = Color.Black;

            PointF end = this.mouse_pos;

            if (this.target != null)
            {
                end = this.target.GetGrip();
                wire_color = Color.Beige;
            }

            // The box grip is converted with getPointOnCanvas, as a screen position, so that it
            // matches the canvas-space pointer end.
            PointF p0 = c.ActiveCamera.getPointOnCanvas(this.source.Grip);
            // This wire is always dashed, with a 5-2-15-4 pattern, whether or not a target is
            // snapped.
            Single[] dashValues = { 5, 2, 15, 4 };
            Pen p1 = new Pen(Color.Black, 2);
            p1.DashPattern = dashValues;


            g.DrawPath(p1, IteratorCanvas.draw_wire(
                p0,
                end,
                this.from_out
                ));
        }

    }
}
