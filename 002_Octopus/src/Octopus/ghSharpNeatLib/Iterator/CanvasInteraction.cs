/*
 * Handles a mouse drag that starts on empty canvas. The right button pans the active camera; the
 * left button draws a rubber-band rectangle and selects the layouts inside it on release. The
 * press point and camera offset are captured at construction, and each move measures the distance
 * from the press. Nothing happens until the pointer has moved at least 5 pixels, so a plain left
 * click only clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class CanvasInteraction : Interaction
    {
        SolidBrush sel_rec_fill = new SolidBrush(Color.FromArgb(100, 0, 0, 255));
        Pen sel_rec_line = new Pen(new SolidBrush(Color.FromArgb(200, 0, 0, 200)));
        PointF init_pos;
        PointF current_pos;
        PointF init_cam_pos;
        bool interacting;
        bool draw_sel_rect;
        /// <summary>
        /// The button captured at press decides the mode for the whole drag.
        /// </summary>
        MouseButtons mouse_b;

        public CanvasInteraction(IteratorCanvas c, MouseEventArgs e)
        {
            init_pos = e.Location;
            current_pos = e.Location;
            // PointF is a struct, so this keeps the press-time offset. Panning adds the total drag
            // delta to it rather than accumulating per move.
            init_cam_pos = c.getActiveCamera().position;
            mouse_b = e.Button;

            interacting = false;
            draw_sel_rect = false;
        }

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            // Both corners go to canvas space and are ordered so width and height are non-negative
            // in any drag direction. At zoom 1 and zero offset, a drag from (50, 40) to (10, 20)
            // gives a rectangle at (10, 20) sized 40 by 20.
            if (draw_sel_rect && mouse_b == MouseButtons.Left)
            {
                PointF pt1 = c.getActiveCamera().getPointOnCanvas(init_pos);
                PointF pt2 = c.getActiveCamera().getPointOnCanvas(current_pos);

                if (pt2.X < pt1.X)
                {
                    float temp = pt2.X;
                    pt2.X = pt1.X;
                    pt1.X = temp;
                }

                if (pt2.Y < pt1.Y)
                {
                    float temp = pt2.Y;
                    pt2.Y = pt1.Y;
                    pt1.Y = temp;
                }



                g.FillRectangle(sel_rec_fill, pt1.X, pt1.Y, pt2.X - pt1.X, pt2.Y - pt1.Y);
                g.DrawRectangle(sel_rec_line, pt1.X, pt1.Y, pt2.X - pt1.X, pt2.Y - pt1.Y);
            }

        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            current_pos = e.Location;

            float dx = current_pos.X - init_pos.X;
            float dy = current_pos.Y - init_pos.Y;

            // The 5-pixel threshold is measured in control pixels from the press point, whatever
            // the zoom.
            if (Math.Sqrt(dx * dx + dy * dy) >= 5)
            {
                interacting = true;


                if (mouse_b == MouseButtons.Right)
                {
                    // The new offset is the press-time offset plus the drag delta, so the content
                    // follows the pointer one-to-one in control pixels.
                    c.getActiveCamera().setTranslation(init_cam_pos.X + dx, init_cam_pos.Y + dy);
                }
                else if (mouse_b == MouseButtons.Left)
                {
                    draw_sel_rect = true;
                }

                // Invalidate followed by Update repaints at once, so the pan or rectangle keeps up
                // with the pointer.
                c.Invalidate();
                c.Update();
            }
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            if (draw_sel_rect)
            {
                PointF pt1 = c.getActiveCamera().getPointOnCanvas(init_pos);
                PointF pt2 = c.getActiveCamera().getPointOnCanvas(current_pos);

                if (pt2.X < pt1.X)
                {
                    float temp = pt2.X;
                    pt2.X = pt1.X;
                    pt1.X = temp;
                }

                if (pt2.Y < pt1.Y)
                {
                    float temp = pt2.Y;
                    pt2.Y = pt1.Y;
                    pt1.Y = temp;
                }

                // This is the same ordered canvas-space rectangle that onRender draws; the layouts
                // found inside it are handed to select.
                RectangleF pointRect = new RectangleF(pt1.X, pt1.Y, pt2.X - pt1.X, pt2.Y - pt1.Y);

                List<IteratorObjectLayout> nodes = c.ActiveDocument.GetObjectsInArea(pointRect, true);

                c.select(nodes);
            }
            else if (mouse_b == MouseButtons.Left)
            {
                c.clearSelection();
            }

            this.draw_sel_rect = false;
            c.Invalidate();
            c.Update();
        }

        public override void onMouseWheel(IteratorCanvas c, MouseEventArgs e)
        {
        }
    }
}
