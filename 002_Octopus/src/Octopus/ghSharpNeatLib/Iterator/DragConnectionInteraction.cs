/*
 * Drives dragging a wire from a parameter grip to add a connection in the active iterator
 * document, or to remove one when Ctrl is held. Each mouse move converts the pointer to canvas
 * space and looks for a parameter on the opposite side. On release the connection is added or
 * removed with the output-side parameter passed first. onRender draws the pending wire from the
 * source grip to either the pointer or the snapped target.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Octopus.ghSharpNeatLib.Iterator.graph;
using System.Windows.Forms;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class DragConnectionInteraction : Interaction
    {
        bool draw_wire;
        PointF mouse_pos;
        IterParameter source;
        IterParameter target;
        bool from_out;
        bool ctrl_down;
        IteratorCanvas canvas;

        /// <summary>
        /// from_out says whether the drag started on an output. It chooses which side is searched
        /// for targets and the argument order for addConnection and removeConnection.
        /// </summary>
        public DragConnectionInteraction(IteratorCanvas c, IterParameter param, bool from_out)
        {
            this.from_out = from_out;

            this.source = param;
            // onMouseUp edits this stored canvas, not the one passed to that call.
            canvas = c;
            draw_wire = true;
           
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            PointF cm_pos = e.Location;
            mouse_pos = c.getActiveCamera().getPointOnCanvas(cm_pos);

            // target is cleared on every move, so a release away from any parameter leaves it null
            // and changes nothing.
            target = null;

            IterParameter target_param = null;

            if (from_out)
            {
                // A drag from an output snaps only to inputs, and a drag from an input only to
                // outputs; 10 is passed as the distance argument.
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
            if (target != null)
            {
                // Ctrl at release deletes the same ordered pair that would otherwise be added.
                if (ctrl_down)
                {
                    if (from_out)
                    {
                        canvas.ActiveDocument.removeConnection(source, target);
                    }
                    else
                    {
                        canvas.ActiveDocument.removeConnection(target, source);
                    }
                }
                else if (from_out){
                    canvas.ActiveDocument.addConnection(source, target);                
                }
                else
                {
                    canvas.ActiveDocument.addConnection(target, source);
                }
            }
            // With draw_wire cleared, onRender draws nothing on the repaint below.
            draw_wire = false;
            
            c.Invalidate();
            c.Update();
        }

        public override void onKeyDown(IteratorCanvas c, KeyEventArgs e)
        {
            // Ctrl is set on any key press with Control down and cleared only when the Control key
            // itself is released.
            if (e.Control)
            {
                ctrl_down = true;
            }
        }

        public override void onKeyUp(IteratorCanvas c, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                ctrl_down = false;
            }
        }   

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            if (!draw_wire)
                return;

            // With no underlying Grasshopper parameter, nothing is drawn and a message goes to the
            // Rhino command line.
            if (source.GHParam == null)
            {
                Rhino.RhinoApp.WriteLine("source param is null");
                return;
            }

            Color startColor = Color.Black;

            PointF end = mouse_pos;
            // When snapped, the wire ends at the target grip and is solid; while free it follows
            // the pointer, dashed 2 on, 2 off.
            if (target != null)
            {
                end = target.GetGrip();
                startColor = Color.Beige;
            }
            PointF start = source.GetGrip();

            Pen pen = new Pen(Color.Black, 4f);
            float[] numArray = new float[2]
            {
              2f,
              2f
            };
            if (target == null)
                pen.DashPattern = numArray;
            
            g.DrawPath(pen, IteratorCanvas.draw_wire(start, end, from_out));
        }
    }
}
