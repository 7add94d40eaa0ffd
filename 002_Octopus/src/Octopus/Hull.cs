/*
 * Holds hull vertices as a closed polygon: the edge at each index runs from that vertex to the
 * next, and the last edge wraps to the first. Edge vectors feed a cross-product sign test that
 * tells which side of an edge a direction or point lies on.
 */
using System.Collections.Generic;

namespace Octopus
{
    namespace OctopusOriginal
    {
        class Hull : List<HullVertex>
        {
            int NextIndex(int index)
            {
                if (index == Count - 1)
                    return 0;
                else
                    return index + 1;
            }

            public void VectorToNext(int index, out float dx, out float dy)
            {
                Vertex a = this[index];
                Vertex b = this[NextIndex(index)];
                dx = b.x - a.x;
                dy = b.y - a.y;
            }

            public bool EdgeVisibleFrom(int index, float dx, float dy)
            {
                float ex, ey;
                VectorToNext(index, out ex, out ey);
                // The value is dx*ey - dy*ex. For edge (1,0) and direction (0,1) it is -1, so a
                // direction to the left of the edge returns true.
                float cross = -dy * ex + dx * ey;
                return cross < 0;
            }

            public bool EdgeVisibleFrom(int index, Vertex point)
            {
                float ex, ey;
                VectorToNext(index, out ex, out ey);
                // The point is measured from the edge's start vertex, so the same side test
                // applies to a position.
                float dx = point.x - this[index].x;
                float dy = point.y - this[index].y;
                float cross = -dy * ex + dx * ey;
                return cross < 0;
            }
        }
    }
}
