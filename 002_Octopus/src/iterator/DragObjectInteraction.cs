/*
 * Moves a group of object layouts together by the mouse offset since the drag began. The
 * constructor snapshots each layout's pivot, and every move adds the screen offset from init_pos,
 * scaled by the camera's inv_zoom, to those snapshots rather than to the current pivots, so errors
 * never build up across moves. Each moved layout is then expired and the canvas repaints.
 */
#region

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino;

#endregion

namespace iterator
{
    public class DragObjectInteraction : Interaction
    {
        private readonly PointF init_pos;
        private List<IteratorObjectLayout> nodes;
        /// <summary>
        /// Must stay index-aligned with nodes: pivots[i] is the starting pivot of nodes[i].
        /// </summary>
        private List<PointF> pivots;

        public DragObjectInteraction(IteratorCanvas c, List<IteratorObjectLayout> nodes, PointF init_pos)
        {
            this.init_pos = init_pos;
            this.nodes = nodes;
            pivots = new List<PointF>();
            if (nodes != null)
            {
                for (var i = 0; i < nodes.Count; i++)
                {
                    pivots.Add(nodes[i].Pivot);
                }
            }
        }

        public override void onMouseMove(IteratorCanvas c, MouseEventArgs e)
        {
            var pt = e.Location;
            var dx = pt.X - init_pos.X;
            var dy = pt.Y - init_pos.Y;

            // A null list was accepted by the constructor, so moves simply do nothing.
            if (nodes == null) return;
            for (var i = 0; i < nodes.Count; i++)
            {
                var pfp = new PointF(pivots[i].X, pivots[i].Y);
                // Example: a 20 pixel mouse move at inv_zoom 0.5 shifts the pivot by 10 canvas
                // units.
                pfp.X += dx * c.getActiveCamera().inv_zoom;
                pfp.Y += dy * c.getActiveCamera().inv_zoom;
                nodes[i].Pivot = pfp;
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
