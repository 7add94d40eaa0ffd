using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// A triangle of a triangulation: the indices a, b, c of its corners in the list of points (counter-clockwise).
    /// </summary>
    public class Triad
    {
        public int a, b, c;

        public Triad(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }

    /// <summary>
    /// The Delaunay triangulation of points in the plane (the front mesh of the optimiser's view): points are added one
    /// by one into a triangulation that starts from a triangle around them all; the triangles whose circumcircle holds
    /// the new point are removed and their hole is closed by triangles to the new point (Bowyer and Watson).
    /// </summary>
    public class Triangulator
    {
        public Triangulator()
        {
        }

        /// <summary>
        /// The triangles of the points. With rejectDuplicatePoints, a point that repeats an earlier one is left out
        /// (otherwise the points must be distinct).
        /// </summary>
        public List<Triad> Triangulation(List<Vertex> points, bool rejectDuplicatePoints)
        {
            var used = new List<int>();
            for (int i = 0; i < points.Count; i++)
                if (!rejectDuplicatePoints || !used.Any(j => points[j].distance2To(points[i]) == 0)) used.Add(i);
            if (used.Count < 3) return new List<Triad>();

            // the points, then the three corners of a triangle that holds them all
            var xs = points.Select(p => (double)p.x).ToList();
            var ys = points.Select(p => (double)p.y).ToList();
            double minX = used.Min(i => xs[i]), maxX = used.Max(i => xs[i]), minY = used.Min(i => ys[i]), maxY = used.Max(i => ys[i]);
            double size = Math.Max(maxX - minX, maxY - minY) * 20 + 1, midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
            int n = points.Count;
            xs.AddRange(new[] { midX - size, midX + size, midX });
            ys.AddRange(new[] { midY - size, midY - size, midY + size });

            var triangles = new List<Triad> { new Triad(n, n + 1, n + 2) };
            foreach (int p in used)
            {
                var bad = triangles.Where(t => InCircumcircle(t, xs[p], ys[p], xs, ys)).ToList();
                // the edges of the hole: those of the removed triangles that only one of them has
                var edges = bad.SelectMany(t => new[] { Tuple.Create(t.a, t.b), Tuple.Create(t.b, t.c), Tuple.Create(t.c, t.a) }).ToList();
                var boundary = edges.Where(e => !edges.Any(o => o.Item1 == e.Item2 && o.Item2 == e.Item1)).ToList();
                triangles.RemoveAll(bad.Contains);
                foreach (var e in boundary) triangles.Add(new Triad(e.Item1, e.Item2, p));
            }
            return triangles.Where(t => t.a < n && t.b < n && t.c < n).ToList();
        }

        // counter-clockwise triangles: the point lies inside the circumcircle when the determinant is positive
        static bool InCircumcircle(Triad t, double px, double py, List<double> xs, List<double> ys)
        {
            double ax = xs[t.a] - px, ay = ys[t.a] - py;
            double bx = xs[t.b] - px, by = ys[t.b] - py;
            double cx = xs[t.c] - px, cy = ys[t.c] - py;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            return det > 0;
        }
    }
}
