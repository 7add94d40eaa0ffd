// Replacement for QuickGraph (not served; the served fork QuikGraph requires an undirected edge's source to be less
// than its target by the default comparer, and the project's vertices, OpenTK.Vector2d, have no order): the
// undirected graph and edges the project calls, vertices compared by equality.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuickGraph
{
    public interface IEdge<TVertex>
    {
        TVertex Source { get; }
        TVertex Target { get; }
    }

    [Serializable]
    public class UndirectedEdge<TVertex> : IEdge<TVertex>
    {
        public UndirectedEdge(TVertex source, TVertex target) { Source = source; Target = target; }
        public TVertex Source { get; }
        public TVertex Target { get; }
        public override string ToString() => Source + "<->" + Target;
    }

    [Serializable]
    public class TaggedUndirectedEdge<TVertex, TTag> : UndirectedEdge<TVertex>
    {
        public TaggedUndirectedEdge(TVertex source, TVertex target, TTag tag) : base(source, target) { Tag = tag; }
        public TTag Tag { get; set; }
    }

    /// <summary>An undirected graph that keeps its vertices and edges in the order they were added.</summary>
    [Serializable]
    public class UndirectedGraph<TVertex, TEdge> where TEdge : IEdge<TVertex>
    {
        readonly List<TVertex> vertices = new List<TVertex>();
        readonly Dictionary<TVertex, List<TEdge>> adjacent = new Dictionary<TVertex, List<TEdge>>();
        readonly List<TEdge> edges = new List<TEdge>();

        public IEnumerable<TVertex> Vertices => vertices;
        public IEnumerable<TEdge> Edges => edges;
        public int VertexCount => vertices.Count;
        public int EdgeCount => edges.Count;
        public bool IsVerticesEmpty => vertices.Count == 0;
        public bool IsEdgesEmpty => edges.Count == 0;

        public bool ContainsVertex(TVertex v) => adjacent.ContainsKey(v);
        public bool ContainsEdge(TEdge e) => edges.Contains(e);

        public bool AddVertex(TVertex v)
        {
            if (adjacent.ContainsKey(v)) return false;
            vertices.Add(v);
            adjacent.Add(v, new List<TEdge>());
            return true;
        }

        public bool AddEdge(TEdge e)
        {
            if (!adjacent.ContainsKey(e.Source) || !adjacent.ContainsKey(e.Target)) throw new ArgumentException("edge ends must be vertices of the graph");
            edges.Add(e);
            adjacent[e.Source].Add(e);
            if (!Equals(e.Source, e.Target)) adjacent[e.Target].Add(e);
            return true;
        }

        public bool AddVerticesAndEdge(TEdge e)
        {
            AddVertex(e.Source);
            AddVertex(e.Target);
            return AddEdge(e);
        }

        public bool RemoveEdge(TEdge e)
        {
            if (!edges.Remove(e)) return false;
            adjacent[e.Source].Remove(e);
            adjacent[e.Target].Remove(e);
            return true;
        }

        public bool RemoveVertex(TVertex v)
        {
            if (!adjacent.TryGetValue(v, out var list)) return false;
            foreach (var e in list.ToList()) RemoveEdge(e);
            adjacent.Remove(v);
            vertices.Remove(v);
            return true;
        }

        public IEnumerable<TEdge> AdjacentEdges(TVertex v) => adjacent[v];
        public int AdjacentDegree(TVertex v) => adjacent[v].Sum(e => Equals(e.Source, e.Target) ? 2 : 1);
        public IEnumerable<TVertex> AdjacentVertices(TVertex v) => adjacent[v].Select(e => Equals(e.Source, v) ? e.Target : e.Source).Distinct();
    }
}
