/*
 * Handles one mouse gesture on an IteratorCanvas, from the press that creates it, through moves,
 * to the release. The constructor records the press point, the button and the camera position at
 * that moment. onMouseMove measures later points against the press point and, once the pointer has
 * travelled at least 5 pixels, either pans the camera (right button) or turns on a selection
 * rectangle (left button). onRender draws that rectangle in canvas coordinates. onMouseUp turns
 * the rectangle into a selection on the active document, or clears the selection after a left
 * click that never became a drag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Timers.Timer;
using TimerElapsedEventArgs = System.Timers.ElapsedEventArgs;
using System.Collections.Generic;

namespace iterator
{
    /// <summary>
    /// A subclass of Interaction to manage user-input on the canvas
    /// </summary>
    public class CanvasInteraction : Interaction
    {
        /// <summary>
        /// Both points are control (screen) coordinates; they are converted through the camera only
        /// when a canvas rectangle is needed.
        /// </summary>
        private PointF init_pos;
        private PointF current_pos;
        /// <summary>
        /// Camera position at the press, so panning sets an absolute translation from this origin
        /// rather than adding up per-move deltas.
        /// </summary>
        private PointF init_cam_pos;

        private Boolean interacting;
        private Boolean draw_sel_rect;
        private MouseButtons mouse_b;

        /// <summary>
        /// Semi-transparent blue fill with a more opaque outline for the rubber-band rectangle.
        /// </summary>
        private SolidBrush sel_rec_fill = new SolidBrush(Color.FromArgb(100, 0, 0, 255));
        private Pen sel_rec_line = new Pen(new SolidBrush(Color.FromArgb(200, 0, 0, 200)));

        /// <summary>
        /// Constructor for the CanvasInteraction: basically just initializes variables.
        /// 
        /// Params:
        ///     "e": the MouseEventArgs args when this class was instantiated.
        /// </summary>
        public CanvasInteraction(IteratorCanvas c, MouseEventArgs e)
            : base()
        {
            init_pos = e.Location;
            current_pos = e.Location;
            // PointF is a struct, so this keeps the press-time position even after later moves
            // change the camera.
            init_cam_pos = c.getActiveCamera().position;
            mouse_b = e.Button;

            interacting = false;
            draw_sel_rect = false;
        }

        /// <summary>
        /// Renders the Interaction.
        /// </summary>
        public override void onRender(IteratorCanvas c, Graphics g)
        {
            // Only a left drag past the movement threshold draws anything.
            if (draw_sel_rect && mouse_b == MouseButtons.Left)
            {
                PointF pt = c.getActiveCamera().getPointOnCanvas(init_pos);
                PointF cpt = c.getActiveCamera().getPointOnCanvas(current_pos);

                // Corners are reordered so pt is top-left and cpt bottom-right; at zoom 1 with the
                // camera at the origin, a drag from (50,40) to (10,10) gives pt (10,10), cpt
                // (50,40) and a 40 by 30 rectangle with no negative size.
                if (cpt.X < pt.X)
                {
                    float t = cpt.X;
                    cpt.X = pt.X;
                    pt.X = t;
                }

                if (cpt.Y < pt.Y)
                {
                    float t = cpt.Y;
                    cpt.Y = pt.Y;
                    pt.Y = t;
                }

                g.FillRectangle(sel_rec_fill, pt.X, pt.Y, cpt.X - pt.X, cpt.Y - pt.Y);
                g.DrawRectangle(sel_rec_line, pt.X, pt.Y, cpt.X - pt.X, cpt.Y - pt.Y);
            }
        }

        /// <summary>
        /// Event-handler for when the mouse is moved.
        /// </summary>
        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            current_pos = e.Location;

            float diffx = (current_pos.X - init_pos.X);
            float diffy = (current_pos.Y - init_pos.Y);

            // Euclidean distance from the press point; a move of (3,4) gives exactly 5 and starts
            // the drag, so smaller jitter leaves a click as a click.
            if (Math.Sqrt(diffx * diffx + diffy * diffy) >= 5)
            {
                interacting = true;

                if (mouse_b == MouseButtons.Right)
                {
                    // The offset is measured from the press point, so the canvas follows the
                    // pointer, e.g. a start camera at (100,0) dragged by (20,-10) becomes
                    // (120,-10).
                    c.getActiveCamera().setTranslation(init_cam_pos.X + diffx, init_cam_pos.Y + diffy);
                }

                if (mouse_b == MouseButtons.Left)
                {
                    draw_sel_rect = true;
                }

                // Invalidate marks the canvas dirty and Update repaints it at once, so the
                // rectangle or pan appears during the drag.
                c.Invalidate();
                c.Update();
            }
        }

        /// <summary>
        /// Event-handler for when the mouse button is released
        /// </summary>
        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
            // Set only by a left drag of at least 5 pixels; the rectangle is rebuilt here the same
            // way onRender builds it.
            if (draw_sel_rect)
            {
                PointF pt = c.getActiveCamera().getPointOnCanvas(init_pos);
                PointF cpt = c.getActiveCamera().getPointOnCanvas(current_pos);

                if (cpt.X < pt.X)
                {
                    float t = cpt.X;
                    cpt.X = pt.X;
                    pt.X = t;
                }

                if (cpt.Y < pt.Y)
                {
                    float t = cpt.Y;
                    cpt.Y = pt.Y;
                    pt.Y = t;
                }

                RectangleF rect = new RectangleF(
                                                pt.X, 
                                                pt.Y, 
                                                cpt.X - pt.X, 
                                                cpt.Y - pt.Y
                                                );


                // The query rectangle is in canvas coordinates, matching what onRender showed the
                // user.
                List<IteratorObjectLayout> objs = c.ActiveDocument.GetObjectsInArea(rect, true);

                c.select( objs ); 
            }
            else
            {
                // A left press released without dragging clears the selection; a right click
                // without dragging changes nothing.
                if (mouse_b == MouseButtons.Left)
                {
                    c.clearSelection();
                }
            }

            // Reset so a later render of this interaction draws no stale rectangle.
            draw_sel_rect = false;

            c.Invalidate();
            c.Update();
        }

        /// <summary>
        /// Event-handler for when the mouse wheel is used
        /// </summary>
        public override void onMouseWheel(IteratorCanvas c, MouseEventArgs e)
        {
        }
    }
}
