// CPlan (a library of the same makers, not in the repo): subdivision of blocks into parcels that face the streets.
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace CPlan.Geometry.PlotGeneration
{
    public class Polygon
    {
        public Polygon(Vector2d[] vertices) { Vertices = vertices; }
        public Vector2d[] Vertices { get; }
        public double GetArea() => Math.Abs(PolygonMath.SignedArea(Vertices));
    }

    public static class GeometryConverter
    {
        public static List<Vector2d[]> ToListofVector2dArray(List<Poly2D> polygons) => polygons.Select(p => (Vector2d[])p.Vertices.Clone()).ToList();
    }

    /// <summary>The regions (blocks) to subdivide.</summary>
    public class Subdivision
    {
        readonly List<Vector2d[]> regions;
        Subdivision(List<Vector2d[]> regions) { this.regions = regions; }
        public static Subdivision FromPolygons(List<Vector2d[]> polygons) => new Subdivision(polygons.Select(p => (Vector2d[])p.Clone()).ToList());
        public Vector2d[][] ToPolygons() => regions.Select(r => (Vector2d[])r.Clone()).ToArray();
    }

    /// <summary>
    /// The settings of a subdivision: spacing, the least area of a block that is subdivided, offset, ..., the parcel
    /// width and depth, the scale of the coordinates, and the street lines that parcels do not face.
    /// </summary>
    public class Parameter
    {
        public Parameter(double spacing, double minArea, double offset, double o, double offsetLoading, double r, double c, double minBlockWidth,
            double parcelWidth, double parcelDepth, double scale, List<Line2D> noStreets)
        {
            Spacing = spacing; MinArea = minArea; Offset = offset; O = o; OffsetLoading = offsetLoading; R = r; C = c;
            MinBlockWidth = minBlockWidth; ParcelWidth = parcelWidth; ParcelDepth = parcelDepth; Scale = scale; NoStreets = noStreets;
        }
        public double Spacing, MinArea, Offset, O, OffsetLoading, R, C, MinBlockWidth, ParcelWidth, ParcelDepth, Scale;
        public List<Line2D> NoStreets;
    }

    /// <summary>A parcel: its outline, the block it lies in, and its buildings (none are placed here).</summary>
    public class Node
    {
        public Vector2d[] Region;
        public Poly2D RootRegion;
        public Polygon[] Building;
    }

    /// <summary>
    /// Subdivides each block of at least the least area into parcels: a block deeper than two parcel depths (measured
    /// across its street front) is first halved along the front; each part is then cut across its front into strips of
    /// the parcel width. The front of a part is its longest edge that is not one of the untouched streets. The parcels
    /// of a block fill it exactly.
    /// </summary>
    public class STree
    {
        readonly List<Poly2D> regions = new List<Poly2D>();
        public List<Node> Leaves { get; } = new List<Node>();
        public IEnumerable<Poly2D> Regions => regions;
        public Polygon[] BuildingBlocks => regions.Select(r => new Polygon(r.Vertices)).ToArray();

        public STree(Subdivision subdivision, Parameter parameter)
        {
            foreach (var block in subdivision.ToPolygons())
            {
                var region = new Poly2D(block);
                if (region.Area < parameter.MinArea) continue;
                regions.Add(region);
                foreach (var part in Parcels(block, parameter, 0))
                    Leaves.Add(new Node { Region = part, RootRegion = region });
            }
        }

        public Vector2d[][] ToPolygons() => Leaves.Select(l => l.Region).ToArray();

        static IEnumerable<Vector2d[]> Parcels(Vector2d[] part, Parameter p, int level)
        {
            if (part.Length < 3 || Math.Abs(PolygonMath.SignedArea(part)) < 1e-9) yield break;
            if (PolygonMath.SignedArea(part) < 0) part = Enumerable.Reverse(part).ToArray();
            int front = Front(part, p.NoStreets);
            var a = part[front];
            var dir = part[(front + 1) % part.Length] - a;
            dir.Normalize();
            var inward = PolygonMath.Perpendicular(dir);   // the part lies on the left of its counter-clockwise edges
            double depth = part.Max(v => Vector2d.Dot(v - a, inward));
            if (depth > 2 * p.ParcelDepth && level < 8)
            {
                var mid = a + inward * (depth / 2);
                foreach (var half in new[] { PolygonMath.ClipLeft(part, mid, -dir), PolygonMath.ClipLeft(part, mid, dir) })
                    foreach (var parcel in Parcels(half, p, level + 1)) yield return parcel;
                yield break;
            }
            double start = part.Min(v => Vector2d.Dot(v - a, dir)), end = part.Max(v => Vector2d.Dot(v - a, dir));
            int count = Math.Max(1, (int)Math.Round((end - start) / Math.Max(p.ParcelWidth, 1e-9)));
            double width = (end - start) / count;
            Vector2d[] rest = part;
            for (int i = 1; i < count; i++)
            {
                var cut = a + dir * (start + i * width);
                var piece = PolygonMath.ClipLeft(rest, cut, inward);   // the side before the cut
                rest = PolygonMath.ClipLeft(rest, cut, -inward);
                if (piece.Length >= 3) yield return piece;
            }
            if (rest.Length >= 3) yield return rest;
        }

        /// <summary>The index of the longest edge that does not lie on an untouched street.</summary>
        static int Front(Vector2d[] part, List<Line2D> noStreets)
        {
            int best = 0;
            double bestLength = -1;
            for (int i = 0; i < part.Length; i++)
            {
                var a = part[i];
                var b = part[(i + 1) % part.Length];
                bool untouched = noStreets != null && noStreets.Any(l =>
                    PolygonMath.DistanceToSegment(a, l.Start, l.End) < 1e-6 * Math.Max(1, l.Length) &&
                    PolygonMath.DistanceToSegment(b, l.Start, l.End) < 1e-6 * Math.Max(1, l.Length));
                double length = (b - a).Length * (untouched ? 1e-6 : 1);
                if (length > bestLength) { bestLength = length; best = i; }
            }
            return best;
        }
    }
}
