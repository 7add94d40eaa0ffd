/*
 * Generic graph node that keeps separate lists of incoming and outgoing edges and answers
 * neighbour queries from them. The add and remove methods are virtual so subclasses can mirror
 * edge changes elsewhere. Containment checks compare edges structurally through structEqual rather
 * than by reference. Predecessor and successor lists are built fresh on each call and deduplicated
 * by node Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class Node<TEDGE> : INode where TEDGE : IEdge
    {
        List<TEDGE> in_edges;
        List<TEDGE> out_edges;

        public Node(long id, object data) : base(id,data)
        {
            in_edges = new List<TEDGE>();
            out_edges = new List<TEDGE>();
        }

        /// <summary>
        /// Duplicates are allowed; nothing checks for an existing equal edge.
        /// </summary>
        public virtual void addInEdge(TEDGE e) {
            this.in_edges.Add(e);
        }
        /// <summary>
        /// List.Remove drops only the first edge equal by Equals and returns false if none matched.
        /// </summary>
        public virtual bool removeInEdge(TEDGE e)
        {
            return this.in_edges.Remove(e);
        }

        public virtual void addOutEdge(TEDGE e) {
            this.out_edges.Add(e);
        }
        public virtual bool removeOutEdge(TEDGE e)
        {
            return this.out_edges.Remove(e);
        }

        public virtual bool containsInEdge(TEDGE e) {
            for (int i = 0; i < in_edges.Count; i++) {
                if (in_edges[i].structEqual(e)) return true;
            }
            return false;
        }

        public virtual bool containsOutEdge(TEDGE e) {
            for (int i = 0; i < out_edges.Count; i++)
            {
                if (out_edges[i].structEqual(e)) return true;
            }
            return false;
        }

        /// <summary>
        /// Note that this is a very expensive operation
        /// and a list of parameters should be returned instead
        /// (as to which parameter are connected to which).
        /// This is a workaorund.
        /// </summary>
        /// <returns></returns>
        public override List<INode> getPredecessors() {
            if (in_edges == null) return null;

            List<INode> edges = new List<INode>();
            HashSet<long> added_nodes = new HashSet<long>();

            // Each source appears once, in order of first appearance: in edges from nodes 4, 4 and
            // 7 yield [4, 7].
            for (int i = 0; i < in_edges.Count; i++)
            {
                TEDGE e = in_edges[i];
                if (!added_nodes.Contains(e.getSource().Id))
                {
                    edges.Add(e.getSource());
                    added_nodes.Add(e.getSource().Id);
                }
            }
            return edges;
        }

        public override List<INode> getSuccessors() {
            if (out_edges == null) return null;

            List<INode> edges = new List<INode>();
            HashSet<long> added_nodes = new HashSet<long>();

            for (int i = 0; i < out_edges.Count; i++)
            {
                TEDGE e = out_edges[i];
                if (!added_nodes.Contains(e.getTarget().Id))
                {
                    edges.Add(e.getTarget());
                    added_nodes.Add(e.getTarget().Id);
                }
            }
            return edges;
        }

        /// <summary>
        /// Returns the live list, so changes made through it bypass the virtual add and remove
        /// methods and any work their overrides do.
        /// </summary>
        public List<TEDGE> InEdges
        {
            get { return in_edges; }
        }

        public List<TEDGE> OutEdges
        {
            get { return out_edges; }
        }
    }
}
