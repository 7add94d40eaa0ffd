/*
 * Drags a wire from an IteratorParameterBox and, on release over a node parameter, registers that
 * parameter as a target of the box's parameter. Target search matches ordinary connections: each
 * move finds an opposite-side parameter near the pointer in canvas space. There is no Ctrl
 * removal, and the wire uses one fixed dash pattern whether or not it has snapped.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Octopus.ghSharpNeatLib.Iterator.graph;
using System.Windows.Forms;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class DragExternalConnectionInteraction : Interaction
    {
        bool draw_wire;
        PointF mouse_pos;
        IteratorParameterBox source;
        IterParameter target;
        bool from_out;

        public DragExternalConnectionInteraction(IteratorCanvas c, IteratorParameterBox param, bool from_out)
        {
            this.from_out = from_out;
            
            this.source = param;
            
            draw_wire = true;

        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            PointF cm_pos = e.Location;
            mouse_pos = c.getActiveCamera().getPointOnCanvas(cm_pos);

            target = null;

            IterParameter target_param = null;

            if (from_out)
            {
                target_param = c.ActiveDocument.FindParameter(mouse_pos, 10, IteratorDocument.PARAM_SIDE.IN);
            }
            else
            {
                target_param = c.ActiveDocument.FindParameter(mouse_pos, 10, IteratorDocument.PARAM_SIDE.OUT);
            }

            if (target_param != null)
            {
                target = target_param;
            }

            c.Invalidate();
            c.Update();
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            // Only a NodeParameter target is accepted; any other IterParameter found under the
            // pointer is ignored. AddTarget receives true as its second argument.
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
            if (!draw_wire)
                return;


            if (source.Param == null)
            {
                Rhino.RhinoApp.WriteLine("source param is null");
                return;
            }

            Color startColor = Color.Black;
            PointF end = mouse_pos;
            if (target != null)
            {
                end = target.GetGrip();
                startColor = Color.Beige;
            }
            // source.Grip is converted through the camera into canvas space, while the target grip
            // from GetGrip is used unconverted.
            PointF start = c.ActiveCamera.getPointOnCanvas(source.Grip);

            // Dashes of 5 and 15 alternate with gaps of 2 and 4, all as multiples of the 2-unit
            // pen width.
            float[] dashes = new float[]{ 5f, 2f, 15f, 4f };
            Pen pen = new Pen(Color.Black, 2f);
            pen.DashPattern = dashes;
            g.DrawPath(pen, IteratorCanvas.draw_wire(start, end, from_out));
        }
    }
}
