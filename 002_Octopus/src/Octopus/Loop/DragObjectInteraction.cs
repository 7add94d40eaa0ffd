/*
 * Moves a set of layouts together while the pointer drags. Each layout's pivot from press time is
 * offset by the pointer's screen movement, scaled to canvas units.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;
using Rhino;

namespace Octopus.Loop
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
            // Start pivots are recorded once, so each move recomputes from them instead of adding
            // increments.
            this.pivots = new List<PointF>();
            if (nodes != null)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    pivots.Add(nodes[i].Pivot);
                }
            }
            
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            PointF p0 = e.Location;

            Single dx = p0.X - init_pos.X;
            Single dy = p0.Y - init_pos.Y;

     
            if (nodes == null) return;

            for (int i = 0; i < nodes.Count; i++)
            {
                IteratorObjectLayout l = nodes[i];
                PointF newp = new PointF(pivots[i].X, pivots[i].Y);
                // Screen delta times inv_zoom gives the canvas distance: a 40-pixel drag at zoom 2
                // moves the pivot 20 units.
                newp.X += dx * c.getActiveCamera().inv_zoom;
                newp.Y += dy * c.getActiveCamera().inv_zoom;
                l.Pivot = newp;
                l.ExpireLayout();
            }

            c.Invalidate();
            c.Update();

        }

        /// <summary>
        /// Nothing happens on release; the pivots already hold their final positions from the last
        /// move.
        /// </summary>
        public override void onMouseUp(IteratorCanvas c, MouseEventArgs e)
        {


        }



    }
}
