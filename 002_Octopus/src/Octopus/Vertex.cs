/*
 * Two-dimensional point with float coordinates that gives squared and plain distances and a text
 * form.
 */
using System;

namespace Octopus
{
    namespace OctopusOriginal
    {
        public class Vertex
        {
            public float x;
            public float y;

            /// <summary>
            /// Lets subclasses create a vertex and set x and y themselves.
            /// </summary>
            protected Vertex()
            {
            }

            public Vertex(float x, float y)
            {
                this.x = x;
                this.y = y;
            }

            public float distance2To(Vertex other)
            {
                float dx = x - other.x;
                float dy = y - other.y;

                // The squared distance skips the square root: from (0,0) to (3,4) it is 25, and
                // distanceTo returns 5.
                return dx * dx + dy * dy;
            }

            public float distanceTo(Vertex other)
            {
                return (float)Math.Sqrt(distance2To(other));
            }

            public override string ToString()
            {
                return String.Format("({0},{1})", x, y);
            }
        }
    }
}
