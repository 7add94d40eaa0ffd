/*
 * Hull corner that copies a point's coordinates from the shared points list and records its index
 * there; triadIndex starts at 0.
 */
using System.Collections.Generic;

namespace Octopus
{
    namespace OctopusOriginal
    {
        class HullVertex : Vertex
        {
            public int pointsIndex;
            public int triadIndex;

            public HullVertex(List<Vertex> points, int pointIndex)
            {
                x = points[pointIndex].x;
                y = points[pointIndex].y;
                pointsIndex = pointIndex;
                triadIndex = 0;
            }
        }
    }
}
