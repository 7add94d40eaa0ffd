/*
 * Generic graph node that stores incoming and outgoing edges in two lists and derives its neighbor
 * lists from them. The add and remove methods are virtual, so subclasses can mirror edge changes
 * elsewhere; IterNode does this with Grasshopper links. Membership tests compare edges with
 * structEqual, while removal uses the list's default equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace iterator.graph
{
    public class Node<TEDGE> : INode
        where TEDGE : IEdge
    {
        private List<TEDGE> in_edges;
        private List<TEDGE> out_edges;

        public Node(long id, object data)
            : base(id, data)
        {
            in_edges = new List<TEDGE>();
            out_edges = new List<TEDGE>();
        }

        #region properties

        public List<TEDGE> InEdges
        {
            get { return in_edges; }
        }

        public List<TEDGE> OutEdges
        {
            get { return out_edges; }
        }

        #endregion

        #region Graph Primitives

        /// <summary>
        /// Adds an input edge to an IterNode.
        /// </summary>
        public virtual void addInEdge(TEDGE e)
        {
            in_edges.Add(e);
        }


        /// <summary>
        /// Removes the first edge equal under TEDGE's default equality and returns false when none
        /// matches.
        /// </summary>
        public virtual bool removeInEdge(TEDGE e)
        {
            return in_edges.Remove(e);
        }

        public virtual void addOutEdge(TEDGE e)
        {
            out_edges.Add(e);
        }

        public virtual bool removeOutEdge(TEDGE e)
        {
            return out_edges.Remove(e);
        }

        /// <summary>
        /// Returns true when any stored edge is structurally equal to e, even if it is a different
        /// instance.
        /// </summary>
        public virtual bool containsInEdge(TEDGE e)
        {
            for (int i = 0; i < in_edges.Count; i++)
            {
                if (in_edges[i].structEqual(e))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool containsOutEdge(TEDGE e)
        {
            for (int i=0; i < out_edges.Count; i++)
            {
                if (out_edges[i].structEqual(e))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Returns each source node once, in first-seen order, removing duplicates by Id; for
        /// example, edges from nodes 3, 5 and 3 give [3, 5]. Parallel edges between the same pair
        /// of nodes therefore count once.
        /// </summary>
        public override List<INode> getPredecessors()
        {
            if (in_edges == null)
            {
                return null;
            }

            List<INode> predecessors = new List<INode>();
            HashSet<long> hashSet = new HashSet<long>();
            for (int i = 0; i < in_edges.Count; i++)
            {
                TEDGE e = in_edges[i];
                if (hashSet.Contains(e.getSource().Id) == false)
                {
                    predecessors.Add(e.getSource());
                    hashSet.Add(e.getSource().Id);
                }
            }
            return predecessors;
        }

        /// <summary>
        /// Returns each target node once, in first-seen order, removing duplicates by Id, the same
        /// way getPredecessors does.
        /// </summary>
        public override List<INode> getSuccessors()
        {
            if (out_edges == null)
            {
                return null;
            }

            List<INode> successors = new List<INode>();
            HashSet<long> hashSet = new HashSet<long>();
            for (int i = 0; i < out_edges.Count; i++)
            {
                TEDGE e = out_edges[i];
                if (hashSet.Contains(e.getTarget().Id) == false)
                {
                    successors.Add(e.getTarget());
                    hashSet.Add(e.getTarget().Id);
                }
            }
            return successors;
        }
    }
}
