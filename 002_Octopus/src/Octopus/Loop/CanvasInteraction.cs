/*
 * Handles a press on empty canvas. Once the pointer has moved at least 5 pixels, a right drag pans
 * the active camera and a left drag shows a rubber-band rectangle that selects the enclosed
 * objects on release. A left click without dragging clears the selection.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Octopus.Loop.graph;

namespace Octopus.Loop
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

        MouseButtons mouse_b;

        public CanvasInteraction(IteratorCanvas c, MouseEventArgs e)
        {
            this.init_pos = e.Location;
            this.current_pos = e.Location;
            // PointF is a struct, so this stores a copy of the camera offset at press time;
            // panning is measured from it rather than accumulated.
            this.init_cam_pos = c.getActiveCamera().position;
            this.mouse_b = e.Button;

            this.interacting = false;

            this.draw_sel_rect = false;
        }

        public override void onRender(IteratorCanvas c, Graphics g)
        {
            // Both corners are kept in screen pixels, converted to canvas coordinates here, then
            // swapped per axis so p0 is the top-left: at zoom 1 with no pan, dragging from (10,10)
            // to (4,20) gives x from 4 to 10.
            if (this.draw_sel_rect && this.mouse_b == MouseButtons.Left)
            {
                PointF p0 = c.getActiveCamera().getPointOnCanvas(this.init_pos);
                PointF p1 = c.getActiveCamera().getPointOnCanvas(this.current_pos);
                if (p1.X < p0.X)
                {
                    float swap = p1.X;
                    p1.X = p0.X;
                    p0.X = swap;
                }

                if (p1.Y < p0.Y)
                {
                    float swap = p1.Y;
                    p1.Y = p0.Y;
                    p0.Y = swap;

                }

                g.FillRectangle(this.sel_rec_fill, p0.X, p0.Y, p1.X - p0.X, p1.Y - p0.Y);
                g.DrawRectangle(this.sel_rec_line, p0.X, p0.Y, p1.X - p0.X, p1.Y - p0.Y);

            }
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            this.current_pos = e.Location;
            float dx = this.current_pos.X - this.init_pos.X;
            float dy = this.current_pos.Y - this.init_pos.Y;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            // Movement under 5 pixels from the press point is ignored, so small jitter stays a
            // click; moving from (10,10) to (13,14) is exactly 5 and starts the drag.
            if (dist >= 5)
            {

                this.interacting = true;
                if (this.mouse_b == MouseButtons.Right)
                {
                    // The screen delta is added directly to the press-time offset, because the
                    // camera position is itself in screen pixels.
                    c.getActiveCamera().setTranslation(this.init_cam_pos.X + dx, this.init_cam_pos.Y + dy);
                }
                else if (this.mouse_b == MouseButtons.Left)
                {
                    this.draw_sel_rect = true;
                }


                c.Invalidate();
                c.Update();

            }
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {

            // Uses the same corner normalisation as onRender, so the selected area matches the
            // drawn rectangle.
            if (this.draw_sel_rect)
            {
                PointF p0 = c.getActiveCamera().getPointOnCanvas(this.init_pos);
                PointF p1 = c.getActiveCamera().getPointOnCanvas(this.current_pos);
                if (p1.X < p0.X)
                {
                    float swap = p1.X;
                    p1.X = p0.X;
                    p0.X = swap;
                }

                if (p1.Y < p0.Y)
                {
                    float swap = p1.Y;
                    p1.Y = p0.Y;
                    p0.Y = swap;
                }

                RectangleF rect = new RectangleF(p0.X, p0.Y, p1.X - p0.X, p1.Y - p0.Y);

                List<IteratorObjectLayout> selected = c.ActiveDocument.GetObjectsInArea(rect, true);
                c.select(selected);


            }
            else
            {
                // A right click without dragging leaves the selection unchanged.
                if (this.mouse_b == MouseButtons.Left)
                {
                    c.clearSelection();
                }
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
