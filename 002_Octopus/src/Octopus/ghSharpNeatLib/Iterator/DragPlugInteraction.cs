/*
 * Handles a press on an external parameter box in the canvas margin: a short click selects the
 * box, while a drag of at least 5 pixels creates a surrogate parameter that follows the cursor and
 * is added to the active document on release. The canvas forwards mouse moves and the release here
 * while this interaction is active. It also calls onRender during each paint, so the floating
 * surrogate is drawn on the OBJECTS channel inside the camera transform.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class DragPlugInteraction : Interaction
    {
        private IteratorParameterBox plug = null;
        private IteratorCanvas canvas = null;

        private IterSurrogate instance = null;

        /// <summary>
        /// Press position in control pixels, compared with the current position to decide when a
        /// click becomes a drag.
        /// </summary>
        private PointF init_pos;
        private PointF mouse_pos;
        /// <summary>
        /// Stays false until the cursor has moved 5 pixels from the press; onMouseUp reads it to
        /// choose between selecting the plug and dropping the surrogate.
        /// </summary>
        private bool drag = false;

        public DragPlugInteraction(IteratorCanvas c, IteratorParameterBox plug, MouseEventArgs args)
        {
            this.plug = plug;
            this.canvas = c;
            this.mouse_pos = args.Location;
            this.init_pos = mouse_pos;
            this.drag = false;
            this.instance = null;
        }

        override public void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            mouse_pos = e.Location;

            if (!drag)
            {
                float dx = mouse_pos.X - init_pos.X;
                float dy = mouse_pos.Y - init_pos.Y;
                // Example: a press at (10,10) and a move to (13,14) give dx 3 and dy 4, a distance
                // of 5, so the drag starts on this move.
                if (Math.Sqrt(dx * dx + dy * dy) >= 5)
                {
                    drag = true;

                    // instance the surrogate
                    SurrogateParameter param = new SurrogateParameter(this.plug.Param, true);
                    // The surrogate lives in canvas space, so the cursor is converted through the
                    // camera before it becomes the pivot.
                    PointF new_pivot = c.ActiveCamera.getPointOnCanvas(e.Location);

                    instance = new IterSurrogate(param);
                    IterSurrogateLayout layout = (IterSurrogateLayout)instance.Layout;
                    layout.Bounds = new RectangleF(0, 0, 60, 30);
                    layout.Pivot = new PointF(new_pivot.X, new_pivot.Y);
                }
            }
            else
            {
                PointF new_pivot = c.ActiveCamera.getPointOnCanvas(e.Location);
                IterSurrogateLayout layout = (IterSurrogateLayout)instance.Layout;
                layout.Bounds = new RectangleF(0, 0, 60, 20);
                layout.Pivot = new PointF(new_pivot.X, new_pivot.Y);
            }

            c.Invalidate();
            c.Update();
        }

        override public void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            if (!drag)
            {
                this.plug.Selected = true;
            }
            else
            {
                if (instance != null)
                {
                    // The surrogate joins the document only here on release; until then it exists
                    // only in this interaction and is drawn by onRender.
                    c.ActiveDocument.addSurrogate(instance);
                }

            }

            c.Invalidate();
            c.Update();
        }
        override public void onKeyDown(IteratorCanvas c, KeyEventArgs e) { }
        override public void onKeyUp(IteratorCanvas c, KeyEventArgs e) { }

        override public void onRender(IteratorCanvas c, System.Drawing.Graphics g)
        {
            if (drag && instance != null)
            {
                instance.Layout.render(new IterCanvasRenderArgs(c, null, g, IteratorCanvas.Render_Channel.OBJECTS));
            }
        }

    }
}
