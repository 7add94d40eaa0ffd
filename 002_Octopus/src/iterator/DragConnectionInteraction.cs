/*
 * Lets the user drag a wire from a node parameter grip and, on release, connect it to or
 * disconnect it from the parameter under the cursor. The canvas creates this on mouse down, then
 * forwards mouse moves, key events and render calls to it. Each move converts the cursor to canvas
 * coordinates and looks for a parameter on the opposite side within 10 units, keeping it as
 * target. Mouse up calls addConnection, or removeConnection when Ctrl is held, on the active
 * document, always passing the output-side parameter first.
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
    public class DragConnectionInteraction : Interaction
    {
        private readonly IteratorCanvas canvas;

        /// <summary>
        /// Set by onKeyDown whenever Ctrl is part of the key event, and cleared only when the Ctrl
        /// key itself is released; it makes onMouseUp remove a connection instead of adding one.
        /// </summary>
        private bool ctrl_down;

        private bool draw_wire;
        /// <summary>
        /// True when the drag began at an output, so the search looks at input parameters and
        /// source is passed first to the document; false reverses both.
        /// </summary>
        private readonly bool from_out;

        private PointF mouse_pos;

        private readonly IterParameter source;
        private IterParameter target;
        public DragConnectionInteraction(IteratorCanvas c, IterParameter param, bool from_out)
        {
            this.from_out = from_out;
            source = param;
            canvas = c;
            draw_wire = true;
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            var pt = e.Location;
            mouse_pos = c.getActiveCamera().getPointOnCanvas(pt);
            // Cleared on every move so a target never outlives the cursor leaving it; render then
            // falls back to a dashed wire ending at the cursor.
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

            // Invalidate followed by Update forces an immediate repaint so the wire follows the
            // cursor.
            c.Invalidate();
            c.Update();
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            if (target != null)
            {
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
                else
                {
                    if (from_out)
                    {
                        canvas.ActiveDocument.addConnection(source, target);
                    }
                    else
                    {
                        canvas.ActiveDocument.addConnection(target, source);
                    }
                }
                
            }
            // Stops render from drawing the wire; the canvas discards this interaction as soon as
            // onMouseUp returns.
            draw_wire = false;
            c.Invalidate();
            c.Update();
        }

        public override void onKeyDown(IteratorCanvas c, KeyEventArgs e)
        {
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
            if (!draw_wire) return;
            if (source.GHParam == null)
            {
                RhinoApp.WriteLine("source param is null"); return;
            }
            if (target != null)
            {
                // Snaps the wire end to the target grip, overwriting mouse_pos until the next move
                // resets it.
                mouse_pos = target.GetGrip();
            }

            var pt1 = source.GetGrip();
            var pen = new Pen(Color.Black, 4f);
            var pattern = new[] { 2f, 2f };
            // Solid pen while over a valid target, dashed 2 on 2 off while the wire dangles.
            if (target == null)
            {
                pen.DashPattern = pattern;
            }
            
            g.DrawPath(pen, IteratorCanvas.draw_wire(pt1, mouse_pos, from_out));
        }
    }
}
