using System;
using System.Collections.Generic;
using System.Linq;
using CPlan.Geometry;
using Grasshopper.Kernel;
using OpenTK;
using Rhino.Geometry;
using Vector2d = OpenTK.Vector2d;

namespace UrbanFabricSynthesis
{
    /// <summary>
    /// The block finder: the street segments are cut where they cross, dead ends are pruned, and the faces of the plane
    /// graph they form are traced (each face on the left of its edges); the bounded faces are the blocks. Each block
    /// comes with its bounding segments as (index of the street segment, index of the block edge lying on it). When the
    /// first input holds a closed curve, only the blocks inside it are kept.
    /// </summary>
    public partial class C_Blocks
    {
        IEnumerable<KeyValuePair<Poly2D, List<Tuple<int, int>>>> CreateBlocks(IGH_DataAccess DA, List<Line2D> segments)
        {
            var points = new List<Vector2d>();
            double tolerance = 1e-6 * Math.Max(1, segments.Select(s => Math.Max(s.Start.Length, s.End.Length)).DefaultIfEmpty(1).Max());
            int Vertex(Vector2d p)
            {
                int found = points.FindIndex(q => (q - p).Length <= tolerance);
                if (found >= 0) return found;
                points.Add(p);
                return points.Count - 1;
            }

            // Pieces of the segments between their crossings: (from vertex, to vertex, segment index).
            var pieces = new Dictionary<Tuple<int, int>, int>();
            for (int i = 0; i < segments.Count; i++)
            {
                var s = segments[i];
                var cuts = new List<double> { 0, 1 };
                for (int j = 0; j < segments.Count; j++)
                    if (j != i && PolygonMath.Intersect(s.Start, s.End, segments[j].Start, segments[j].End, out double t, out _))
                        cuts.Add(Math.Max(0, Math.Min(1, t)));
                cuts.Sort();
                for (int k = 0; k + 1 < cuts.Count; k++)
                {
                    int a = Vertex(s.Start + (s.End - s.Start) * cuts[k]), b = Vertex(s.Start + (s.End - s.Start) * cuts[k + 1]);
                    if (a == b) continue;
                    var key = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
                    if (!pieces.ContainsKey(key)) pieces.Add(key, i);
                }
            }

            // Dead ends bound no block.
            bool pruned = true;
            while (pruned)
            {
                var degree = new Dictionary<int, int>();
                foreach (var key in pieces.Keys) { degree[key.Item1] = degree.TryGetValue(key.Item1, out int d1) ? d1 + 1 : 1; degree[key.Item2] = degree.TryGetValue(key.Item2, out int d2) ? d2 + 1 : 1; }
                var dead = pieces.Keys.Where(k => degree[k.Item1] == 1 || degree[k.Item2] == 1).ToList();
                foreach (var k in dead) pieces.Remove(k);
                pruned = dead.Count > 0;
            }

            // Outgoing half-edges of each vertex, counter-clockwise by angle.
            var outgoing = new Dictionary<int, List<int>>();
            foreach (var key in pieces.Keys)
            {
                foreach (var (from, to) in new[] { (key.Item1, key.Item2), (key.Item2, key.Item1) })
                {
                    if (!outgoing.TryGetValue(from, out var list)) outgoing[from] = list = new List<int>();
                    list.Add(to);
                }
            }
            foreach (var v in outgoing.Keys.ToList())
                outgoing[v] = outgoing[v].OrderBy(to => Math.Atan2(points[to].Y - points[v].Y, points[to].X - points[v].X)).ToList();

            Curve boundary = null;
            Polyline boundaryPolyline = null;
            bool bounded = DA.GetData(0, ref boundary) && boundary != null && boundary.IsClosed && boundary.TryGetPolyline(out boundaryPolyline);

            var visited = new HashSet<Tuple<int, int>>();
            foreach (var start in outgoing.SelectMany(pair => pair.Value.Select(to => Tuple.Create(pair.Key, to))).ToList())
            {
                if (visited.Contains(start)) continue;
                var face = new List<int>();
                var edges = new List<int>();
                var h = start;
                while (visited.Add(h))
                {
                    face.Add(h.Item1);
                    edges.Add(pieces[Tuple.Create(Math.Min(h.Item1, h.Item2), Math.Max(h.Item1, h.Item2))]);
                    var around = outgoing[h.Item2];
                    int back = around.IndexOf(h.Item1);
                    h = Tuple.Create(h.Item2, around[(back - 1 + around.Count) % around.Count]);
                }
                var polygon = face.Select(i => points[i]).ToArray();
                if (PolygonMath.SignedArea(polygon) <= tolerance * tolerance) continue;
                if (bounded)
                {
                    var c = PolygonMath.AreaCentroid(polygon);
                    if (!PolygonMath.Contains(boundaryPolyline.Select(p => new Vector2d(p.X, p.Y)).ToList(), c)) continue;
                }
                yield return new KeyValuePair<Poly2D, List<Tuple<int, int>>>(new Poly2D(polygon), edges.Select((segment, edge) => Tuple.Create(segment, edge)).ToList());
            }
        }
    }
}
