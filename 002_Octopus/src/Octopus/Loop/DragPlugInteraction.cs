/*
 * Lets a parameter box be clicked or dragged. A click selects it. Once the pointer moves 5 pixels,
 * a surrogate node wrapping the box's parameter is created and follows the pointer in canvas
 * coordinates. This interaction draws it until release adds it to the active document.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Octopus.Loop.graph;

using Rhino;
using Rhino.Geometry;

namespace Octopus.Loop
{
    public class DragPlugInteraction : Interaction
    {

        PointF init_pos;
        PointF mouse_pos;
        IteratorParameterBox plug;
        IteratorCanvas canvas;

        /// <summary>
        /// Stays null until the drag threshold is crossed, and is held only here until onMouseUp
        /// hands it to the document.
        /// </summary>
        IterSurrogate instance;

        bool drag;


        public DragPlugInteraction(IteratorCanvas c, IteratorParameterBox plug, MouseEventArgs args)
        {
            this.plug = plug;
            this.canvas = c;
            this.mouse_pos = (PointF)args.Location;
            this.init_pos = this.mouse_pos;
            this.drag = false;
            this.instance = null;
        }


        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            this.mouse_pos = (PointF)e.Location;
            if (!drag)
            {
                float dx = this.mouse_pos.X - this.init_pos.X;
                float dy = this.mouse_pos.Y - this.init_pos.Y;

                // Uses the same 5-pixel threshold as the canvas interaction: a move of (3,4) from
                // the press point starts the drag.
                float dist = (float)Math.Sqrt((float)dx * dx + dy * dy);

                if (dist >= 5)
                {
                    drag = true;

                    SurrogateParameter param = new SurrogateParameter(this.plug.Param, true);
                    PointF p = c.ActiveCamera.getPointOnCanvas((PointF)e.Location);
                    this.instance = new IterSurrogate(param);

                    IterSurrogateLayout templayout = (IterSurrogateLayout)this.instance.Layout;

                    // The first frame sizes the surrogate 60 by 30 with its pivot at the pointer;
                    // later moves use 60 by 20.
                    templayout.Bounds = new RectangleF(0, 0, 60, 30);
                    templayout.Pivot = new PointF(p.X, p.Y);


                }
            }
            else
            {
                PointF p = c.ActiveCamera.getPointOnCanvas((PointF)e.Location);
                IterSurrogateLayout templayout = (IterSurrogateLayout)this.instance.Layout;

                templayout.Bounds = new RectangleF(0, 0, 60, 20);
                templayout.Pivot = new PointF(p.X, p.Y);
            }

            c.Invalidate();
            c.Update();
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            // The document receives the surrogate only if a drag actually began; a plain click
            // just marks the plug selected.
            if (this.drag)
            {
                if (this.instance != null)
                {
                    c.ActiveDocument.addSurrogate(this.instance);
            
                }
            }
            else
            {
                this.plug.Selected = true;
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
            if (this.drag)
            {
                if (this.instance != null)
                {
                    // The surrogate is not yet in the document, so this interaction renders it
                    // itself on the objects channel.
                    this.instance.Layout.render(new IterCanvasRenderArgs(c, null, g, IteratorCanvas.Render_Channel.OBJECTS));
                }
            }
        }
    }
}
