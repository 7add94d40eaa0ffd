/*
 * Moves a set of layout objects by the mouse drag offset. Each object's pivot is copied at
 * construction. Every move sets each pivot to its copy plus the total drag delta divided by the
 * zoom, then expires that object's layout so it is recomputed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class DragObjectInteraction : Interaction
    {
        PointF init_pos;
        List<IteratorObjectLayout> nodes;
        List<PointF> pivots;

        public DragObjectInteraction(IteratorCanvas c, List<IteratorObjectLayout> nodes, PointF init_pos)
        {
            this.init_pos = init_pos;
            this.nodes = nodes;
            this.pivots = new List<PointF>();

            // pivots[i] pairs with nodes[i]. A null list leaves pivots empty, and moves then
            // return early.
            if (nodes != null)
            {
                for(int i=0; i<nodes.Count; i++)
                {
                        pivots.Add(nodes[i].Pivot);
                }
            }
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            PointF current_pos = e.Location;

            float dx = current_pos.X - init_pos.X;
            float dy = current_pos.Y - init_pos.Y;

            if (nodes == null)
                return;

            for (int i = 0; i < nodes.Count; i++)
            {
                PointF newPivot = new PointF(pivots[i].X, pivots[i].Y);
                // The control-pixel delta is scaled into canvas units: at zoom 2, a 40-pixel drag
                // moves each pivot 20 units. Starting from the saved pivots each time keeps
                // rounding from accumulating across moves.
                newPivot.X += dx * c.getActiveCamera().inv_zoom;
                newPivot.Y += dy * c.getActiveCamera().inv_zoom;
                nodes[i].Pivot = newPivot;
                nodes[i].ExpireLayout();
            }
            c.Invalidate();
            c.Update();
        }

        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {
        }
    }
}
