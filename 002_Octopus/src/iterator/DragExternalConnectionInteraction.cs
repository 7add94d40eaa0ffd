/*
 * Drags a wire from an external parameter box to a node parameter and, on release, adds that node
 * parameter as a target of the box's parameter. Mouse moves convert the cursor to canvas
 * coordinates and search the active document for a parameter on the opposite side within 10 units.
 * Render draws a dashed bezier from the box grip to that target, or to the cursor when there is
 * none.
 */
#region

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using iterator.graph;
using Rhino;

#endregion

namespace iterator
{
    public class DragExternalConnectionInteraction : Interaction
    {
        private bool draw_wire;

        private readonly bool from_out;

        private PointF mouse_pos;

        private IteratorParameterBox source;
        private IterParameter target;
        public DragExternalConnectionInteraction(IteratorCanvas c, IteratorParameterBox param, bool from_out)
        {
            this.from_out = from_out;
            source = param;
            draw_wire = true;
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {

            var pt = e.Location;
            mouse_pos = c.getActiveCamera().getPointOnCanvas(pt);
            target = null;

            IterParameter param = null;
            if (from_out)
            {
                param = c.ActiveDocument.FindParameter(mouse_pos, 10f, IteratorDocument.PARAM_SIDE.IN);
            }
            else
            {
                param = c.ActiveDocument.FindParameter(mouse_pos, 10f, IteratorDocument.PARAM_SIDE.OUT);
            }

            if (param != null)
            {
                target = param;
               
            }

            c.Invalidate();
            c.Update();
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            // Only NodeParameter targets are accepted; any other parameter under the cursor is
            // ignored and the drag ends with no change.
            if (target != null && target is NodeParameter)
            {
                source.Param.AddTarget((NodeParameter)target, true);
            }
            draw_wire = false;
            c.Invalidate();
            c.Update();
        }

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            if (!draw_wire) return;
            if (source.Param == null)
            {
                RhinoApp.WriteLine("source param is null"); return;
            }

            if (target != null)
            {
                mouse_pos = target.GetGrip();
            }

            // The box grip goes through getPointOnCanvas, while the target grip end is used as
            // returned by GetGrip.
            var pt1 = c.ActiveCamera.getPointOnCanvas((PointF)source.Grip);
            // Pattern of 5 on, 2 off, 15 on, 4 off in units of the 2-wide pen, applied whether or
            // not a target is found.
            var pattern = new[] { 5f, 2f, 15f, 4f };
            var pen = new Pen(Color.Black, 2f);
            pen.DashPattern = pattern;
            
            g.DrawPath(pen, IteratorCanvas.draw_wire(pt1, mouse_pos, from_out));
        }
    }
}
