/*
 * Handles a press on an external parameter box. A press released within 5 pixels selects the box.
 * A move of 5 pixels or more starts a drag that builds a surrogate for the box's parameter and
 * adds it to the document on release. Until release the surrogate lives only in this interaction,
 * kept at the cursor in canvas coordinates and drawn by onRender on the objects channel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rhino;

namespace iterator
{
    public class DragPlugInteraction : Interaction
    {
        /// <summary>
        /// Screen-space press position, compared with later cursor positions to tell a click from a
        /// drag.
        /// </summary>
        private readonly PointF init_pos;
        private IteratorCanvas canvas;
        private bool drag;

        private PointF mouse_pos;

        private IterSurrogate instance;


        private IteratorParameterBox plug;

        public DragPlugInteraction(IteratorCanvas c, IteratorParameterBox plug, MouseEventArgs args)
        {
            this.plug = plug;
            canvas = c;
            mouse_pos = args.Location;
            init_pos = mouse_pos;
            drag = false;
            instance = null;
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            mouse_pos = e.Location;
            if (!drag)
            {
                var dx = mouse_pos.X - init_pos.X;
                var dy = mouse_pos.Y - init_pos.Y;
                var distance = Math.Sqrt(dx * dx + dy * dy);
                // Example: moving 3 right and 4 down gives distance 5, which reaches the threshold
                // and starts the drag.
                if (distance >= 5d)
                {
                    drag = true;
                    /// formally start drag event
                    var surrr = new SurrogateParameter(plug.Param, true);
                    var pt0 = c.getActiveCamera().getPointOnCanvas(e.Location);
                    instance = new IterSurrogate(surrr);
                    var tmp_layout = (IterSurrogateLayout) instance.Layout;
                    // The first frame uses 30 units of height; every later move resets the bounds
                    // to 60 by 20.
                    tmp_layout.Bounds = new RectangleF(0f, 0f, 60f, 30f);
                    tmp_layout.Pivot = new PointF(pt0.X, pt0.Y);
                }
            }
            else
            {
                var pt0 = c.getActiveCamera().getPointOnCanvas(e.Location);
                var tmpLay = (IterSurrogateLayout)instance.Layout;
                tmpLay.Bounds = new RectangleF(0f, 0f, 60f, 20f);
                tmpLay.Pivot = new PointF(pt0.X, pt0.Y);
            }
            c.Invalidate();
            c.Update();
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            // A surrogate is added only once the threshold was crossed; otherwise the press counts
            // as a click and only sets Selected on the plug.
            if (drag)
            {
                if (instance!=null)
                {
                    c.ActiveDocument.addSurrogate(instance);
                }

            }
            else
            {
                plug.Selected = true;
            }
            c.Invalidate();
            c.Update();
        }

        public override void onKeyDown(IteratorCanvas c, KeyEventArgs e)
        {
        }

        public override void onKeyUp(IteratorCanvas c, KeyEventArgs e)
        {
        }

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            if (drag && instance != null)
            {
                // Uses a null renderer argument, as the canvas does when it draws the document's
                // surrogates.
                instance.Layout.render(new IterCanvasRenderArgs(c, null, g, IteratorCanvas.Render_Channel.OBJECTS));
            }
            
        }
    }
}
