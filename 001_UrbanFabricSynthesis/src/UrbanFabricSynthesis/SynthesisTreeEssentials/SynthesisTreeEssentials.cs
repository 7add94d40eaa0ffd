using System;
using System.Collections.Generic;
using System.Linq;
using CPlan.Geometry;
using OpenTK;
using QuickGraph;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    /// <summary>
    /// The settings of the slicing-tree and forest synthesis, in the order of the 18-argument constructor. The
    /// parameterless one takes the defaults of the Customized Parameters component.
    /// </summary>
    public class CustomizedParameters
    {
        public int _randomSeed, _recursiveDepth, _nChildren, _nMaxChildren, _numberOfClasses, _maxVertices;
        public double _minArea, _aspectRatio, _defaultSize, _defaultMutatedSize;
        public int _nBranchMutate, _nIterationLocalSearch, _typeBoundary, _boundaryOffset, _nTMutations, _nGeoMutate;
        public double _pWidth;
        public int _shapeMethod;

        public CustomizedParameters()
            : this(1, 100, 20, 90, 3, 7, 10, 1, 800, 0, 10, 4, 0, 20, 5, 5, 0.5, -1) { }

        public CustomizedParameters(int randomSeed, int recursiveDepth, int nChildren, int nMaxChildren, int numberOfClasses, int maxVertices,
            double minArea, double aspectRatio, double defaultSize, double defaultMutatedSize, int nBranchMutate, int nIterationLocalSearch,
            int typeBoundary, int boundaryOffset, int nTMutations, int nGeoMutate, double pWidth, int shapeMethod)
        {
            _randomSeed = randomSeed; _recursiveDepth = recursiveDepth; _nChildren = nChildren; _nMaxChildren = nMaxChildren;
            _numberOfClasses = numberOfClasses; _maxVertices = maxVertices; _minArea = minArea; _aspectRatio = aspectRatio;
            _defaultSize = defaultSize; _defaultMutatedSize = defaultMutatedSize; _nBranchMutate = nBranchMutate;
            _nIterationLocalSearch = nIterationLocalSearch; _typeBoundary = typeBoundary; _boundaryOffset = boundaryOffset;
            _nTMutations = nTMutations; _nGeoMutate = nGeoMutate; _pWidth = pWidth; _shapeMethod = shapeMethod;
        }

        public override string ToString() => $"CustomizedParameters (seed {_randomSeed}, {_nChildren} children, min area {_minArea})";
    }

    /// <summary>A node of a slicing tree: its region and, once sliced, its two children.</summary>
    public class STreeNode
    {
        public STreeNode(Poly2D region, int depth) { Region = region; Depth = depth; }
        public Poly2D Region { get; }
        public int Depth { get; }
        public List<STreeNode> Children { get; } = new List<STreeNode>();
    }

    /// <summary>
    /// A slicing tree: the largest leaf is sliced in two, across its longest edge at a random share between 30 and 70
    /// percent (seeded), until there are as many leaves as children asked for (at most the maximum), no leaf is deeper
    /// than the recursion depth, and none is smaller than the least area. The leaves fill the region.
    /// </summary>
    public class STreeExtended
    {
        public STreeExtended(Poly2D region, CustomizedParameters parameters)
        {
            Root = new STreeNode(region, 0);
            Leaves = new List<STreeNode> { Root };
            if (region.Vertices.Length < 3) return;
            var random = new Random(parameters._randomSeed);
            int target = Math.Max(1, Math.Min(parameters._nChildren, parameters._nMaxChildren));
            var final = new HashSet<STreeNode>();
            while (Leaves.Count < target)
            {
                var leaf = Leaves.Where(l => !final.Contains(l) && l.Depth < parameters._recursiveDepth && l.Region.Area >= 2 * parameters._minArea)
                    .OrderByDescending(l => l.Region.Area).FirstOrDefault();
                if (leaf == null) break;
                var v = leaf.Region.Vertices;
                int longest = Enumerable.Range(0, v.Length).OrderByDescending(i => (v[(i + 1) % v.Length] - v[i]).Length).First();
                var dir = v[(longest + 1) % v.Length] - v[longest];
                dir.Normalize();
                double min = v.Min(p => Vector2d.Dot(p, dir)), max = v.Max(p => Vector2d.Dot(p, dir));
                var cut = dir * (min + (max - min) * (0.3 + 0.4 * random.NextDouble()));
                var across = PolygonMath.Perpendicular(dir);
                var a = new Poly2D(PolygonMath.ClipLeft(v, cut, across));
                var b = new Poly2D(PolygonMath.ClipLeft(v, cut, -across));
                if (a.Area < parameters._minArea || b.Area < parameters._minArea) { final.Add(leaf); continue; }
                leaf.Children.Add(new STreeNode(a, leaf.Depth + 1));
                leaf.Children.Add(new STreeNode(b, leaf.Depth + 1));
                Leaves.Remove(leaf);
                Leaves.AddRange(leaf.Children);
            }
        }

        public STreeNode Root { get; }
        public List<STreeNode> Leaves { get; }
    }

    /// <summary>
    /// Street trees grown inside a boundary from axes: each axis is a trunk (its line, cut to the boundary); branches
    /// leave the trunk at right angles on both sides at every block width (the square root of the boundary's area per
    /// child) and run to the boundary or to the first street they meet; twigs leave the branches the same way. Each edge
    /// is tagged with its length.
    /// </summary>
    public class SynthesisForest
    {
        public SynthesisForest(CustomizedParameters parameters, Poly2D region, List<Line2D> axes)
        {
            SynthesisForestGeometry = new UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>>();
            var poly = region.Vertices;
            if (poly.Length < 3) return;
            double spacing = Math.Sqrt(region.Area / Math.Max(1, parameters._nChildren));
            double reach = Enumerable.Range(0, poly.Length).Max(i => Enumerable.Range(0, poly.Length).Max(j => (poly[i] - poly[j]).Length));
            var streets = new List<Line2D>();
            foreach (var axis in axes)
            {
                var dir = axis.End - axis.Start;
                if (dir.Length < 1e-9) continue;
                dir.Normalize();
                var trunk = Grow(poly, streets, axis.Start, -dir, reach);
                var trunk2 = Grow(poly, streets, axis.Start, dir, reach);
                foreach (var street in new[] { trunk, trunk2 }.Where(s => s != null))
                    Branch(poly, streets, street, spacing, reach, 2);
            }
            foreach (var s in streets)
                SynthesisForestGeometry.AddVerticesAndEdge(new TaggedUndirectedEdge<Vector2d, double>(s.Start, s.End, s.Length));
        }

        public UndirectedGraph<Vector2d, TaggedUndirectedEdge<Vector2d, double>> SynthesisForestGeometry { get; }

        /// <summary>A street from a point along a direction to the boundary or the first street it meets.</summary>
        static Line2D Grow(Vector2d[] poly, List<Line2D> streets, Vector2d from, Vector2d dir, double reach)
        {
            var end = PolygonMath.ClipRayEnd(poly, from, from + dir * reach);
            if (end == null) return null;
            var to = end.Value;
            foreach (var s in streets)
                if (PolygonMath.Intersect(from, to, s.Start, s.End, out double t, out _) && t > 1e-6)
                    to = from + (to - from) * t;
            if ((to - from).Length < 1e-6) return null;
            var street = new Line2D(from, to);
            streets.Add(street);
            return street;
        }

        static void Branch(Vector2d[] poly, List<Line2D> streets, Line2D street, double spacing, double reach, int levels)
        {
            if (levels == 0 || spacing <= 0) return;
            var dir = street.End - street.Start;
            double length = dir.Length;
            dir.Normalize();
            var across = PolygonMath.Perpendicular(dir);
            for (double d = spacing; d < length - spacing / 2; d += spacing)
            {
                var at = street.Start + dir * d;
                foreach (var side in new[] { across, -across })
                {
                    var branch = Grow(poly, streets, at + side * 1e-6, side, reach);
                    if (branch != null) Branch(poly, streets, branch, spacing, reach, levels - 1);
                }
            }
        }
    }
}
