using System;
using System.Collections.Generic;
using System.Linq;
using CPlan.Geometry;
using OpenTK;
using QuickGraph;

namespace OptimizationGH
{
    /// <summary>
    /// A street network grown as a tree from an initial network inside a border (and outside an inner border): each
    /// level, every growing end goes on straight and, each with the arms probability, to the left and right (at most
    /// MaxArms arms), turned by a random angle within AngleRange degrees, by a random length between MinLength and
    /// MaxLength. A new street stops where it leaves the border or meets another street (and joins it there), and snaps
    /// to a junction nearer than MinDistance; the ends that stopped grow no further. The growth is seeded by Seed
    /// (-1: a new seed each time).
    /// </summary>
    public partial class ChromosomeNetworkMulti
    {
        public ChromosomeNetworkMulti()
        {
            InitalNetwork = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>();
            MinLength = ControlParameters.MinLength;
            MaxLength = ControlParameters.MinLength + ControlParameters.LengthRange;
            MinDistance = ControlParameters.MinDistance;
            AngleRange = ControlParameters.AngleRange;
            MaxArms = ControlParameters.MaxChilds;
            TreeDepth = ControlParameters.TreeDepth;
            NrArmsProbab = ControlParameters.ProbabToAddArms;
            Seed = -1;
        }

        /// <summary>A chromosome of the settings in ControlParameters.</summary>
        /// <param name="fitnessCount">The number of fitness values it holds.</param>
        /// <param name="terrain">Grid of terrain points (kept with the chromosome; the growth runs in the plane).</param>
        /// <param name="template">A chromosome whose network this one starts from (null: the initial network).</param>
        /// <param name="id">Its id (-1: none yet).</param>
        /// <param name="generate">Grow the network at once.</param>
        public ChromosomeNetworkMulti(int treeDepth, UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> initialNetwork, Poly2D border, int fitnessCount,
            Poly2D outerBorder, int seed, Vector3d[,] terrain, ChromosomeNetworkMulti template, int id, bool generate) : this()
        {
            TreeDepth = treeDepth;
            InitalNetwork = template != null ? template.Network : initialNetwork;
            Border = border;
            OuterBorder = outerBorder;
            Seed = seed;
            Terrain = terrain;
            FitnessCount = fitnessCount;
            Id = id;
            if (generate) Network = CreateStreetNetwork();
        }

        public Poly2D Border { get; set; }
        public Poly2D OuterBorder { get; set; }
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> InitalNetwork { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public int MinDistance { get; set; }
        public int AngleRange { get; set; }
        public int MaxArms { get; set; }
        public int TreeDepth { get; set; }
        public float NrArmsProbab { get; set; }
        public int Seed { get; set; }
        public Vector3d[,] Terrain { get; set; }
        public int FitnessCount { get; set; }
        public int Id { get; set; }
        /// <summary>The grown network (null until grown).</summary>
        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> Network { get; protected set; }

        public UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> CreateStreetNetwork()
        {
            var random = Seed >= 0 ? new Random(Seed) : new Random();
            var graph = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>();
            foreach (var e in InitalNetwork.Edges) graph.AddVerticesAndEdge(new UndirectedEdge<Vector2d>(e.Source, e.Target));
            var border = Border?.Vertices;
            var hole = OuterBorder?.Vertices;

            var growing = new List<Tuple<Vector2d, Vector2d>>();
            foreach (var v in graph.Vertices.ToList())
                if (graph.AdjacentDegree(v) == 1)
                {
                    var e = graph.AdjacentEdges(v).First();
                    var dir = v - (e.Source.Equals(v) ? e.Target : e.Source);
                    if (dir.Length > 0) { dir.Normalize(); growing.Add(Tuple.Create(v, dir)); }
                }

            for (int level = 0; level < TreeDepth && growing.Count > 0; level++)
            {
                var next = new List<Tuple<Vector2d, Vector2d>>();
                foreach (var end in growing)
                {
                    var arms = new List<Vector2d> { end.Item2 };
                    if (random.NextDouble() < NrArmsProbab) arms.Add(PolygonMath.Rotate(end.Item2, Math.PI / 2));
                    if (random.NextDouble() < NrArmsProbab) arms.Add(PolygonMath.Rotate(end.Item2, -Math.PI / 2));
                    foreach (var arm in arms.Take(Math.Max(1, MaxArms)))
                    {
                        var dir = PolygonMath.Rotate(arm, (random.NextDouble() * 2 - 1) * AngleRange * Math.PI / 180);
                        double length = MinLength + random.NextDouble() * Math.Max(0, MaxLength - MinLength);
                        var grown = Grow(graph, end.Item1, dir, length, border, hole, out bool stopped);
                        if (grown != null && !stopped) next.Add(Tuple.Create(grown.Value, dir));
                    }
                }
                growing = next;
            }
            return graph;
        }

        /// <summary>Adds one street from a junction; null when none fits.</summary>
        Vector2d? Grow(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, Vector2d from, Vector2d dir, double length,
            Vector2d[] border, Vector2d[] hole, out bool stopped)
        {
            stopped = false;
            var to = from + dir * length;
            if (border != null && border.Length > 2 && !PolygonMath.Contains(border, to))
            {
                var clipped = PolygonMath.ClipRayEnd(border, from, to);
                if (clipped == null || (clipped.Value - from).Length < MinLength / 2.0) return null;
                to = clipped.Value;
                stopped = true;
            }
            if (hole != null && hole.Length > 2 && (PolygonMath.Contains(hole, to) || Crosses(hole, from, to))) return null;

            // The first street it meets: it ends there and joins it.
            UndirectedEdge<Vector2d> met = null;
            double first = 1;
            foreach (var e in graph.Edges)
            {
                if (e.Source.Equals(from) || e.Target.Equals(from)) continue;
                if (PolygonMath.Intersect(from, to, e.Source, e.Target, out double t, out _) && t > 1e-9 && t < first) { first = t; met = e; }
            }
            if (met != null)
            {
                var at = from + (to - from) * first;
                if ((at - from).Length < MinDistance) return null;
                graph.RemoveEdge(met);
                graph.AddVerticesAndEdge(new UndirectedEdge<Vector2d>(met.Source, at));
                graph.AddVerticesAndEdge(new UndirectedEdge<Vector2d>(at, met.Target));
                graph.AddVerticesAndEdge(new UndirectedEdge<Vector2d>(from, at));
                stopped = true;
                return at;
            }

            // A junction nearer than MinDistance: it joins that one, unless the joining street would cross another.
            foreach (var v in graph.Vertices)
                if (!v.Equals(from) && (v - to).Length < MinDistance && !graph.AdjacentVertices(from).Contains(v)
                    && !graph.Edges.Any(e => !new[] { e.Source, e.Target }.Any(x => x.Equals(from) || x.Equals(v))
                                             && PolygonMath.Intersect(from, v, e.Source, e.Target, out _, out _)))
                {
                    graph.AddVerticesAndEdge(new UndirectedEdge<Vector2d>(from, v));
                    stopped = true;
                    return v;
                }
            if (graph.Vertices.Any(v => !v.Equals(from) && (v - to).Length < MinDistance)) return null;
            graph.AddVerticesAndEdge(new UndirectedEdge<Vector2d>(from, to));
            return to;
        }

        static bool Crosses(Vector2d[] polygon, Vector2d a, Vector2d b)
        {
            for (int i = 0; i < polygon.Length; i++)
                if (PolygonMath.Intersect(a, b, polygon[i], polygon[(i + 1) % polygon.Length], out _, out _)) return true;
            return false;
        }
    }
}
