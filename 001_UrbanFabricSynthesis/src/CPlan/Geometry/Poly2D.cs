// CPlan (a library of the same makers, not in the repo): plane polygons and the helpers its callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using QuickGraph;

namespace CPlan.Geometry
{
    /// <summary>A polygon in the plane, its vertices in order (the first one is not repeated at the end).</summary>
    public class Poly2D
    {
        public Poly2D() { Vertices = new Vector2d[0]; }
        public Poly2D(Vector2d[] vertices) { Vertices = vertices; }

        public Vector2d[] Vertices { get; set; }
        /// <summary>The outer loop (a Poly2D has one loop).</summary>
        public Vector2d[] PointsFirstLoop => Vertices;
        /// <summary>Area, positive whatever the orientation.</summary>
        public double Area => Math.Abs(PolygonMath.SignedArea(Vertices));
    }

    /// <summary>An axis-aligned rectangle from (x, y), width wide and height high.</summary>
    public class Rect2D
    {
        readonly double x, y, width, height;
        public Rect2D(double x, double y, double width, double height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Poly2D ToPoly2D() => new Poly2D(new[] { new Vector2d(x, y), new Vector2d(x + width, y), new Vector2d(x + width, y + height), new Vector2d(x, y + height) });
    }

    public static class GeoAlgorithms2D
    {
        /// <summary>The mean of the points.</summary>
        public static Vector2d Centroid(List<Vector2d> points) =>
            points.Count == 0 ? Vector2d.Zero : new Vector2d(points.Average(p => p.X), points.Average(p => p.Y));
    }

    public static class GraphTools
    {
        /// <summary>The edges of a street graph as lines.</summary>
        public static List<Line2D> ToListLine2D(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> network) =>
            network.Edges.Select(e => new Line2D(e.Source, e.Target)).ToList();
    }

    /// <summary>The plane geometry the CPlan algorithms share.</summary>
    public static class PolygonMath
    {
        public const double Tolerance = 1e-9;

        public static double Cross(Vector2d a, Vector2d b) => a.X * b.Y - a.Y * b.X;

        public static double SignedArea(IList<Vector2d> poly)
        {
            double a = 0;
            for (int i = 0; i < poly.Count; i++) a += Cross(poly[i], poly[(i + 1) % poly.Count]);
            return a / 2;
        }

        public static Vector2d AreaCentroid(IList<Vector2d> poly)
        {
            double a = SignedArea(poly);
            if (Math.Abs(a) < Tolerance) return GeoAlgorithms2D.Centroid(poly.ToList());
            double cx = 0, cy = 0;
            for (int i = 0; i < poly.Count; i++)
            {
                var p = poly[i];
                var q = poly[(i + 1) % poly.Count];
                double c = Cross(p, q);
                cx += (p.X + q.X) * c;
                cy += (p.Y + q.Y) * c;
            }
            return new Vector2d(cx / (6 * a), cy / (6 * a));
        }

        /// <summary>The part of the polygon on the left of the directed line through point along direction
        /// (Sutherland-Hodgman against one half-plane).</summary>
        public static Vector2d[] ClipLeft(IList<Vector2d> poly, Vector2d point, Vector2d direction)
        {
            var result = new List<Vector2d>();
            for (int i = 0; i < poly.Count; i++)
            {
                var a = poly[i];
                var b = poly[(i + 1) % poly.Count];
                double da = Cross(direction, a - point), db = Cross(direction, b - point);
                if (da >= 0) result.Add(a);
                if ((da >= 0) != (db >= 0) && Math.Abs(da - db) > 0)
                    result.Add(a + (b - a) * (da / (da - db)));
            }
            return Clean(result);
        }

        /// <summary>Drops repeated consecutive points.</summary>
        public static Vector2d[] Clean(List<Vector2d> points)
        {
            var clean = new List<Vector2d>();
            foreach (var p in points)
                if (clean.Count == 0 || (clean[clean.Count - 1] - p).Length > 1e-7) clean.Add(p);
            while (clean.Count > 1 && (clean[0] - clean[clean.Count - 1]).Length <= 1e-7) clean.RemoveAt(clean.Count - 1);
            return clean.ToArray();
        }

        public static bool Contains(IList<Vector2d> poly, Vector2d p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) &&
                    p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }

        /// <summary>Parameters (along a and along b, both in [0, 1]) where two segments cross, if they do.</summary>
        public static bool Intersect(Vector2d a0, Vector2d a1, Vector2d b0, Vector2d b1, out double ta, out double tb)
        {
            var r = a1 - a0;
            var s = b1 - b0;
            double d = Cross(r, s);
            ta = tb = 0;
            if (Math.Abs(d) < Tolerance) return false;
            ta = Cross(b0 - a0, s) / d;
            tb = Cross(b0 - a0, r) / d;
            return ta >= -Tolerance && ta <= 1 + Tolerance && tb >= -Tolerance && tb <= 1 + Tolerance;
        }

        /// <summary>The segment a-b cut to the part inside the polygon that starts nearest a (null when a lies outside).</summary>
        public static Vector2d? ClipRayEnd(IList<Vector2d> poly, Vector2d a, Vector2d b)
        {
            if (!Contains(poly, a)) return null;
            double best = 1;
            for (int i = 0; i < poly.Count; i++)
                if (Intersect(a, b, poly[i], poly[(i + 1) % poly.Count], out double t, out _) && t > 1e-9 && t < best) best = t;
            return a + (b - a) * best;
        }

        public static double DistanceToSegment(Vector2d p, Vector2d a, Vector2d b)
        {
            var ab = b - a;
            double l2 = Vector2d.Dot(ab, ab);
            double t = l2 > 0 ? Math.Max(0, Math.Min(1, Vector2d.Dot(p - a, ab) / l2)) : 0;
            return (a + ab * t - p).Length;
        }

        public static Vector2d Perpendicular(Vector2d v) => new Vector2d(-v.Y, v.X);

        public static Vector2d Rotate(Vector2d v, double radians) =>
            new Vector2d(v.X * Math.Cos(radians) - v.Y * Math.Sin(radians), v.X * Math.Sin(radians) + v.Y * Math.Cos(radians));
    }
}

// Namespaces of CPlan that the callers import and call nothing of.
namespace CPlan.Geometry.NetRhino.PolyCompatibility { internal static class NamespaceDeclaration { } }
namespace CPlan.Evaluation { internal static class NamespaceDeclaration { } }
